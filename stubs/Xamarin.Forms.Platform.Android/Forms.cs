// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): the platform's part of Xamarin.Forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Context = Android.Content.Context;
using Bundle = Android.OS.Bundle;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init sets Device.PlatformServices, and runs the main thread: one dedicated thread, started on
    /// first use, that runs everything posted with Device.BeginInvokeOnMainThread, timers and
    /// awaits that resume on it. Other threads reach it with InvokeAndWait and settle with WaitIdle.
    /// </summary>
    public static class Forms
    {
        static bool initialized;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized => initialized;

        /// <summary>Set when the app asked to quit (Application.Quit) or the user typed quit.</summary>
        public static bool QuitRequested { get; private set; }

        public static event EventHandler QuitCalled;

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            MainLoop.EnsureStarted();
            if (initialized) return;
            LoadAppAssemblies();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new TextDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            initialized = true;
        }

        // The app and its Android heads are loaded so that DependencyService and the renderer
        // registry see their [assembly: Dependency] and [assembly: ExportRenderer] attributes.
        static void LoadAppAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "NorroTec*.dll"))
                if (!loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                    AssemblyLoadContext.Default.LoadFromAssemblyPath(file);
        }

        internal static void Quit()
        {
            QuitRequested = true;
            QuitCalled?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>True on the main thread.</summary>
        public static bool IsMainThread => MainLoop.IsCurrent;

        /// <summary>Runs the action on the main thread and waits for it (inline when already there); its exception is rethrown.</summary>
        public static void InvokeAndWait(Action action) => MainLoop.Send(action);

        public static T InvokeAndWait<T>(Func<T> func)
        {
            T result = default;
            MainLoop.Send(() => result = func());
            return result;
        }

        /// <summary>
        /// Waits (not on the main thread) until the main thread has nothing queued, has refreshed the
        /// screen, and no async-void handler is still running, unless the app waits for the user
        /// (an alert is open). Returns false on timeout (default 30 s).
        /// </summary>
        public static bool WaitIdle(TimeSpan? timeout = null) => MainLoop.WaitIdle(timeout ?? TimeSpan.FromSeconds(30));

        /// <summary>Waits until the condition (evaluated on the main thread when idle) holds; false on timeout (default 30 s).</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            while (true)
            {
                MainLoop.WaitIdle(Max(end - DateTime.UtcNow));
                if (InvokeAndWait(condition)) return true;
                if (DateTime.UtcNow >= end) return false;
                Thread.Sleep(20);
            }
        }

        static TimeSpan Max(TimeSpan t) => t < TimeSpan.Zero ? TimeSpan.Zero : t;

        /// <summary>Exceptions that escaped work on the main thread (a real device would crash); each is also printed to stderr.</summary>
        public static IReadOnlyList<Exception> UnhandledExceptions
        {
            get { lock (MainLoop.Errors) return MainLoop.Errors.ToArray(); }
        }
    }
}
