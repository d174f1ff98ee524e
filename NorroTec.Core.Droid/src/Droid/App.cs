/*
 * Holds a process-wide static reference to the Android application, null until assigned.
 */
namespace NorroTec.Core.Droid
{
    public class App
    {
        public static global::Android.App.Application Instance = null;
    }
}
