/*
 * Carries a file's path, name and content type, deriving the extension from the name on each read.
 */
using System;

namespace NorroTec.Core.Helpers
{
    public class FileParameter
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Takes the text after the last dot, upper-cased, so "photo.jpg" gives "JPG"; with no dot,
        /// LastIndexOf's -1 plus one is 0 and the whole name is returned; a null name throws.
        /// </summary>
        public string FileExt { get { return FileName.Substring(FileName.LastIndexOf(".") + 1).ToUpper(); } }
        public string ContentType { get; set; }

        public FileParameter() : this(null, null, null) { }
        public FileParameter(string filePath, string filename) : this(filePath, filename, null) { }
        public FileParameter(string filePath, string filename, string contenttype)
        {
            FilePath = filePath;
            FileName = filename;
            ContentType = contenttype;
        }
    }
}
