using System;
using System.Globalization;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;

namespace NorroTec.Core.Data
{
    public class DataAuthentication : IDisposable
    {
        public DataAuthentication()
        {
        }
        /// <summary>
        /// Every setting key is "Authentication." plus the field name, e.g. "Authentication.Ticket".
        /// </summary>
        private string Sufix = "Authentication";
        private string Ticket
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Ticket", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Ticket", value);
            }
        }
        private int Duration
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Duration", 0);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Duration", value);
            }
        }
        /// <summary>
        /// Kept as round-trip UTC text; reads as DateTime.MinValue when never saved.
        /// </summary>
        private DateTime Create
        {
            get
            {
                string value = Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Create", null);
                return string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Create", value == DateTime.MinValue ? null : value.ToString("o", CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Always returns an object; Ticket is null when no login is stored.
        /// </summary>
        public Authentication GetAuthentication()
        {
            return new Authentication { Ticket = Ticket, Duration = Duration, Create = Create };
        }
        /// <summary>
        /// Returns the same item it was given, after writing its fields to settings.
        /// </summary>
        public Authentication Save(Authentication item)
        {
            this.Ticket = item.Ticket;
            this.Duration = item.Duration;
            this.Create = item.Create;
            return item;
        }
        public void Delete()
        {
            this.Ticket = null;
            this.Duration = 0;
            this.Create = DateTime.MinValue;
        }

        public void Dispose()
        {

        }
    }
}
