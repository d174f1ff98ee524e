/*
 * Signs the user out of push notifications and the server session and clears local settings. A
 * subclass can replace this behaviour: GetInstance builds the single subclass found through
 * InstancesController when one exists, and this base class otherwise.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace NorroTec.Core.Base
{
    public class UnregistrationUser
    {
        /// <summary>
        /// Built once, when the type is first used, and it scans for subclasses at that moment.
        /// </summary>
        protected static InstancesController<UnregistrationUser> ictrl = new InstancesController<UnregistrationUser>();

        public static UnregistrationUser GetInstance()
        {
            if (!ictrl.HasCustom()) return new UnregistrationUser();
            // Index 0 maps to the subclass's public parameterless constructor, matching the marked
            // constructor below.
            return ictrl.GetInstance(0);
        }


        [IoCConstructor(0)]
        protected UnregistrationUser()
        {
           
        }


        public virtual async Task TaskUnregistration(NorroTec.Core.Model.Server server)
        {
            try
            {
                // Order of steps: the push token is unregistered with the current ticket, the
                // OneSignal external id is removed if push was set up, then the connection is
                // closed and settings are cleared. Any exception stops the remaining steps and
                // reaches the caller.
                await TaskUnregisterPushNotification();
                if (DataPushNotification.HasBeenInitialized)
                {
                  await OneSignalSDK.Xamarin.OneSignal.Default.RemoveExternalUserId();                  
                }
                CallServer.CloseConnection();
                NorroTec.Core.Helpers.Settings.Clear();
            }
            catch (ExceptionBase e)
            {
                throw e;
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

        }



        protected async Task TaskUnregisterPushNotification()
        {
            // Awaiting StartNew waits only for the lambda to run and return on a pool thread; the
            // result of UnregisterPushNotificationToken is not awaited.
            await Task.Factory.StartNew(async () =>
            {
                ApiPushNotification clientNotification = new ApiPushNotification(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                clientNotification.UnregisterPushNotificationToken(ticket);
            });
        }
    }
}
