// Stand-in for Mono.Android's notifications (Notification.Builder, NotificationManager, PendingIntent, TaskStackBuilder).
//
// Hook for a host (the text screen, tests): NotificationManager.Notify prints "[notification] title: text" and keeps the
// notification; NotificationManager.Posted lists those kept by id, and NotificationManager.Tap(id) taps one: its content
// intent is sent (PendingIntent.Send, which starts the activity it names) and an auto-cancel notification is removed.
// A tap that starts an activity must come from the main thread (the activity's OnCreate runs there).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool AutoCancel { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { notification.ContentText = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            // No speaker, lights or vibrator: sound, lights and vibration have nothing to drive.
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetVibrate(long[] pattern) => this;

            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();

        internal NotificationManager(Context context) { }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
                posted[id] = notification;
            Console.WriteLine($"[notification] {notification.ContentTitle}: {notification.ContentText}");
        }

        // The notifications shown, by id.
        public static IReadOnlyDictionary<int, Notification> Posted
        {
            get
            {
                lock (posted)
                    return posted.ToDictionary(p => p.Key, p => p.Value);
            }
        }

        // Taps notification id: sends its content intent; false when there is no such notification.
        public static bool Tap(int id)
        {
            Notification notification;
            lock (posted)
            {
                if (!posted.TryGetValue(id, out notification))
                    return false;
                if (notification.AutoCancel)
                    posted.Remove(id);
            }
            notification.ContentIntent?.Send();
            return true;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;
        readonly bool newTask;

        internal PendingIntent(Context context, Intent intent, bool newTask = false)
        {
            this.context = context;
            this.intent = intent;
            this.newTask = newTask;
        }

        // A pending intent of a TaskStackBuilder starts its activity afresh in a new, cleared task (as Android's
        // FLAG_ACTIVITY_NEW_TASK | FLAG_ACTIVITY_CLEAR_TASK do); the caller runs on the main thread.
        public void Send()
        {
            if (newTask && intent.Component?.Type != null && typeof(Activity).IsAssignableFrom(intent.Component.Type))
                Activity.Launch(intent.Component.Type, intent);
            else
                context.StartActivity(intent);
        }
    }

    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();

        TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        // The parents come from the manifest's parentActivityName; no activity of the project declares one.
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        // The activity in front of the stack is the one the pending intent starts.
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            if (intents.Count == 0)
                throw new Java.Lang.IllegalStateException("No intents added to TaskStackBuilder; cannot getPendingIntent");
            return new PendingIntent(context, intents[intents.Count - 1], newTask: true);
        }
    }
}
