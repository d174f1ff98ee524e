/*
 * Checks a runtime permission and asks the user only if it is not already granted.
 */
using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace NorroTec.Core.Helpers
{
	public static class Permissions
	{
		public static async Task<Boolean> GetPermissionAsync(Plugin.Permissions.Abstractions.Permission permission)
		{
			try
			{
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
				if (status != PermissionStatus.Granted)
				{
					var permissions = await CrossPermissions.Current.RequestPermissionsAsync(permission);
					// If the request result lacks this permission, the earlier checked status is
					// kept, so the method returns false.
					if (permissions.ContainsKey(permission))
					{
						status = permissions[permission];
					}
				}

				return (status == PermissionStatus.Granted);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
