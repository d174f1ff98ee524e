/*
 * Stores app state in Xamarin.Essentials Preferences through static properties, each under a key
 * equal to its own property name. Renaming a property therefore loses the values already saved.
 * String settings read back as null until they are set and the flag reads as false.
 * GeneralSettings uses its own fixed key and reads as an empty string.
 */
using Xamarin.Essentials;
using NorroTec.Core.Model;

namespace NorroTec.Core.Helpers
{
    public static class Settings
    {
        private static readonly string SettingsDefault = string.Empty;
        private const string SettingsKey = "settings_key";

        public static string AuthenticationToken
        {
            get => Preferences.Get(nameof(AuthenticationToken), null);
            set => Preferences.Set(nameof(AuthenticationToken), value);
        }

        public static string AuthenticationData
        {
            get => Preferences.Get(nameof(AuthenticationData), null);
            set => Preferences.Set(nameof(AuthenticationData), value);
        }

        public static string ServerURL
        {
            get => Preferences.Get(nameof(ServerURL), null);
            set => Preferences.Set(nameof(ServerURL), value);
        }

        public static string ServerInstance
        {
            get => Preferences.Get(nameof(ServerInstance), null);
            set => Preferences.Set(nameof(ServerInstance), value);
        }

        public static string ServerPin
        {
            get => Preferences.Get(nameof(ServerPin), null); 
            set => Preferences.Set(nameof(ServerPin), value);
        }

        public static bool ShowIndirectSubordinates 
        { 
            get => Preferences.Get(nameof(ShowIndirectSubordinates), false);
            set => Preferences.Set(nameof(ShowIndirectSubordinates), value);
        }

        public static string URLTicket 
        { 
            get => Preferences.Get(nameof(URLTicket), null);
            set => Preferences.Set(nameof(URLTicket), value); 
        }

        /// <summary>
        /// Spread over five keys named after UserData members, so renaming those members changes
        /// the keys. The getter always builds a new non-null object. A missing UserId key reads as
        /// "0" and gives UserId 0, while a stored non-numeric value makes int.Parse throw.
        /// </summary>
        public static UserData User
        {
            get => new UserData { UserId = int.Parse(Preferences.Get(nameof(UserData.UserId), "0")), UserName = Preferences.Get(nameof(UserData.UserName), null), AvatarUrl = Preferences.Get(nameof(UserData.AvatarUrl), null), OccupationDescription = Preferences.Get(nameof(UserData.OccupationDescription), null), UserNameManager = Preferences.Get(nameof(UserData.UserNameManager), null) };
            set
            {
                // A null value writes null into every key rather than skipping them.
                Preferences.Set(nameof(UserData.UserId), value?.UserId.ToString());
                Preferences.Set(nameof(UserData.UserName), value?.UserName);
                Preferences.Set(nameof(UserData.AvatarUrl), value?.AvatarUrl);
                Preferences.Set(nameof(UserData.OccupationDescription), value?.OccupationDescription);
                Preferences.Set(nameof(UserData.UserNameManager), value?.UserNameManager);
            }
        }

        /// <summary>
        /// Removes every key in the default preference store, not only the keys defined here.
        /// </summary>
        public static void Clear() => Preferences.Clear();

        public static string GeneralSettings
        {
            get => Preferences.Get(SettingsKey, SettingsDefault);
            set => Preferences.Set(SettingsKey, value);
        }

    }
}
