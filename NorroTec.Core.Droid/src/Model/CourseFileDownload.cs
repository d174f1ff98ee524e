/*
 * Data contract for a downloadable course file: descriptive strings and a download URL, with the
 * upload date parsed from text into a DateTime and an icon name derived from the file name's
 * extension.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class CourseFileDownload {
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "FileSize")]
        public string FileSize { get; set; }

        [DataMember(Name = "ContentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// The setter parses the serialized text into UploadedDate with DateTime.Parse and the
        /// getter always returns an empty string; null or unparseable text throws.
        /// </summary>
        [DataMember(Name = "UploadedDate")]
        public string UploadedDateStr {
            get { return string.Empty; }
            set { UploadedDate = DateTime.Parse(value); }
        }
        public DateTime UploadedDate { get; set; }

        [DataMember(Name = "DownloadURL")]
        public string DownloadURL { get; set; }

        /// <summary>
        /// Takes the extension from FileName through FileInfo and drops the dot ("report.pdf" gives
        /// "pdf"), then looks it up with TypeDocument.file.
        /// </summary>
        public string Icon {
            get { return Utility.GetResourceFileNameExtension(TypeDocument.file, new FileInfo(FileName).Extension.Replace(".", "")); }
        }
    }
}
