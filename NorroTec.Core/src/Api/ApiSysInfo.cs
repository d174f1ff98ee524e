/*
 * Reads system information and named parameters from the "SysInfo" controller. The constructor
 * sets offlineAccess to true for this class.
 */
using System.Collections.Generic;
using System.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiSysInfo : CallServer
    {
        public ApiSysInfo(Server server)
        {
            controller = "SysInfo";
            this.server = server;
            offlineAccess = true;
        }

        public SysInfoData GetSysInfoData(string ticket)
        {
            string ret = Execute("GetSysInfoData", null, ticket);
            if (!string.IsNullOrEmpty(ret))
            {

                JsonValue jsonobj = JsonValue.Parse(ret);
                // Any key missing from the reply falls back to an empty string, or to 361 for
                // VersionNumeric.
                return new SysInfoData()
                {
                    Version = Utility.ValJson(jsonobj, "version", string.Empty),
                    VersionFullName = Utility.ValJson(jsonobj, "versionFullName", string.Empty),
                    CustomerName = Utility.ValJson(jsonobj, "customerName", string.Empty),
                    VersionNumeric = Utility.ValJson(jsonobj, "versionNumeric", 361)
                };
            }

            // An empty reply still yields an object. It carries the same VersionNumeric fallback
            // and leaves the other fields unset.
            return new SysInfoData()
            {
                VersionNumeric = 361
            };
        }

        public string GetParam(string ticket, string key)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>();
            pars.Add("key", key);
            string ret = Execute("GetParam", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                // Returns the parameter value with all double quotes removed, or an empty string
                // when the reply is empty or "null".
                return ret.ToString().Replace("\"", "");
            }

            return string.Empty;
        }

    }
}
