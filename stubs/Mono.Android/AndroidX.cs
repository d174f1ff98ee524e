// Stand-in for the AndroidX parts that the project reaches (AppCompatActivity, FileProvider.GetUriForFile).
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        // content://AUTHORITY/ABSOLUTE-PATH: ContentResolver.Query reads the file's path back from it.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = Android.Net.Uri.FromFile(file).EncodedPath;
            return Android.Net.Uri.Parse("content://" + authority + path);
        }
    }
}
