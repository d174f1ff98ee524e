// Stand-in for Mono.Android's Android.App.Application and Activity: the framework's part (creating an activity, its life cycle,
// new intents, results of StartActivityForResult) is done by the static members Launch, Start, PerformNewIntent and AnswerActivityResult.
//
// Hook for a host (the text screen, tests): Activity.StartActivityForResult does not open a picker; it records the request in
// Activity.PendingActivityResult and raises Activity.ActivityResultRequested. Activity.AnswerActivityResult(path) then answers it:
// a path gives OnActivityResult(requestCode, Result.Ok, intent whose Data is the file:// Uri of that path); null or "" gives
// OnActivityResult(requestCode, Result.Canceled, null). Call it on the main thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Application : ContextWrapper
    {
        static readonly object gate = new object();
        static Application current;

        public Application()
        {
            lock (gate)
                current ??= this;
        }

        // The application's context; made on first use when the host made none.
        public static Context Context
        {
            get
            {
                lock (gate)
                    return current ??= new Application();
            }
        }

        public virtual void OnCreate() { }
    }

    // A StartActivityForResult request waiting for its answer.
    public sealed class ActivityResultRequest
    {
        internal ActivityResultRequest(Activity activity, Intent intent, int requestCode)
        {
            Activity = activity;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Activity Activity { get; }

        // The intent as started (for a chooser, the chooser intent).
        public Intent Intent { get; }

        public int RequestCode { get; }

        // The chooser's title, if the intent is a chooser.
        public string Title => Intent.GetStringExtra(Intent.ExtraTitle);

        // The MIME type asked for ("file/*", "video/*"), read through a chooser.
        public string Type => (Intent.ChooserTarget ?? Intent).Type;
    }

    public class Activity : ContextWrapper
    {
        static readonly object gate = new object();

        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public Application Application => (Application)Android.App.Application.Context;

        // The activity in front.
        public static Activity Current { get; private set; }

        public static ActivityResultRequest PendingActivityResult { get; private set; }

        public static event Action<ActivityResultRequest> ActivityResultRequested;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        View contentView;

        // The view shown in the activity's window: it is attached to the window (OnAttachedToWindow down its tree).
        public virtual void SetContentView(View view)
        {
            contentView?.DispatchDetachedFromWindow();
            contentView = view;
            view?.DispatchAttachedToWindow();
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            var request = new ActivityResultRequest(this, intent, requestCode);
            lock (gate)
                PendingActivityResult = request;
            ActivityResultRequested?.Invoke(request);
        }

        // Answers the pending StartActivityForResult request (see the top of this file); false when none is pending.
        public static bool AnswerActivityResult(string path)
        {
            ActivityResultRequest request;
            lock (gate)
            {
                request = PendingActivityResult;
                PendingActivityResult = null;
            }
            if (request == null)
                return false;
            if (string.IsNullOrEmpty(path))
                request.Activity.OnActivityResult(request.RequestCode, Result.Canceled, null);
            else
                request.Activity.OnActivityResult(request.RequestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
            return true;
        }

        // What Android does to start an activity: makes it, gives it its intent and runs OnCreate and OnStart.
        public static Activity Launch(Type activityType, Intent intent, Bundle savedInstanceState = null)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            if (intent == null)
            {
                intent = new Intent { Action = Intent.ActionMain };
                intent.SetClass(activity, activityType);
            }
            activity.Intent = intent;
            lock (gate)
                Current = activity;
            activity.OnCreate(savedInstanceState);
            activity.OnStart();
            return activity;
        }

        // What Android does when an intent reaches a running activity.
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        // Context.StartActivity: an intent naming an Activity class goes to the running activity of that class, else starts one;
        // any other intent (a file to view) is printed on the console.
        internal static void Start(Intent intent)
        {
            var type = intent.Component?.Type;
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                var current = Current;
                if (current != null && type.IsInstanceOfType(current))
                    current.PerformNewIntent(intent);
                else
                    Launch(type, intent);
                return;
            }
            Console.WriteLine("[activity] " + intent);
        }
    }
}
