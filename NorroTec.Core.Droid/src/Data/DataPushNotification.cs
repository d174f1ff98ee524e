using System;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;

namespace NorroTec.Core.Data
{
    /// <summary>
    /// Keeps one push registration as separate entries in app settings. It holds no state of its
    /// own, so Dispose has nothing to release.
    /// </summary>
    public class DataPushNotification : IDisposable
    {
        public DataPushNotification()
        {
        }
        /// <summary>
        /// Every setting key is "PushNotification." plus the field name.
        /// </summary>
        private const string Sufix = "PushNotification";

        /// <summary>
        /// Tag of the notification that opened the app; read and cleared at start.
        /// </summary>
        public static string Tag
        {
            get
            {
                // Null when no tag has ever been stored.
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Tag", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Tag", value);
            }
        }
        /// <summary>
        /// Set once push notifications have been started in this run of the app.
        /// </summary>
        public static bool HasBeenInitialized { get; set; }

        private string Token
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Token", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Token", value);
            }
        }
        /// <summary>
        /// Holds a TypePlatform as an int. 0 is both the value returned when nothing is stored and
        /// the value Delete writes.
        /// </summary>
        private int Platform
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Platform", 0);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Platform", value);
            }
        }
        private bool IsActive
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".IsActive", false);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".IsActive", value);
            }
        }
        /// <summary>
        /// Returns null when no token is stored.
        /// </summary>
        public PushNotification GetPushNotification()
        {
            // A record is only returned when a token exists. Tag comes from the static setting,
            // not from anything Save wrote.
            if (!string.IsNullOrEmpty(this.Token))
            {
                return new PushNotification()
                {
                    Token = this.Token,
                    Platform = (TypePlatform)this.Platform,
                    IsActive = this.IsActive,
                    Tag = Tag
                };
            }
            return null;
        }
        /// <summary>
        /// Writes token, platform and active flag only; Tag is left as it was. The same item is
        /// returned.
        /// </summary>
        public PushNotification Save(PushNotification item)
        {
            this.Token = item.Token;
            this.Platform = (int)item.Platform;
            this.IsActive = item.IsActive;
            return item;
        }
        /// <summary>
        /// Resets the three registration entries but leaves Tag untouched.
        /// </summary>
        public void Delete()
        {
            this.Token = null;
            this.Platform = 0;
            this.IsActive = false;
        }

        public void Dispose()
        {

        }
    }
}
