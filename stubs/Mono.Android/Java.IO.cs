// Stand-in for Mono.Android's Java.IO (File, FileOutputStream, IOException) over System.IO.
using System;
using System.IO;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
        public FileNotFoundException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(string parent, string child)
        {
            // An empty parent yields the child alone here, while Java resolves the child against a
            // system default directory (the root on Unix).
            Path = string.IsNullOrEmpty(parent) ? child : System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent?.Path, child) { }

        public string Path { get; }

        /// <summary>
        /// GetFullPath also removes . and .. segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;

        public FileOutputStream(File file) : this(file.Path) { }

        public FileOutputStream(string name)
        {
            try
            {
                stream = new FileStream(name, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException($"{name}: open failed: {e.Message}", e);
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                stream.Write(buffer, offset, count);
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        public void Close() => stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Dispose();
        }
    }
}
