/*
 * Handles push-token registration and notification tags. Registration asks the platform's
 * IPushNotificationRegister to register. RegistrationPushToken takes a token and platform and
 * works on a background task. It saves the token locally, then sends it to the server API with the
 * login ticket and the stored active flag. GetNotificationType maps the letter before a tag's
 * first colon to a TypeNotification value.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.PushNotificationApp
{
    public class PushNotificationService
    {
        public void Registration()
        {
            DependencyService.Get<IPushNotificationRegister>().Register();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and the saving and upload finish
        /// after it returns.
        /// </summary>
        public async void RegistrationPushToken(string token, TypePlatform platform)
        {
            await Task.Run(() =>
            {

                #region Register OnLine

                // A null or empty token does nothing at all.
                if (token != null && !string.IsNullOrEmpty(token))
                {
                    DataPushNotification dataPushNotification = new DataPushNotification();

                    PushNotification pushConfig = dataPushNotification.GetPushNotification();

                    // A saved config that already has a token keeps its IsActive value. Otherwise
                    // a new config starts active.
                    if (pushConfig == null || string.IsNullOrEmpty(pushConfig.Token))
                    {
                        pushConfig = new PushNotification()
                        {
                            IsActive = true
                        };
                    }
                    
                    pushConfig.Token = token;
                    pushConfig.Platform = platform;

                    // The token is saved before the network call, so it stays stored locally even
                    // if the upload below fails.
                    dataPushNotification.Save(pushConfig);

                    DataAuthentication dataAuthentication = new DataAuthentication();

                    Authentication authentication = dataAuthentication.GetAuthentication();

                    DataServer dataServer = new DataServer();

                    Server server = dataServer.GetServer();

                    // Any exception in the upload is discarded, including one from a null
                    // authentication record.
                    try
                    {
                        ApiPushNotification push = new ApiPushNotification(server);

                        // The stored IsActive flag is sent, not a fixed true.
                        push.RegisterPushNotificationToken(authentication.Ticket, token, pushConfig.IsActive, platform);
                    }
                    catch (Exception) { }

                }

                #endregion
            });
        }

        /// <summary>
        /// Receive message of notification
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="tag"></param>
        public void ReceivePush(string title, string message, string tag)
        {
        }

        /// <summary>
        /// These are the tag prefixes GetNotificationType recognises.
        /// </summary>
        public const string PUSH_TYPE_NEWS_UPDATE = "N";
        public const string PUSH_TYPE_DOCUMENT = "D";
        public const string PUSH_TYPE_TRAINING = "T";
        public const string PUSH_TYPE_ADVERTISING = "A";
        public const string PUSH_TYPE_SOLBEMEX = "Z";


        /// <summary>
        /// Returns 0 for a null or empty tag, a tag without ':', an unknown prefix, or any
        /// exception. Example: "D:15;x" is split on ';' to "D:15", then on ':' to "D", giving
        /// corporative_discussions; "T:3" gives training.
        /// </summary>
        public static int GetNotificationType(string tag)
        {
            int result = 0;

            try
            {
                if (!String.IsNullOrEmpty(tag) && tag.Contains(":"))
                {
                    string type;

                    if (tag.Contains(";"))
                    {
                        type = tag.Split(';')[0].Split(':')[0];
                    }
                    else
                    {
                        type = tag.Split(':')[0];
                    }

                    switch (type)
                    {
                        case PUSH_TYPE_NEWS_UPDATE: result = (int)TypeNotification.new_content; break;
                        case PUSH_TYPE_DOCUMENT: result = (int)TypeNotification.corporative_discussions; break;
                        case PUSH_TYPE_TRAINING: result = (int)TypeNotification.training; break;
                        case PUSH_TYPE_ADVERTISING: result = (int)TypeNotification.evaluate_me; break;
                        case PUSH_TYPE_SOLBEMEX: result = (int)TypeNotification.questionnaire; break;

                        default: break;
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
