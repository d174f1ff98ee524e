/*
 * Handles Android push messages that arrive through a wake-lock handoff. A receiver calls
 * RunIntentInService, which creates one shared partial wake lock on first use, acquires it and
 * redirects the intent to this service. OnHandleIntent then branches on the intent action.
 * Registration intents pass the new token to PushNotificationService. Receive intents pass title,
 * body and tag to it and then post a system notification. The finally block releases the shared
 * lock after each handled intent, and CreateNotification posts only when the stored push settings
 * exist and are active.
 */
using Android.App;
using Android.Content;
using NorroTec.Core.Data;
using NorroTec.Core.PushNotificationApp;
using System;

namespace NorroTec.Droid.PushNotification
{
    [Service]
    public class NorroTecIntentService : IntentService
    {
        /// <summary>
        /// A single static lock is shared by every call: it is created once under LOCK and then
        /// reused, so all acquires and releases apply to the same object.
        /// </summary>
        private static Android.OS.PowerManager.WakeLock sWakeLock;
        // A variavel LOCK eh utilizada para modificar sWakeLock com thread-safety
        private static object LOCK = new object();

        public static void RunIntentInService(Android.Content.Context context, Intent intent)
        {
            lock (LOCK)
            {
                if (sWakeLock == null)
                {
                    // esse eh um codigo "deprecated", mas funciona em diferentes versoes do Android
                    var pm = Android.OS.PowerManager.FromContext(context);
                    // A partial lock keeps the CPU running while the screen may be off, long
                    // enough for the service to start and process the intent.
                    sWakeLock = pm.NewWakeLock(Android.OS.WakeLockFlags.Partial, "My WakeLock Tag");
                }
            }

            // Acquired before StartService so the device cannot sleep between the broadcast and
            // OnHandleIntent, whose finally block performs the matching release.
            sWakeLock.Acquire();
            // SetClass retargets the received intent explicitly at this service while keeping its
            // action and extras.
            intent.SetClass(context, typeof(NorroTecIntentService));
            context.StartService(intent);
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Context context = ApplicationContext;
                string action = intent.Action;

                if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
                {
                    // The token is forwarded only when there is no "error" extra and
                    // "registration_id" is non-empty.
                    if (string.IsNullOrEmpty(intent.GetStringExtra("error")) && !string.IsNullOrEmpty(intent.GetStringExtra("registration_id")))
                    {
                        var _pushService = new PushNotificationService();
                        _pushService.RegistrationPushToken(intent.GetStringExtra("registration_id"), Core.Enum.TypePlatform.Android);
                    }
                }
                else if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
                {
                    if (string.IsNullOrEmpty(intent.GetStringExtra("error")))
                    {
                        var _pushService = new PushNotificationService();
                        // The push goes to the core service first and is then shown to the user;
                        // GetNotificationType turns the tag into the notification id.
                        _pushService.ReceivePush(intent.GetStringExtra("title"), intent.GetStringExtra("body"), intent.GetStringExtra("tag"));

                        CreateNotification(intent.GetStringExtra("title"), intent.GetStringExtra("body"), intent.GetStringExtra("tag"), 
                            PushNotificationService.GetNotificationType(intent.GetStringExtra("tag")));
                    }
                }
            }
            finally
            {
                // Runs even when handling throws, so the acquire made in RunIntentInService is
                // always balanced.
                lock (LOCK)
                {
                    //Seguranca. Nao deixar de liberar o wakelock.
                    if (sWakeLock != null)
                        sWakeLock.Release();
                }
            }
        }

        /// <summary>
        /// anId serves as both the PendingIntent request code and the notification id, so a later
        /// push with the same id replaces the earlier notification and, through UpdateCurrent, its
        /// intent extras.
        /// </summary>
        private void CreateNotification(string title, string desc, string tag, int anId)
        {
            var sPush = new DataPushNotification().GetPushNotification();
            // If no settings record exists or it is inactive, nothing is posted, even though
            // ReceivePush has already run.
            if (sPush != null && sPush.IsActive)
            {
                var notificationIntent = new Intent(this, typeof(MainActivity));
                // The tag travels to MainActivity as "notificationContent" so the activity can
                // react to the tapped push.
                notificationIntent.PutExtra("notificationContent", tag);

                var stackBuilder = TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));

                // Add the intent, which inflates the back stack
                stackBuilder.AddNextIntent(notificationIntent);

                // pending intent be start an existing activity in the stack, rather than starting a new one
                PendingIntent pendingIntent = stackBuilder.GetPendingIntent(anId, PendingIntentFlags.UpdateCurrent);

                // sound
                var soundURI = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);

                // Lights blink white for 1000 ms on and 1000 ms off; the vibration pattern waits 0
                // ms, vibrates 80, pauses 100, vibrates 80.
                var notification = new Notification.Builder(this)
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Droid.Resource.Drawable.ic_notification)
                    .SetContentTitle(title)
                    .SetContentText(desc)
                    .SetAutoCancel(true)
                    .SetSound(soundURI)
                    .SetLights(global::Android.Graphics.Color.White.ToArgb(), 1000, 1000)
                    .SetVibrate(new long[] { 0, 80, 100, 80 })
                    .Build();

                // Get the notification manager service
                NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

                // Publish the notification
                notificationManager.Notify(anId, notification);
            }
        }
    }
}
