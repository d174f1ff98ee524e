// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: hosts the Application on the text screen.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The Application given to LoadApplication.</summary>
        public Application FormsApplication { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        bool started;

        protected override void OnStart()
        {
            base.OnStart();
            if (FormsApplication != null && !started)
            {
                started = true;
                FormsApplication.SendStart();
            }
        }

        /// <summary>
        /// Shows the application's pages on a new text screen (TextScreen.Current), whose root view
        /// becomes the activity's content view. OnStart then starts the application (SendStart).
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            FormsApplication = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            var screen = new TextScreen(this, application);
            SetContentView(screen.RootView);
        }
    }
}
