/*
 * Reads system information and single named parameters from the server. GetSysInfoData never
 * returns null: even an empty reply yields an object with VersionNumeric 361.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Json;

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
            var result = Execute("GetSysInfoData", null, ticket);
            if (!string.IsNullOrEmpty(result))
            {
                var data = JsonValue.Parse(result);
                // Missing keys fall back to empty strings, and VersionNumeric falls back to 361,
                // the same value used when the reply is empty.
                return new SysInfoData
                {
                    Version = Utility.ValJson<string>(data, "version", string.Empty),
                    VersionFullName = Utility.ValJson<string>(data, "versionFullName", string.Empty),
                    CustomerName = Utility.ValJson<string>(data, "customerName", string.Empty),
                    VersionNumeric = Utility.ValJson<int>(data, "versionNumeric", 361)
                };
            }
            return new SysInfoData() { VersionNumeric = 361 };
        }

        public string GetParam(string ticket, string key)
        {
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("key", key);

            var result = Execute("GetParam", parameters, ticket);
            // Every double quote is removed, so a JSON string reply "abc" becomes abc without its
            // quotes; a null reply or the text "null" gives an empty string.
            return result != null && result != "null" ? result.ToString().Replace("\"","") : string.Empty;
        }
    }
}
