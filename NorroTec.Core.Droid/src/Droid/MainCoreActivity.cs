/*
 * Base activity for the Xamarin.Forms app. OpenApp starts offline sync and lets the window show
 * over the lock screen. It then picks up a ticket from a deep link and a tag from a tapped
 * notification, and loads the core App with that tag. The activity also holds a single pending
 * activity-result callback for services that start other activities, and forwards permission
 * results to Xamarin.Essentials.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System;
using Android.App;
using Android.Content.PM;
using NorroTec.Core;
using Xamarin.Forms;
using NorroTec.Core.Services;
using Xamarin.Essentials;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;

namespace NorroTec.Core.Droid
{
    public class MainCoreActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Set by ConfigureActivityResultCallback and consumed by the next OnActivityResult.
        /// </summary>
        protected Action<int, Result, Intent> _activityResultCallback;

        protected void OpenApp()
        {
            SyncOfflineDataService.Execute();
            this.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.TurnScreenOn);

            Android.Net.Uri uri = Intent.Data;

            if (uri != null)
            {
                string scheme = uri.Scheme;
                string host = uri.Host;
                // Only the first path segment counts. A link with scheme performa, host equal to
                // the package name and path /abc stores abc as Settings.URLTicket; any other
                // scheme, any other host or an empty path stores nothing.
                string path = (uri.PathSegments?.Count > 0) ? uri.PathSegments[0] : "";

                if (scheme == "performa" && host == AppInfo.PackageName && !string.IsNullOrEmpty(path))
                {
                    Settings.URLTicket = path;
                }
            }

            // A tapped notification of the app brings its tag in the intent that starts it.
            if (!String.IsNullOrEmpty(Intent?.GetStringExtra("notificationContent")))
                DataPushNotification.Tag = Intent.GetStringExtra("notificationContent");

            if (!String.IsNullOrEmpty(DataPushNotification.Tag))
            {
                String tag = DataPushNotification.Tag;
                // The static tag is cleared before loading, so a later OpenApp does not reopen the
                // same notification target.
                DataPushNotification.Tag = "";
                LoadApplication(new NorroTec.Core.App(tag));
            }
            else
            {
                LoadApplication(new NorroTec.Core.App( "" ));
            }
        }

        public void ConfigureActivityResultCallback(Action<int, Result, Intent> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            _activityResultCallback = callback;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Runs once for whatever request code arrives and is then cleared, so each caller must
            // register again before its next StartActivityForResult.
            if (_activityResultCallback != null)
            {
                _activityResultCallback.Invoke(requestCode, resultCode, data);
                _activityResultCallback = null;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

    }
}
