/*
 * Decides whether the app holds the Xamarin.Essentials permission T and asks the user only when
 * needed. GetPermissionAsync first skips the storage permissions on Android 13 and later.
 * Otherwise it checks the current status, requests the permission if it is not granted, and
 * returns true only for Granted.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NorroTec.Core.Helpers
{
    public static class Permissions<T> where T : Xamarin.Essentials.Permissions.BasePermission, new()
    {
        public static Type ElementType => typeof(T);

        public static async Task<bool> GetPermissionAsync()
        {
            try
            {

                if (ReleasedPermissions())
                {
                    return true;
                }

                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<T>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<T>();
                }

                return status == PermissionStatus.Granted;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only on Android major version 13 or higher when T is StorageRead or
        /// StorageWrite. Every other platform, version or type falls through to the normal check.
        /// </summary>
        private static bool ReleasedPermissions() 
        {
            if (DeviceInfo.Platform == DevicePlatform.Android &&
                    DeviceInfo.Version.Major >= 13 && ElementType == typeof(Xamarin.Essentials.Permissions.StorageWrite))
            {
                return true;
            }

            if (DeviceInfo.Platform == DevicePlatform.Android &&
                    DeviceInfo.Version.Major >= 13 && ElementType == typeof(Xamarin.Essentials.Permissions.StorageRead))
            {
                return true;
            }

            return false;
        }

    }
}
