/*
 * Reports a user action to the server's mobile-access endpoint when TrackingUserApp is enabled,
 * that is, server version 4.0.4 or later or added as custom. SendTracking is async void, so
 * callers cannot await it and every exception is swallowed.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System;
using System.Net;
using System.Threading.Tasks;

namespace NorroTec.Core.Base
{
    public class TrackingApp
    {
        public static async void SendTracking(string functionality, object objectId = null, string objectTypeName = null, bool loginAccess = false, bool searchCurrentLocation = false)
        {
            if (Functionality.ValidateFunctionality((TypeFunctionality.TrackingUserApp)))
            {
                try
                {
                    if (!loginAccess)
                    {
                        // Outside login, this waits up to 20 one-second delays for
                        // ApiMobile.TrackingId to be set, then sends whether or not it appeared.
                        for (int index = 0; index < 20; index++)
                        {
                            if (ApiMobile.TrackingId.HasValue) break;
                            await Task.Delay(1000);
                        }
                    }

                    ApiMobile client = new ApiMobile(new DataServer().GetServer());
                    string ticket = new DataAuthentication().GetAuthentication().Ticket;
                    await client.SaveMobileUserAccess(ticket, functionality, objectId, objectTypeName, loginAccess, searchCurrentLocation);
                }
                catch(ExceptionBase e)
                {

                }
                catch (WebException e) 
                {

                }
                catch (Exception e) 
                {

                }
            }
        }
    }
}
