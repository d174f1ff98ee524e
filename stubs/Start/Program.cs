// The start program, stand-in for Android's launcher: it points the server address setting at the local
// server, creates NorroTec's MainActivity with a launch intent (or the deep-link intent given as an argument),
// runs OnCreate on the main thread and hands the console to the text screen.
// usage: NorroTec.Start [server address, default http://127.0.0.1:5099] [deep link, e.g. performa://<package>/<code>]
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorroTec.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Launch(args.Length > 0 ? args[0] : "http://127.0.0.1:5099", args.Length > 1 ? args[1] : null);
            TextScreen.Current.RunConsole();
            return 0;
        }

        // Starts the program as Android would; the tests call it too. Like Android, it gives the app its own
        // home folder (the app-data folder), where the code keeps its documents and databases.
        public static void Launch(string server, string deepLink = null)
        {
            Environment.SetEnvironmentVariable("NORROTEC_SERVER", server);
            string appData = Environment.GetEnvironmentVariable("NORROTEC_APPDATA")
                ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorroTec");
            System.IO.Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("NORROTEC_APPDATA", appData);
            Environment.SetEnvironmentVariable("HOME", appData);
            // .NET gives the documents folder (Personal/MyDocuments) as <home>/Documents only when it exists; Android's always does.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appData, "Documents"));
            Intent intent = deepLink == null ? null : new Intent(Intent.ActionView, Android.Net.Uri.Parse(deepLink));
            Forms.InvokeAndWait(() => Android.App.Activity.Launch(typeof(NorroTec.Droid.MainActivity), intent));
            Forms.WaitIdle();
        }
    }
}
