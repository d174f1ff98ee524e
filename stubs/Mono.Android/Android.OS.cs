// Stand-in for Mono.Android's Android.OS (Bundle, Build, Environment, PowerManager, AsyncTask, IBinder, Message).
// Storage folders are under the app-data folder: <app-data>/sdcard is the external storage, <app-data>/system-data the data directory.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public sealed class Message : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            // The stand-in plays a current device.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryMovies = "Movies";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AppData.Sub("sdcard"));

        public static Java.IO.File DataDirectory => new Java.IO.File(AppData.Sub("system-data"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(AppData.Sub("sdcard", type));
    }

    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }

        public static PowerManager FromContext(Context context) => (PowerManager)context.GetSystemService(Context.PowerService);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        // The device has nothing to keep awake.
        public sealed class WakeLock : Java.Lang.Object
        {
            internal WakeLock(string tag) { }

            public void Acquire() { }

            public void Release() { }
        }
    }

    // Execute runs OnPreExecute on the caller's thread, RunInBackground on a worker, then OnPostExecute (or OnCancelled when
    // cancelled) on the caller's SynchronizationContext when it has one (the main thread), else on the worker.
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        int started;
        volatile bool cancelled;

        public bool IsCancelled => cancelled;

        /// <summary>
        /// Always true in this stub, and mayInterruptIfRunning is ignored; Android returns false
        /// when the task has already completed, and may interrupt the worker.
        /// </summary>
        public bool Cancel(bool mayInterruptIfRunning)
        {
            cancelled = true;
            return true;
        }

        protected virtual void OnPreExecute() { }

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnProgressUpdate(params TProgress[] values) { }

        protected virtual void OnPostExecute(TResult result) { }

        protected virtual void OnCancelled() { }

        protected virtual void OnCancelled(TResult result) => OnCancelled();

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
                throw new Java.Lang.IllegalStateException("Cannot execute task: the task has already been executed (a task can be executed only once)");
            var mainThread = SynchronizationContext.Current;
            OnPreExecute();
            // Each task runs at once on the thread pool, so two tasks can overlap here; Android's
            // Execute queues tasks on a serial executor.
            Task.Run(() => RunInBackground(@params)).ContinueWith(work =>
            {
                if (work.IsFaulted)
                {
                    // On Android the exception escapes on the worker thread and ends the app; here
                    // it is only logged, and neither OnPostExecute nor OnCancelled runs.
                    Console.Error.WriteLine($"[AsyncTask] {GetType().Name}: {work.Exception.InnerException}");
                    return;
                }
                void Finish()
                {
                    if (cancelled)
                        OnCancelled(work.Result);
                    else
                        OnPostExecute(work.Result);
                }
                if (mainThread != null)
                    mainThread.Post(_ => Finish(), null);
                else
                    Finish();
            }, TaskScheduler.Default);
            return this;
        }
    }
}
