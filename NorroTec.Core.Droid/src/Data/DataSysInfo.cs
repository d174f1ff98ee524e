/*
 * Stores version and customer details in app settings and returns them as a SysInfoData. Save
 * writes all four values. GetSysInfo rebuilds the object only when a version string is present,
 * and Delete clears every value. Values are read straight from settings on each access, so any
 * instance sees what another has saved.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;

namespace NorroTec.Core.Data
{
    public class DataSysInfo : IDisposable
    {
        public DataSysInfo()
        {
        }
        /// <summary>
        /// Uses the same "Server" prefix as DataServer, but with different key names, such as
        /// "Server.Version", so the two classes share no key.
        /// </summary>
        private string Sufix = "Server";
        private string Version
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".Version", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".Version", value);
            }
        }
        private string VersionFullName
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".VersionFullName", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".VersionFullName", value);
            }
        }
        private string CustomerName
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".CustomerName", null);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".CustomerName", value);
            }
        }
        /// <summary>
        /// Reads back 0 when never saved, since 0 is the default passed to the settings lookup.
        /// </summary>
        private int VersionNumeric
        {
            get
            {
                return Helpers.Settings.AppSettings.GetValueOrDefault(Sufix + ".VersionNumeric", 0);
            }
            set
            {
                Helpers.Settings.AppSettings.AddOrUpdateValue(Sufix + ".VersionNumeric", value);
            }
        }
        /// <summary>
        /// Version alone decides whether anything is stored; with a null or empty version the
        /// result is null, even if the other keys hold values.
        /// </summary>
        public SysInfoData GetSysInfo()
        {
            if (!string.IsNullOrEmpty(this.Version))
            {
                return new SysInfoData()
                {
                    Version = this.Version,
                    VersionFullName = this.VersionFullName,
                    CustomerName = this.CustomerName,
                    VersionNumeric = this.VersionNumeric
                };
            }
            return null;
        }
        /// <summary>
        /// Returns the same item it was given, after writing its four values.
        /// </summary>
        public SysInfoData Save(SysInfoData item)
        {
            this.Version = item.Version;
            this.VersionFullName = item.VersionFullName;
            this.CustomerName = item.CustomerName;
            this.VersionNumeric = item.VersionNumeric;
            return item;
        }
        /// <summary>
        /// Setting VersionNumeric to 0 matches its read-back default, and the null Version makes
        /// GetSysInfo return null afterwards.
        /// </summary>
        public void Delete()
        {
            this.Version = null;
            this.VersionFullName = null;
            this.CustomerName = null;
            this.VersionNumeric = 0;
        }

        /// <summary>
        /// There is nothing to release; this lets callers wrap the class in a using block.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
