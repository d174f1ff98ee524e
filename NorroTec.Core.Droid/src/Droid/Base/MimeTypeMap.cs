namespace ValberionMobile.Core.Helpers
{
    /// <summary>
    /// MIME type of a file extension, for the file types that the app uploads and opens: Android's MimeTypeMap answers.
    /// </summary>
    public static class MimeTypeMap
    {
        /// <summary>
        /// The MIME type of the extension (with or without its dot); application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string ext)
        {
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext?.TrimStart('.')) ?? "application/octet-stream";
        }
    }
}
