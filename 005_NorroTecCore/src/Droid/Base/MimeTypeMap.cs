using System;
using System.Collections.Generic;

namespace ValberionMobile.Core.Helpers
{
    /// <summary>
    /// MIME type of a file extension, for the file types that the app uploads and opens.
    /// </summary>
    public static class MimeTypeMap
    {
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "pdf", "application/pdf" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "csv", "text/csv" },
            { "txt", "text/plain" },
            { "zip", "application/zip" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "png", "image/png" },
            { "bmp", "image/bmp" },
            { "gif", "image/gif" },
            { "mp3", "audio/mpeg" },
            { "m3u", "audio/x-mpegurl" },
            { "m4a", "audio/mp4" },
            { "wav", "audio/wav" },
            { "mp4", "video/mp4" },
            { "m4v", "video/x-m4v" },
            { "mp4v", "video/mp4" },
            { "mpg", "video/mpeg" },
            { "mpeg", "video/mpeg" },
            { "avi", "video/x-msvideo" },
            { "mov", "video/quicktime" },
        };

        /// <summary>
        /// The MIME type of the extension (with or without its dot); application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string ext)
        {
            string mimeType;

            if (ext != null && mimeTypes.TryGetValue(ext.TrimStart('.'), out mimeType))
            {
                return mimeType;
            }

            return "application/octet-stream";
        }
    }
}
