// Stand-in for Android's main looper (the UI thread that Xamarin.Forms.Platform.Android posts to).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// One dedicated "main" thread that runs posted work in order, with a SynchronizationContext so
    /// that awaits on it come back to it. It counts pending async-void operations (event handlers)
    /// so that callers can wait until the app has settled.
    /// </summary>
    internal static class MainLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread thread;
        static bool running, dirty;
        static int asyncOps;
        static long done;
        internal static int WaitingForUser;
        internal static readonly List<Exception> Errors = new List<Exception>();
        internal static event Action Idle;

        internal static bool IsCurrent => thread != null && Thread.CurrentThread == thread;

        internal static void EnsureStarted()
        {
            lock (gate)
            {
                if (thread != null) return;
                thread = new Thread(Run) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        internal static void Post(Action action)
        {
            EnsureStarted();
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        internal static void Send(Action action)
        {
            if (IsCurrent) { action(); return; }
            ExceptionDispatchInfo error = null;
            using var finished = new ManualResetEventSlim();
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { finished.Set(); }
            });
            finished.Wait();
            error?.Throw();
        }

        static bool IsIdle => queue.Count == 0 && !running && !dirty && (asyncOps == 0 || WaitingForUser > 0);

        internal static bool WaitIdle(TimeSpan timeout)
        {
            if (IsCurrent) throw new InvalidOperationException("WaitIdle cannot be called on the main thread.");
            EnsureStarted();
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                long seen;
                lock (gate)
                {
                    while (!IsIdle)
                    {
                        var left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return false;
                        Monitor.Wait(gate, left);
                    }
                    seen = done;
                }
                // A short quiet period lets continuations of I/O that has just finished arrive.
                Thread.Sleep(30);
                lock (gate)
                    if (IsIdle && done == seen) return true;
            }
        }

        internal static void Changed()
        {
            lock (gate) { Monitor.PulseAll(gate); }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    if (queue.Count == 0 && dirty)
                    {
                        dirty = false;
                        action = () => Idle?.Invoke();
                    }
                    else
                    {
                        while (queue.Count == 0) { Monitor.PulseAll(gate); Monitor.Wait(gate); }
                        action = queue.Dequeue();
                        dirty = true;
                    }
                    running = true;
                }
                // Posted work that throws is recorded in Errors and the loop goes on. On Android,
                // an unhandled exception on the main thread ends the app.
                try { action(); }
                catch (Exception e) { Report(e); }
                lock (gate) { running = false; done++; Monitor.PulseAll(gate); }
            }
        }

        internal static void Report(Exception e)
        {
            lock (Errors) Errors.Add(e);
            Console.Error.WriteLine("[error] " + e);
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state));
            public override void OperationStarted() { lock (gate) asyncOps++; }
            public override void OperationCompleted() { lock (gate) { asyncOps--; Monitor.PulseAll(gate); } }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
