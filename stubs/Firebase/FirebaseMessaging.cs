// Stand-in for Xamarin.Firebase.Messaging's FirebaseMessaging: an Android service that can be started, and the device's push token.
// There is no push service: the token is an installation id, a GUID made once and kept in <app-data>/firebase-token.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Service
    {
        static readonly object gate = new object();

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public override IBinder OnBind(Intent intent) => null;

        // Starting the service makes sure the token exists.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            GetToken();
            return StartCommandResult.NotSticky;
        }

        // The stable push token of this installation.
        public string GetToken()
        {
            var file = Path.Combine(Android.App.Application.Context.ApplicationInfo.DataDir, "firebase-token");
            lock (gate)
            {
                if (File.Exists(file))
                {
                    var token = File.ReadAllText(file).Trim();
                    if (token.Length > 0)
                        return token;
                }
                var made = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, made);
                return made;
            }
        }
    }
}
