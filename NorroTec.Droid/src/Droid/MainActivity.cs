/*
 * Entry activity that accepts view intents for the performa scheme. It initialises Firebase before
 * the base activity starts, then brings up Forms and its plugins, and finally hands control to the
 * shared core through OpenApp. Push intents go to the Firebase plugin both at creation and on each
 * new intent.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;

using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;

using NorroTec.Core.Droid;
using CarouselView.FormsPlugin.Android;
using Xamarin.Forms;
using Firebase.Messaging;

namespace NorroTec.Droid
{
    [Activity(Label = "@string/app_name", Icon = "@drawable/ic_launcher", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                      Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
                      DataScheme = "performa",
                      DataHost = "${applicationId}")
    ]
    public class MainActivity : MainCoreActivity
    {
        internal static readonly string CHANNEL_ID = "norrotec";
        internal static readonly int NOTIFICATION_ID = 100;

        protected override void OnCreate(Bundle bundle)
        {
            // Both layouts are assigned before base.OnCreate runs, so the base activity already
            // has them when it starts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // This runs ahead of base.OnCreate, so Firebase already has a default app during base
            // startup.
            Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);

            base.OnCreate(bundle);

            // Enable experimental CollectionView
            Forms.SetFlags("CollectionView_Experimental");

            // Forms Init
            Xamarin.Forms.Forms.Init(this, bundle);

            // Google Maps Init
            Xamarin.FormsMaps.Init(this, bundle);

            //Carousel View
            CarouselViewRenderer.Init();

            // Current Activity Plugin
            CrossCurrentActivity.Current.Init(this, bundle);

            // Xamarin Essentials Init
            Xamarin.Essentials.Platform.Init(this, bundle);

            // Image Loader Init
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            // Add App
            global::NorroTec.Core.Droid.App.Instance = Application;

            TouchEffect.Android.TouchEffectPreserver.Preserve();
            StartService(new Intent(this, typeof(FirebaseMessaging)));
            // This handles any notification carried by the launch intent. OnNewIntent passes true
            // here instead of false.
            FirebasePushNotificationManager.ProcessIntent(this, Intent, false);

            // This runs last, after every platform and plugin initialisation above.
            base.OpenApp();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent,true);
        }
    }
}
