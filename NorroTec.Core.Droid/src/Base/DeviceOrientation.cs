/*
 * Asks the platform implementation of IDeviceOrientation, found through Xamarin.Forms
 * DependencyService, whether the device is in landscape, in portrait or undefined.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class DeviceOrientation
    {
        public enum DeviceOrientationType
        {
            Undefined,
            Landscape,
            Portrait
        }

        public interface IDeviceOrientation
        {
            DeviceOrientationType GetOrientation();
        }

        public static DeviceOrientationType GetDeviceOrientation()
        {
            return DependencyService.Get<IDeviceOrientation>().GetOrientation();
        }
    }
}
