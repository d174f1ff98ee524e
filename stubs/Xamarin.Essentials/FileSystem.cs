// Stand-in for Xamarin.Essentials.FileSystem: the cache folder is "cache" under the app-data folder.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var folder = Path.Combine(Android.App.Application.Context.ApplicationInfo.DataDir, "cache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
