// Stand-in for Xamarin.Essentials.AppInfo: the package name is that of the activity given to Platform.Init, else of the application context.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName =>
            ((Android.Content.Context)Platform.CurrentActivity ?? Android.App.Application.Context).PackageName;
    }
}
