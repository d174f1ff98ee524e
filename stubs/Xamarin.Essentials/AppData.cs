// Stand-in for Xamarin.Essentials: the app-data folder used by FileSystem (not a member of the real library).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    internal static class AppData
    {
        // NORROTEC_APPDATA if set, else <LocalApplicationData>/NorroTec; read on every call so that a test may switch it.
        internal static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("NORROTEC_APPDATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorroTec");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
