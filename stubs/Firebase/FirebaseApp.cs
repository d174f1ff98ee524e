// Stand-in for Xamarin.Firebase.Common's FirebaseApp.InitializeApp: holds the application context; there is no Firebase service.
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        FirebaseApp(Context context)
        {
            ApplicationContext = context;
        }

        public Context ApplicationContext { get; }

        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context) => Instance ??= new FirebaseApp(context.ApplicationContext ?? context);
    }
}
