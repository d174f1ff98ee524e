/*
 * Lets the user pick a file of any type and reports it as a FileParameter. SelectFile registers
 * ChooserCallback with MainCoreActivity and starts a chooser. The callback resolves the returned
 * URI to a file path with GetFilePath and builds the path, name and MIME type in GetFileParameter.
 * It then raises FileSelectedNewFile or, when that event has no handlers, FileSelectedMoreFile.
 * FileByte separately reads a whole file into memory.
 */
using System;
using System.IO;
using Android.Content;
using NorroTec.Core.Droid.Services;
using Android.OS;
using NorroTec.Core.Events;
using Android.App;
using Android.Database;
using Android.Net;
using Android.Provider;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Model;
using NorroTec.Core.Helpers;
using ValberionMobile.Core.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(FileService))]
namespace NorroTec.Core.Droid.Services
{
    public class FileService : Java.Lang.Object, IFileService
    {
        public AttachmentType AttachmentType { get; set; }

        /// <summary>
        /// Only one of the two events fires per selection, and FileSelectedNewFile takes priority.
        /// </summary>
        public event EventHandler<FileSourceEventArgs> FileSelectedNewFile;
        public event EventHandler<FileSourceEventArgs> FileSelectedMoreFile;

        public void SelectFile()
        {
            // Forms.Context must be a MainCoreActivity; any other activity makes the cast throw
            // InvalidCastException.
            var activity = (MainCoreActivity)Xamarin.Forms.Forms.Context;

            Intent intent = new Intent();
            intent.SetType("*/*");
            intent.SetAction(Intent.ActionGetContent);
            // The callback is registered before the chooser starts because OnActivityResult
            // consumes it. Request code 0 is not checked on return.
            activity.ConfigureActivityResultCallback(ChooserCallback);
            activity.StartActivityForResult(Intent.CreateChooser(intent, "Selecione o arquivo"), 0);
        }

        private void ChooserCallback(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // A cancelled chooser, or no handlers on either event, ends here with no event raised.
            if (resultCode == Android.App.Result.Ok && (FileSelectedNewFile != null || FileSelectedMoreFile != null))
            {
                Android.Net.Uri uri = data.Data;
                if (uri != null)
                {
                    string path = GetFilePath(Xamarin.Forms.Forms.Context, uri);
                    var file = GetFileParameter(path);

                    if (FileSelectedNewFile != null)
                    {
                        // When the path cannot be resolved or the file is missing, handlers
                        // receive null instead of event args.
                        FileSelectedNewFile(this, file == null ? null : new FileSourceEventArgs(file));
                    }
                    else
                    {
                        FileSelectedMoreFile(this, file == null ? null : new FileSourceEventArgs(file));
                    }
                }
            }
        }

        public string GetFilePath(Context context, Android.Net.Uri uri)
        {
            string selection = null;
            string[] selectionArgs = null;

            // From API 19 on, document URIs are rewritten into a direct path or a content URI that
            // can be queried. Other URIs fall through unchanged to the scheme checks below.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context.ApplicationContext, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] subPath = docId.Split(':');
                    // A document id of primary:Documents/a.pdf yields
                    // ExternalStorageDirectory/Documents/a.pdf; the volume name before the colon
                    // is dropped.
                    return Android.OS.Environment.ExternalStorageDirectory + "/" + subPath[1];
                }
                else if (IsDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    long downloadId;
                    if (long.TryParse(id, out downloadId))
                    {
                        uri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    }
                }
                else if (IsMediaDocument(uri))
                {
                    String docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    // An id of image:42 selects the images table with _id = 42. Unknown types keep
                    // the document URI but still get this selection.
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
                string[] projection = {
            MediaStore.Images.Media.InterfaceConsts.Data
        };

                // Any failure, such as a missing _data column or a null cursor, is swallowed and
                // the method returns null.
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
                return uri.Path;
            }
            return null;
        }

        public bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority, StringComparison.OrdinalIgnoreCase);
        }

        public NorroTec.Core.Helpers.FileParameter GetFileParameter(string path)
        {
            // File.Exists returns false for null, so an unresolved path also gives null here.
            if (!File.Exists(path))
            {
                return null;
            }

            // For /sdcard/Download/report.pdf the name is report.pdf and the extension pdf. A name
            // without a dot has LastIndexOf -1, so the whole name is passed as the extension.
            var fileName = path.Substring(path.LastIndexOf("/") + 1);

            return new NorroTec.Core.Helpers.FileParameter(path, fileName, ValberionMobile.Core.Helpers.MimeTypeMap.GetMimeType(fileName.Substring(fileName.LastIndexOf(".") + 1)));
        }

        public byte[] FileByte(string pathFile)
        {
            // Returns null for a missing file; otherwise the whole file is copied into one array.
            if (!File.Exists(pathFile))
            {
                return null;
            }

            byte[] buffer;
            using (var ms = new MemoryStream())
            {
                using (Stream filestream = new FileStream(pathFile, FileMode.Open, FileAccess.Read))
                {
                    filestream.CopyTo(ms);

                    buffer = ms.ToArray();

                    filestream.Close();
                }
                ms.Close();
            }
            return buffer;
        }
    }
}
