/*
 * Reads the app's version name from the package manager. GetVersion appends the version of the
 * assembly that contains this class, giving VersionName - Core followed by a four-part number.
 * GetVersionShort returns just the name, or an empty string when it is null.
 */
using System;
using Android.Content;
using Java.Lang;
using Android.Content.PM;
using static NorroTec.Core.Services.Version;
using NorroTec.Core;
using NorroTec.Core.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(NorroTec.Core.Droid.Services.VersionService))]
namespace NorroTec.Core.Droid.Services
{
    public class VersionService : IVersion
    {
        public string GetVersion()
        {
            var ct = Xamarin.Forms.Forms.Context;

            var pm = ct.PackageManager;

            var androidDetails = pm.GetPackageInfo(ct.PackageName, 0);
            var coreDetails = System.Reflection.Assembly.GetExecutingAssembly().GetName();

            return $"{androidDetails.VersionName} - Core {coreDetails.Version}";
        }

        public string GetVersionShort()
        {
            var ct = Xamarin.Forms.Forms.Context;

            var pm = ct.PackageManager;

            var androidDetails = pm.GetPackageInfo(ct.PackageName, 0);

            return androidDetails.VersionName ?? "";
        }
    }
}
