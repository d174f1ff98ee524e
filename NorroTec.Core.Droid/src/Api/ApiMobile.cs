/*
 * Records a user access on the server's "Mobile" controller and keeps the tracking id that links
 * later accesses to a login. SaveMobileUserAccess optionally gets the device position, then posts
 * platform, app and version data with the functionality and object details through
 * ExecutePostAsync. A login call stores the id the server returns in the static TrackingId, which
 * every instance shares. Later non-login calls send that id, so a login access has to be saved
 * first for them to carry one.
 */
using Plugin.Geolocator.Abstractions;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using NorroTec.Core.Services;

namespace NorroTec.Core.Api
{
    public class ApiMobile : CallServer
    {
        public ApiMobile(Server server)
        {
            this.controller = "Mobile";

            this.server = server;
        }

        public static int? TrackingId { get; set; }

        public async Task SaveMobileUserAccess(string ticket, string functionality, object objectContent = null, string objectTypeName = null, bool loginAccess = false, bool searchCurrentLocation = false)
        {
            // The location lookup is awaited only on request; otherwise Latitude and Longitude are
            // posted as null.
            var position = searchCurrentLocation ? await Utility.GetCurrentLocation() : null;

            // A login access always posts a null TrackingId because it is the call that gets a new
            // one.
            string response = await ExecutePostAsync(ticket, "SaveMobileUserAccess", new
            {
                PlatformId = Utility.PlatformId(),
                AppId = Client.AppId(),
                ApplicationVersion = Services.Version.GetVersionShort(),
                Latitude = position?.Latitude,
                Longitude = position?.Longitude,
                TrackingId = !loginAccess ? TrackingId : null,
                Functionality = functionality,
                ObjectContent = objectContent,
                ObjectTypeName = objectTypeName
            });

            // An empty or literal "null" response leaves TrackingId unchanged.
            if (!string.IsNullOrEmpty(response) && response != "null")
            {
                if (loginAccess)
                {
                    // The body is read as a JSON string and then parsed, so a non-numeric value
                    // makes int.Parse throw.
                    TrackingId = int.Parse(JSONSerializer<string>.DeSerialize(response));
                }
            }
        }
    }
}
