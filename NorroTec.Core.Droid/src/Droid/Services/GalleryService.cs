using System;
using Android.Content;
using NorroTec.Core.Droid.Services;
using Android.OS;
using NorroTec.Core.Events;
using Android.App;
using Android.Database;
using Android.Net;
using Android.Provider;
using NorroTec.Core.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(GalleryService))]
namespace NorroTec.Core.Droid.Services
{
    public class GalleryService : Java.Lang.Object, IGalleryService
    {
        public event EventHandler<GallerySourceEventArgs> GallerySelected;

        public void SelectGallery()
        {
            // The cast throws InvalidCastException unless Forms.Context is a MainCoreActivity.
            var activity = (MainCoreActivity)Xamarin.Forms.Forms.Context;

            Intent intent = new Intent();
            intent.SetType("video/*");
            intent.SetAction(Intent.ActionGetContent);
            // Registered first because OnActivityResult runs the callback once and then clears it.
            // Request code 0 is not compared on return.
            activity.ConfigureActivityResultCallback(GalleryChooserCallback);
            activity.StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
        }

        private void GalleryChooserCallback(int requestCode, Result resultCode, Intent data)
        {
            // Nothing is raised on cancel or when no handler is attached.
            if (resultCode == Result.Ok && GallerySelected != null)
            {
                Android.Net.Uri uri = data.Data;
                if (uri != null)
                {
                    string path = getFilePath(Xamarin.Forms.Forms.Context, uri);
                    // path may be null when the URI cannot be resolved; it is passed on unchecked.
                    GallerySelected(this, new GallerySourceEventArgs(path));
                }
            }
        }

        public string getFilePath(Context context, Android.Net.Uri uri)
        {
            string selection = null;
            string[] selectionArgs = null;

            // Only document URIs on API 19 and later are rewritten; a plain content or file URI
            // skips straight to the scheme checks.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context.ApplicationContext, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    String docId = DocumentsContract.GetDocumentId(uri);
                    String[] subPath = docId.Split(':');
                    // An id such as primary:Movies/clip.mp4 gives
                    // ExternalStorageDirectory/Movies/clip.mp4, with the volume name dropped.
                    return Android.OS.Environment.ExternalStorageDirectory + "/" + subPath[1];
                }
                else if (isDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    long downloadId;
                    if (long.TryParse(id, out downloadId))
                    {
                        uri = ContentUris.WithAppendedId(
                                Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    }
                }
                else if (isMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    // For video:15 the videos table is queried with _id = 15. A type other than
                    // image, video or audio keeps the document URI with the same selection.
                    string type = split[0];

                    if ("image".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        uri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        uri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        uri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    selection = "_id=?";
                    selectionArgs = new string[]
                    {
                        split[1]
                    };
                }
            }
            if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {

                ICursor cursor = null;
                // Only the _data column, which holds the file path, is requested.
                string[] projection = {
            MediaStore.Images.Media.InterfaceConsts.Data
        };

                // A null cursor, a missing column or a provider error is caught and ends in null.
                try
                {
                    cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                    int column_index = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                    if (cursor.MoveToFirst())
                    {
                        return cursor.GetString(column_index);
                    }
                }
                catch (Exception)
                {
                }
            }
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                // file URIs already carry the path.
                return uri.Path;
            }
            return null;
        }

        /// <summary>
        /// All three authority checks ignore case.
        /// </summary>
        public bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        public bool isDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        public bool isMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }
    }
}
