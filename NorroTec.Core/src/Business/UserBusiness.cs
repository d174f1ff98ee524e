/*
 * Returns the signed-in user's data, using the cached Settings.User and calling the API only when
 * no cached user with a nonzero id exists. Returns null when the user data functionality is off or
 * no login ticket is present.
 */
namespace NorroTec.Core.Business
{
    using System;
    using System.Json;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using NorroTec.Core.Api;
    using NorroTec.Core.Base;
    using NorroTec.Core.Data;
    using NorroTec.Core.Enum;
    using NorroTec.Core.Helpers;
    using NorroTec.Core.Model;

    public class UserBusiness
    {
        public static async Task<UserData> UserDataAsync()
        {
            if (!Functionality.ValidateFunctionality(TypeFunctionality.UserData))
                return null;

            var userCache = Settings.User;
            if (userCache != null && userCache.UserId != 0)
                return userCache;

            return await UserBusiness.LoadDataAsync();
        }

        private static async Task<UserData> LoadDataAsync()
        {
            var result = await UserBusiness.TaskUserData();

            // A null result is stored too, so the next call fetches again.
            Settings.User = result;

            return result;
        }

        private static async Task<UserData> TaskUserData()
        {
            return await Task.Factory.StartNew(() =>
            {
                var token = new DataAuthentication().GetAuthentication().Ticket;
                // Without a ticket the API is not called.
                if (string.IsNullOrEmpty(token))
                {
                    return null;
                }

                var apiUser = new ApiUser(new DataServer().GetServer());
                return apiUser.GetUserData(token);
            });
        }
    }
}
