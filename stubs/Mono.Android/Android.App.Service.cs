// Stand-in for Mono.Android's Android.App.Service and IntentService: Context.StartService makes the named service once
// (OnCreate), then calls OnStartCommand on the caller's thread; an IntentService handles its intents one at a time on a worker.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int lastStartId;

        public virtual void OnCreate() { }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnTaskRemoved(Intent rootIntent) { }

        public virtual void OnDestroy() { }

        public void StopSelf()
        {
            lock (running)
            {
                if (!running.TryGetValue(GetType(), out var service) || service != this)
                    return;
                running.Remove(GetType());
            }
            OnDestroy();
        }

        internal static void Start(Intent intent)
        {
            var type = intent?.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            Service service;
            bool created = false;
            int startId;
            lock (running)
            {
                if (!running.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    running[type] = service;
                    created = true;
                }
                startId = ++lastStartId;
            }
            if (created)
                service.OnCreate();
            // The returned StartCommandResult is ignored and nothing ever restarts a service here.
            // Android uses that result to decide whether to restart a service that was killed.
            service.OnStartCommand(intent, StartCommandFlags.None, startId);
        }
    }

    public abstract class IntentService : Service
    {
        readonly object gate = new object();
        Task tail = Task.CompletedTask;
        int pending;

        protected IntentService() { }

        protected IntentService(string name) { }

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            lock (gate)
            {
                pending++;
                tail = tail.ContinueWith(_ => Handle(intent), TaskScheduler.Default);
            }
            return StartCommandResult.NotSticky;
        }

        void Handle(Intent intent)
        {
            try
            {
                OnHandleIntent(intent);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[service] {GetType().Name}: {e}");
            }
            finally
            {
                bool idle;
                lock (gate)
                    idle = --pending == 0;
                // StopSelf, and so OnDestroy, runs here on the worker thread, not on the main
                // thread as on Android.
                if (idle)
                    StopSelf();
            }
        }

        protected abstract void OnHandleIntent(Intent intent);
    }
}
