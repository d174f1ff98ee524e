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
            // The camera: "scan path" gives the scanner an image file to read, then tap the page's scan button.
            TextScreen.Commands["scan"] = path => ZXing.Mobile.MobileBarcodeScanner.NextImagePath = path;
            // The push service: "push tag|title|text" hands a message to the app's push service, as the system delivers one;
            // "notification id" taps a posted notification.
            TextScreen.Commands["push"] = message =>
            {
                var parts = (message + "||").Split('|');
                var intent = new Intent { Action = "com.google.android.c2dm.intent.RECEIVE" };
                intent.PutExtra("tag", parts[0]);
                intent.PutExtra("title", parts[1]);
                intent.PutExtra("body", parts[2]);
                NorroTec.Droid.PushNotification.NorroTecIntentService.RunIntentInService(Android.App.Application.Context, intent);
            };
            TextScreen.Commands["notification"] = id => Android.App.NotificationManager.Tap(int.Parse(id));
            Launch(args.Length > 0 ? args[0] : "http://127.0.0.1:5099", args.Length > 1 ? args[1] : null);
            TextScreen.Current.RunConsole();
            return 0;
        }

        // Starts the program as Android would; the tests call it too. Like Android, it gives the app its own
        // home folder (the app-data folder), where the code keeps its documents and databases.
        public static void Launch(string server, string deepLink = null)
        {
            Environment.SetEnvironmentVariable("NORROTEC_SERVER", server);
            string appData = Android.App.Application.Context.ApplicationInfo.DataDir;
            // Kept fixed: the default folder lies under HOME, which changes below.
            Environment.SetEnvironmentVariable("NORROTEC_APPDATA", appData);
            Environment.SetEnvironmentVariable("HOME", appData);
            // MyDocuments is $HOME/Documents here and reads as "" while that folder is missing.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appData, "Documents"));
            Intent intent = deepLink == null ? null : new Intent(Intent.ActionView, Android.Net.Uri.Parse(deepLink));
            Forms.InvokeAndWait(() => Android.App.Activity.Launch(typeof(NorroTec.Droid.MainActivity), intent));
            Forms.WaitIdle();
        }
    }
}
