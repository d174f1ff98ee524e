/*
 * Asks the platform-specific IDeviceOrientation implementation, looked up through Xamarin.Forms
 * DependencyService, whether the device is in landscape or portrait.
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

        public static DeviceOrientationType GetDeviceOrientation()
        {
            // The implementation is looked up on every call; if none is registered, Get returns
            // null and this line throws.
            return DependencyService.Get<IDeviceOrientation>().GetOrientation();
        }

        public interface IDeviceOrientation
        {
            DeviceOrientationType GetOrientation();
        }
    }
}
