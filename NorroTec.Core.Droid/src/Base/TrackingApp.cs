/*
 * Sends a usage-tracking record to the server in the background, only when the TrackingUserApp
 * functionality validates. The method is async void, so callers cannot await it. Every exception,
 * including network failures, is caught and discarded.
 */
using System;
using NorroTec.Core.Api;
using NorroTec.Core.Data;

namespace NorroTec.Core.Base
{
    public class TrackingApp
    {
        //FireAndForget
        public async static void SendTracking(string functionality, object objectId = null, string objectTypeName = null, bool loginAccess = false,
            bool searchCurrentLocation = false)
        {
            if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.TrackingUserApp))
            {
                try
                {
                    if (!loginAccess)
                    {
                        // For non-login calls it polls up to 20 times, 1 second apart (about 20
                        // s), for ApiMobile.TrackingId. It sends whether or not the value
                        // appeared.
                        for (int i = 0; i < 20; i++)
                        {
                            if (ApiMobile.TrackingId.HasValue)
                                break;
                            else
                                await System.Threading.Tasks.Task.Delay(1000);
                        }
                    }
                    // Server and authentication ticket are read from local data at send time,
                    // after the wait.
                    var api = new ApiMobile(new DataServer().GetServer());
                    await api.SaveMobileUserAccess(new DataAuthentication().GetAuthentication().Ticket, functionality, objectId, objectTypeName, loginAccess, searchCurrentLocation);
                }
                catch (ExceptionBase ex)
                {
                }
                catch (System.Net.WebException ex1)
                {
                }
                catch (Exception ex2)
                {
                }
            }
        }
    }
}
