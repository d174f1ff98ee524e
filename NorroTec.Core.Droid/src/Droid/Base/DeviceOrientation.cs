/*
 * Reports whether the display is in portrait or landscape for the shared IDeviceOrientation
 * service, registered as a Xamarin.Forms dependency. It reads the default display's current
 * rotation from the window manager on every call and keeps no state; Init does nothing.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using static NorroTec.Core.Base.DeviceOrientation;
using Orientation = Android.Content.Res.Orientation;

[assembly: Xamarin.Forms.Dependency(typeof(NorroTec.Core.Droid.Base.DeviceOrientation))]
namespace NorroTec.Core.Droid.Base
{
    public class DeviceOrientation : IDeviceOrientation
    {
        public DeviceOrientation() { }

        public static void Init()
        { }

        public DeviceOrientationType GetOrientation()
        {
            IWindowManager windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            var rotation = windowManager.DefaultDisplay.Rotation;

            // Rotation is measured from the display's natural orientation: 90 and 270 count as
            // landscape, while 0 and 180 (upside down) count as portrait.
            bool landscape = rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270;

            if (!landscape)
                return DeviceOrientationType.Portrait;
            else
                return DeviceOrientationType.Landscape;
        }
    }
}
