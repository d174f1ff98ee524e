// Stand-in for Mono.Android's Android.Content (Context, Intent, ContentResolver, ContentUris, dialog interfaces): one application context serves every Context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string ConnectivityService = "connectivity";

        // One of each system service for the whole application.
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        WindowService => new WindowManager(),
                        NotificationService => new NotificationManager(this),
                        PowerService => new PowerManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        _ => null,
                    };
                    if (service != null)
                        services[name] = service;
                }
                return service;
            }
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;

        public virtual string PackageName => ApplicationInfo.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        // Runs the Android Service that the intent names (see Android.App.Service).
        public virtual void StartService(Intent service) => Android.App.Service.Start(service);

        // An intent that names an Activity class starts (or brings back) that activity; any other is shown on the console.
        public virtual void StartActivity(Intent intent) => Activity.Start(intent);
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string packageName, Type type)
        {
            PackageName = packageName;
            Type = type;
        }

        internal Type Type { get; }

        public string PackageName { get; }

        public string ClassName => Type.FullName;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }

        public Intent(Context packageContext, Type type)
        {
            SetClass(packageContext, type);
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ComponentName Component { get; private set; }

        // The intent a chooser made by CreateChooser asks the user to answer.
        public Intent ChooserTarget { get; private set; }

        public Intent SetClass(Context packageContext, Type type)
        {
            // A null context takes the application's package name here, while Android's setClass
            // throws on a null context.
            Component = new ComponentName(packageContext?.PackageName ?? ApplicationInfo.Instance.PackageName, type);
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        // As on Android, setting the type clears the data, and setting the data clears the type.
        public Intent SetType(string type)
        {
            Data = null;
            Type = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent { Action = ActionChooser, ChooserTarget = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var text = new StringBuilder("Intent {");
            if (Action != null) text.Append(" act=").Append(Action);
            if (Data != null) text.Append(" dat=").Append(Data);
            if (Type != null) text.Append(" typ=").Append(Type);
            if (Flags != 0) text.Append(" flg=0x").Append(((int)Flags).ToString("x"));
            if (Component != null) text.Append(" cmp=").Append(Component.PackageName).Append('/').Append(Component.ClassName);
            if (extras.Count > 0) text.Append(" (has extras)");
            return text.Append(" }").ToString();
        }
    }

    // Answers queries on content URIs: a content URI whose path is an existing file is a one-row cursor describing that file
    // (columns _data = the path, _display_name, _size); any other content URI gives no rows.
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>
        /// Selection, its arguments and the sort order are ignored, and no content provider is
        /// asked: the URI's path alone picks the file.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // A null projection gives these three columns, where Android gives all of the
            // provider's columns.
            var columns = projection ?? new[] { "_data", "_display_name", "_size" };
            var rows = new List<object[]>();
            var path = uri?.Path;
            // The scheme is not checked, so a file URI is answered the same way, unlike Android,
            // where a URI whose scheme is not content gives a null cursor.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                var info = new FileInfo(path);
                var row = new object[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    row[i] = columns[i] switch
                    {
                        "_data" => info.FullName,
                        "_display_name" => info.Name,
                        "_size" => info.Length,
                        _ => null,
                    };
                }
                rows.Add(row);
            }
            return new ListCursor(columns, rows);
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            var text = contentUri.ToString();
            int cut = text.IndexOfAny(new[] { '?', '#' });
            var head = cut < 0 ? text : text.Substring(0, cut);
            var tail = cut < 0 ? "" : text.Substring(cut);
            return Android.Net.Uri.Parse(head.TrimEnd('/') + "/" + id + tail);
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }
}
