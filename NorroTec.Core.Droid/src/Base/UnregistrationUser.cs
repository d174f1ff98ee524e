using System;
using NorroTec.Core.Data;
using System.Threading.Tasks;
using NorroTec.Core.Model;
using NorroTec.Core.Api;
using NorroTec.Core.PushNotificationApp;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Cancelamento do registro do usuário no aplicativo
    /// </summary>
    public class UnregistrationUser
    {
        /// <summary>
        /// Controle de instancia para recriar a classe com implementação especifica da plataforma herdada ao classe
        /// </summary>
        protected static InstancesController<UnregistrationUser> ictrl = new InstancesController<UnregistrationUser>();

        /// <summary>
        /// Retornar instancia da classe
        /// </summary>
        /// <returns>Retorna uma reinstanciação da classe</returns>
        public static UnregistrationUser GetInstance()
        {
            return ictrl.HasCustom() ? ictrl.GetInstance(0) : new UnregistrationUser();
        }

        /// <summary>
        /// Contrutor da classe
        /// </summary>
        [IoCConstructor(0)]
        protected UnregistrationUser() { }

        /// <summary>
        /// Task Faça o cancelamento do registro do usuário/dispositivo no aplicativo e administrador
        /// </summary>
        /// <param name="server">server</param>
        /// <returns></returns>
        public virtual async Task TaskUnregistration(Server server)
        {
            // StartNew with an async lambda returns Task<Task>; Unwrap waits for the whole
            // unregistration.
            await System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                try
                {
                    try
                    {
                        // The inner try makes remote and push unregistration best-effort, so the
                        // local data below is deleted even when they fail.
                        DependencyService.Get<IPushNotificationRegister>().Unregister();

                        var pushNotification = new DataPushNotification().GetPushNotification();

                        if (pushNotification != null)
                        {
                            await Task.Factory.StartNew(() =>
                            {
                                // This call runs on another task; the auth ticket must be read
                                // before DataAuthentication is deleted below.
                                new ApiPushNotification(server).UnregisterPushNotificationToken(new DataAuthentication().GetAuthentication().Ticket, pushNotification.Token,
                                    pushNotification.Platform);
                            });
                            await new ApiNotificationCloudMessaging().Unregister(pushNotification.Token);
                        }
                    }
                    catch
                    {
                    }

                    // Local records are deleted after the server calls because those calls need
                    // the stored token and ticket.
                    new DataPushNotification().Delete();
                    new DataAuthentication().Delete();
                    new DataSysInfo().Delete();
                    new DataServer().Delete();

                    CustomizationApp.Delete();

                    // The connection is closed last so nothing above loses its server access
                    // partway through.
                    CallServer.CloseConnection();
                }
                catch (ExceptionBase ex)
                {
                    throw (ex);
                }
                catch (System.Net.WebException ex1)
                {
                    throw (ex1);
                }
                catch (Exception ex2)
                {
                    throw (ex2);
                }
            }).Unwrap();
        }
    }
}
