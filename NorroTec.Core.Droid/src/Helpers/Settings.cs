/*
 * Persists app state as key-value pairs in the cross-platform settings store: authentication,
 * server connection, notification token, user profile and a general settings string. Each property
 * reads or writes one or more keys on every access, so no value is cached in memory. The
 * notification token falls back to the Firebase service when unset, and Clear resets most of the
 * values.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using NorroTec.Core.Model;
using Xamarin.Forms;
using NorroTec.Core.Interfaces;

namespace NorroTec.Core.Helpers
{
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        #region Setting Constants

        /// <summary>
        /// Every property goes through this store, and keys come from nameof, so renaming a
        /// property or a user model member changes its key and leaves previously saved values
        /// unreachable.
        /// </summary>
        public static ISettings AppSettings => CrossSettings.Current;

        public static string AuthenticationToken
        {
            // Returns null when nothing has been saved under this key.
            get => AppSettings.GetValueOrDefault(nameof(AuthenticationToken), null);
            set => AppSettings.AddOrUpdateValue(nameof(AuthenticationToken), value);
        }

        public static string AuthenticationData
        {
            get => AppSettings.GetValueOrDefault(nameof(AuthenticationData), null);
            set => AppSettings.AddOrUpdateValue(nameof(AuthenticationData), value);
        }

        public static string ServerURL
        {
            get => AppSettings.GetValueOrDefault(nameof(ServerURL), null);
            set => AppSettings.AddOrUpdateValue(nameof(ServerURL), value);
        }

        public static string ServerInstance
        {
            get => AppSettings.GetValueOrDefault(nameof(ServerInstance), null);
            set => AppSettings.AddOrUpdateValue(nameof(ServerInstance), value);
        }

        public static string ServerPin
        {
            get => AppSettings.GetValueOrDefault(nameof(ServerPin), null);
            set => AppSettings.AddOrUpdateValue(nameof(ServerPin), value);
        }

        public static bool ShowIndirectSubordinates
        {
            // Reads false until a value is stored.
            get => AppSettings.GetValueOrDefault(nameof(ShowIndirectSubordinates), false);
            set => AppSettings.AddOrUpdateValue(nameof(ShowIndirectSubordinates), value);
        }

        public static string URLTicket
        {
            get => AppSettings.GetValueOrDefault(nameof(URLTicket), null);
            set => AppSettings.AddOrUpdateValue(nameof(URLTicket), value);
        }

        public static string NotificationCloudMessagingToken
        {
            get {
                // The stored token is tried first; only when it is null or empty is IFirebase
                // asked, and a non-empty result is saved through the setter so later reads skip
                // the service.
                string token = AppSettings.GetValueOrDefault(nameof(NotificationCloudMessagingToken), null);
                if(string.IsNullOrEmpty(token))
                {
                    // If no IFirebase is resolved, the ?. leaves token null and the getter returns
                    // null.
                    token = DependencyService.Get<IFirebase>()?.GetToken();
                    if(!string.IsNullOrEmpty(token))
                    {
                        NotificationCloudMessagingToken = token;
                    }
                }
                return token;
            }
            set => AppSettings.AddOrUpdateValue(nameof(NotificationCloudMessagingToken), value);
        }

        /// <summary>
        /// A new object is built on every read, so changing the returned object saves nothing;
        /// assign a whole ValberioLogUser instead.
        /// </summary>
        public static ValberioLogUser UserInfo
        {
            // The UserId key holds text; when it is absent the "0" default makes UserId 0, and a
            // stored value that is not an integer makes int.Parse throw.
            get => new ValberioLogUser
            {
                UserId = int.Parse(AppSettings.GetValueOrDefault(nameof(ValberioLogUser.UserId), "0")),
                UserName = AppSettings.GetValueOrDefault(nameof(ValberioLogUser.UserName), null),
                AvatarUrl = AppSettings.GetValueOrDefault(nameof(ValberioLogUser.AvatarUrl), null),
                OccupationDescription = AppSettings.GetValueOrDefault(nameof(ValberioLogUser.OccupationDescription), null),
                UserNameManager = AppSettings.GetValueOrDefault(nameof(ValberioLogUser.UserNameManager), null)
            };
            set
            {
                // A null value writes null to every user key through ?., and each key is written
                // separately.
                AppSettings.AddOrUpdateValue(nameof(ValberioLogUser.UserId), value?.UserId.ToString());
                AppSettings.AddOrUpdateValue(nameof(ValberioLogUser.UserName), value?.UserName);
                AppSettings.AddOrUpdateValue(nameof(ValberioLogUser.AvatarUrl), value?.AvatarUrl);
                AppSettings.AddOrUpdateValue(nameof(ValberioLogUser.OccupationDescription), value?.OccupationDescription);
                AppSettings.AddOrUpdateValue(nameof(ValberioLogUser.UserNameManager), value?.UserNameManager);
            }
        }

        public static UserData User
        {
            // nameof yields only the member name, so these are the same keys UserInfo uses: User
            // and UserInfo are two views of one stored profile, and writing either changes both.
            get => new UserData { UserId = int.Parse(AppSettings.GetValueOrDefault(nameof(UserData.UserId), "0")), UserName = AppSettings.GetValueOrDefault(nameof(UserData.UserName), null), AvatarUrl = AppSettings.GetValueOrDefault(nameof(UserData.AvatarUrl), null), OccupationDescription = AppSettings.GetValueOrDefault(nameof(UserData.OccupationDescription), null), UserNameManager = AppSettings.GetValueOrDefault(nameof(UserData.UserNameManager), null) };
            set
            {
                AppSettings.AddOrUpdateValue(nameof(UserData.UserId), value?.UserId.ToString());
                AppSettings.AddOrUpdateValue(nameof(UserData.UserName), value?.UserName);
                AppSettings.AddOrUpdateValue(nameof(UserData.AvatarUrl), value?.AvatarUrl);
                AppSettings.AddOrUpdateValue(nameof(UserData.OccupationDescription), value?.OccupationDescription);
                AppSettings.AddOrUpdateValue(nameof(UserData.UserNameManager), value?.UserNameManager);
            }
        }
        #endregion

        /// <summary>
        /// Resets authentication, server, notification and user values; URLTicket and
        /// GeneralSettings keep whatever is stored.
        /// </summary>
        public static void Clear()
        {
            AuthenticationToken = null;
            AuthenticationData = null;
            ServerURL = null;
            ServerInstance = null;
            ServerPin = null;
            ShowIndirectSubordinates = false;
            // After this, the next read of the token asks IFirebase again.
            NotificationCloudMessagingToken = null;
            // Also clears the keys User reads, since both properties share them.
            UserInfo = null;
        }

        public static string GeneralSettings
        {
            // Uses the fixed key settings_key and returns SettingsDefault when nothing is stored.
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }
    }
}
