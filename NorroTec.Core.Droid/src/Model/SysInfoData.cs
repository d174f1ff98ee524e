/*
 * Holds system version data; VersionMinimum is true for a VersionNumeric of 361 or lower, so 361
 * gives true and 362 false.
 */
using Plugin.Settings;
using System;

namespace NorroTec.Core.Model
{
    public class SysInfoData
    {
        public string Version { get; set; }
        public string VersionFullName { get; set; }
        public string CustomerName { get; set; }
        public int VersionNumeric { get; set; }
        public bool VersionMinimum => VersionNumeric <= 361;
    }
}
