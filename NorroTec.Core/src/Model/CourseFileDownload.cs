/*
 * Data contract for a downloadable course file, parsing its upload date from text and picking an
 * icon from the file extension.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using System;
using System.IO;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class CourseFileDownload
    {
        [DataMember(Name = "Description")]
        public string Description { get; set; }
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }
        [DataMember(Name = "FileSize")]
        public string FileSize { get; set; }
        [DataMember(Name = "ContentType")]
        public string ContentType { get; set; }
        /// <summary>
        /// Serialization writes into this string property; the setter parses it with DateTime.Parse
        /// into UploadedDate, and the getter always returns an empty string, so the parsed value
        /// lives only in UploadedDate.
        /// </summary>
        [DataMember(Name = "UploadedDate")]
        public string UploadedDateStr { get { return string.Empty; } set { UploadedDate = DateTime.Parse(value); } }
        public DateTime UploadedDate { get; set; }
        [DataMember(Name = "DownloadURL")]
        public string DownloadURL { get; set; }
        /// <summary>
        /// The extension loses its dot before lookup, e.g. "report.pdf" gives "pdf"; a name with no
        /// extension passes an empty string.
        /// </summary>
        public string Icon => Utility.GetResourceFileNameExtension(TypeDocument.file, new FileInfo(FileName).Extension.Replace(".", ""));
    }
}
