/*
 * Application root that keeps one static reference to itself and swaps MainPage between the login,
 * main and access-restriction screens. Both constructors store the notification content, and
 * optionally launch parameters, and then call Initialize, which shows the login page and passes
 * this app to it as its ILogin. ShowMainPageWithNotificationContent stores new content before
 * showing the main page, so later ShowMainPage calls reuse it. Logout clears the parameters and
 * returns to login, and IsAuthenticated checks the stored ticket.
 */
using NorroTec.Core.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorroTec.Core.Page;
using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using NorroTec.Core.Data;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NorroTec.Core
{
    public partial class App : Xamarin.Forms.Application, ILogin
    {
        #region Properties
        /// <summary>
        /// Stays null when the single-argument constructor is used, and Logout sets it back to
        /// null.
        /// </summary>
        public List<KeyValuePair<string, string>> Parameters { get; protected set; }

        /// <summary>
        /// Set by every constructor, so it refers to the most recently created App.
        /// </summary>
        public static App Instance;

        private string notificationContent;
        #endregion

        #region Init
        /// <summary>
        /// Initialize is virtual and runs from here, so a derived override runs before the derived
        /// constructor body.
        /// </summary>
        public App(string notificationContent)
        {
            App.Instance = this;
            
            this.notificationContent = notificationContent;

            this.Initialize();
        }

        public App(string notificationContent, List<KeyValuePair<string, string>> parameters)
        {
            App.Instance = this;
            this.Parameters = parameters;
            this.notificationContent = notificationContent;

            this.Initialize();
        }

        /// <summary>
        /// Inicialização da interface.
        /// </summary>
        public virtual void Initialize()
        {
            // The login page gets this App as its ILogin.
            MainPage = new NavigationPageCustom(LoginPage.GetInstance(this));
        }
        #endregion

        public void ShowMainPageWithNotificationContent(string notificationContent)
        {
            this.notificationContent = notificationContent;
            MainPage = Page.MainPage.GetInstance(notificationContent);
        }

        /// <summary>
        /// Verifica se existe um Ticket
        /// </summary>
        /// <returns></returns>
        public bool IsAuthenticated()
        {
            DataAuthentication dataAuthentication = new DataAuthentication();
            Authentication authentication = dataAuthentication.GetAuthentication();
            // True only when stored authentication exists and its Ticket is non-empty.
            return (authentication != null && !string.IsNullOrEmpty(authentication.Ticket));
        }

        public virtual void ShowAccessRestrictionPeriodPage(AccessPeriod accessPeriod)
        {
            // Navigation bar colors come from the current customization, so this page matches the
            // app's branding.
            this.MainPage = new NavigationPageCustom(AccessRestrictionPeriodPage.GetInstance(accessPeriod))
            {
                BarBackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                BarTextColor = CustomizationApp.GetCustomization().NavigationBarTextColor
            };
        }

        public string URLTicket { get; set; }

        public virtual void ShowMainPage()
        {
            // Uses the content from the constructor or the latest
            // ShowMainPageWithNotificationContent call.
            MainPage = Page.MainPage.GetInstance(notificationContent);
        }

        public virtual void Logout()
        {
            Parameters = null;
            MainPage = new NavigationPageCustom(LoginPage.GetInstance(this));
        }
    }
}
