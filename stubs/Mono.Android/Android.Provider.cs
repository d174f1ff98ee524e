// Stand-in for Mono.Android's Android.Provider (DocumentsContract, MediaStore): document URIs are content://authority/document/ID.
using Android.Content;

namespace Android.Provider
{
    public static class DocumentsContract
    {
        /// <summary>
        /// The context and the authority are ignored here; Android also requires the authority to
        /// belong to a documents provider installed on the device.
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
        {
            if (uri == null || uri.Scheme != "content")
                return false;
            var segments = uri.PathSegments;
            return (segments.Count == 2 && segments[0] == "document") ||
                   (segments.Count == 4 && segments[0] == "tree" && segments[2] == "document");
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var segments = documentUri.PathSegments;
            if (segments.Count >= 2 && segments[0] == "document")
                return segments[1];
            if (segments.Count >= 4 && segments[0] == "tree" && segments[2] == "document")
                return segments[3];
            throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Data = "_data";
                }
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}
