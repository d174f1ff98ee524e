/*
 * Describes a file by its path, its name and an optional content type.
 */
namespace NorroTec.Core.Helpers
{
    public class FileParameter
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }

        public string FileExt 
        { 
            get 
            { 
                // Takes the text after the last dot and upper-cases it, so "photo.jpg" gives
                // "JPG". With no dot the index is -1, so the whole name is used. A null FileName
                // throws.
                return FileName.Substring(FileName.LastIndexOf(".") + 1).ToUpper();
            } 
        }

        public string ContentType { get; set;}

        public FileParameter()
            :this(null, null, null) { }

        public FileParameter(string filePath, string filename)
            : this(filePath, filename, null) { }

        public FileParameter(string filePath, string filename, string contenttype)
        {
            this.FilePath = filePath;
            this.FileName = filename;
            this.ContentType = contenttype;
        }

    }
}
