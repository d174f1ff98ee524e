// Stand-in for Mono.Android's Android.Content.PM and Android.Content.Res (ApplicationInfo, PackageManager, PackageInfo, ConfigChanges, Permission, Orientation).
using System;
using System.Reflection;
using Android.Runtime;

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();

        // The package of NorroTec.Droid's AndroidManifest.xml; a public field as on Android, so a host may change it.
        public string PackageName = "com.norrotec.app";

        // The app's private data folder: the app-data folder.
        public string DataDir => AppData.Folder;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
    }

    public enum PackageInfoFlags
    {
        None = 0,
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        // The version name is that of the assembly holding the running activity (the app's Android head), as the manifest would give it.
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var assembly = Android.App.Activity.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
            var version = assembly?.GetName().Version;
            return new PackageInfo { PackageName = packageName, VersionName = version?.ToString() };
        }
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }
}
