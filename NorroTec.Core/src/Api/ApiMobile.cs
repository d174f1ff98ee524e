/*
 * Reports each functionality the user opens to the "Mobile" controller as a POST. The report
 * carries the platform, the app id, the short version and a tracking id. A login call obtains the
 * tracking id, and later calls send it back, so a login report must come before the others for
 * them to carry an id.
 */
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Services;


namespace NorroTec.Core.Api
{
    public class ApiMobile : CallServer
    {
        /// <summary>
        /// Is static, so every ApiMobile instance shares the one tracking id from the last login
        /// report.
        /// </summary>
        public static int? TrackingId { get; set; }

        public ApiMobile(Server server)
        {
            controller = "Mobile";
            this.server = server;
        }

        public async Task SaveMobileUserAccess(string ticket, string functionality, object objectContent = null, string objectTypeName = null, bool loginAccess = false, bool searchCurrentLocation = false)
        {
            var ret = await ExecutePostAsync(ticket, "SaveMobileUserAccess",
                new
                {
                    platformId = Utility.PlatformId(),
                    appId = Client.AppId(),
                    appVersion = Version.GetVersionShort(),
                    trackingId = !loginAccess ? TrackingId : null,
                    functionalityName = functionality,
                    objectContent = objectContent,
                    objectTypeName = objectTypeName
                }
            );

            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                if (loginAccess)
                {
                    // The reply is read as a JSON string and then parsed as an integer. A
                    // non-numeric value makes int.Parse throw out of this method.
                    TrackingId = int.Parse(JSONSerializer<string>.DeSerialize(ret));
                }
            }
        }
    }
}
