// Stand-in for Xamarin.Forms.Platform.Android's AndroidPlatformServices, ticker, device info and system resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainLoop.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reads the night-mode bits of
        /// the device configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new TextTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA1.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppDataStorage();

        /// <summary>
        /// Prints the address instead of starting an Android view intent, as Xamarin.Forms does.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { lock (timers) timers.Remove(timer); timer.Dispose(); }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Forms.Quit();

        /// <summary>
        /// Estimates rather than measuring a native view: 8 per character of a Label's or Button's
        /// text, at least 40, capped by a finite width constraint, with height always 20, so a
        /// 10-character label gives 80 by 20.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            double width = Math.Max(text.Length * 8, 40);
            if (!double.IsInfinity(widthConstraint)) width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, 20));
        }
    }

    /// <summary>The app's isolated storage (UriImageSource's image cache): a folder under the app-data folder, found on every call.</summary>
    internal sealed class AppDataStorage : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            string root = Path.Combine(global::Android.App.Application.Context.ApplicationInfo.DataDir, "IsolatedStorage");
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            string full = Full(path);
            if (access != FileAccess.Read) Directory.CreateDirectory(Path.GetDirectoryName(full));
            return Task.FromResult<Stream>(new FileStream(full, mode, access, share));
        }
    }

    /// <summary>Animations are off, as with Android's "remove animations" setting: they jump to their end.</summary>
    internal sealed class TextTicker : Ticker
    {
        /// <summary>
        /// Always off and with no frame timer, unlike the Android ticker of Xamarin.Forms, which
        /// follows the system animator scale and runs a timer.
        /// </summary>
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    internal sealed class TextDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes, where Xamarin.Forms reads the display metrics of the device.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(NamedSize size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle),
                [Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body),
                [Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small),
            };
        }
    }
}
