/*
 * Shows one notification's content in a web view. Initialization points the web view at the
 * server's mobile login page with the current authentication ticket, and at the same time reports
 * the notification as clicked when that functionality is enabled. When the web view reports its
 * first finished load, the page swaps in the notification's own HTML and clears the loading
 * indicator. A flag limits that swap to one time. Leaving the page blanks the web view, and the
 * web view's close callback pops the page.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using System.Net;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using static NorroTec.Core.Custom.WebViewCustom;

namespace NorroTec.Core.Page
{
    /// <seealso cref="NorroTec.Core.Base.ContentPageBase" />
    public class DetailNotificationPage : ContentPageBase, IWebViewCustom
    {
        private WebViewCustom webView;
        private NotificationApp notificationApp;
        /// <summary>
        /// Set once OnFinishWebPage has swapped in the notification HTML; Initialize resets it to
        /// false.
        /// </summary>
        private bool finishLoad;

        private static InstancesController<DetailNotificationPage> ictrl = new InstancesController<DetailNotificationPage>();

        /// <summary>
        /// Uses the controller's registered instance when one exists, with index 0 matching the
        /// IoCConstructor(0) constructor; otherwise it builds the page directly.
        /// </summary>
        public static DetailNotificationPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new DetailNotificationPage();
            }
            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected DetailNotificationPage()
        { }

        public static DetailNotificationPage GetInstance(NotificationApp notificationApp)
        {
            // Same pattern with index 1, forwarding the notification to the IoCConstructor(1)
            // constructor.
            if (!ictrl.HasCustom())
            {
                return new DetailNotificationPage(notificationApp);
            }
            return ictrl.GetInstance(1, notificationApp);
        }

        [IoCConstructor(1)]
        protected DetailNotificationPage(NotificationApp notificationApp)
        {
            // The title comes from the subject before the layout is built, and the page is tracked
            // under the notification ID.
            PreInit(notificationApp.Subject);
            Initialize(notificationApp);
            TrackAppPage("DetailNotificationPage", notificationApp.ID, "NotificationId");
        }

        /// <summary>
        /// Prein the it.
        /// </summary>
        /// <param name="title">The title.</param>
        public virtual void PreInit(string title)
        {
            Title = title;
            Icon = null;
        }

        public virtual void Initialize(NotificationApp notificationApp)
        {
            this.notificationApp = notificationApp;
            finishLoad = false;
            this.server = getServer();

            string serverInstance = Utility.GetServerInstance(this.server);

            webView = new WebViewCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Ticket = new DataAuthentication().GetAuthentication().Ticket,
                Url = $"{serverInstance}/Web/Portal/Main/LoginMobile.aspx"
            };
            webView.delegateWebViewCustom = this;

            StackLayout layWeb = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    webView,
                }
            };

            createLayout(layWeb);
            // LoadData never touches the indicator; only OnFinishWebPage turns it off.
            IsLoading = true;
            LoadData();
        }

        /// <summary>
        /// Runs unawaited alongside the web view load and shows an alert only on failure, handling
        /// ExceptionBase and WebException before the general case.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                if (Functionality.ValidateFunctionality(TypeFunctionality.NotificationAppSetClicked))
                {
                    ApiNotificationApp api = new ApiNotificationApp(this.server);
                    await api.NotificationAppSetClicked(new DataAuthentication().GetAuthentication().Ticket, notificationApp.ID);
                }
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
        }

        protected override void OnDisappearing()
        {
            webView.Source = new UrlWebViewSource { Url = "about:blank" };
            base.OnDisappearing();
        }

        #region IWebViewCustom implements

        public void OnClosePage()
        {
            // PopAsync is not awaited, so this empty catch only sees errors thrown while starting
            // the pop.
            try
            {
                Navigation.PopAsync(true);
            }
            catch
            {
            }
        }

        public void OnFinishWebPage()
        {
            // Only the first finished load, the login page, triggers the swap; any later finish,
            // including one from loading the HTML below, does nothing.
            if (!finishLoad)
            {
                finishLoad = true;
                // Literal backslash-n text becomes line breaks, with runs of three replaced first
                // so that a, three backslash-n, b gives a single break; escaped closing tags are
                // unescaped, entities decoded, and a viewport tag prepended for device width.
                webView.Source = new HtmlWebViewSource { Html = "<meta name=\"viewport\" content=\"width=device-width,initial-scale = 1\">" + HttpUtility.HtmlDecode(notificationApp.Content.Replace("\\n\\n\\n", "<br />").Replace("\\n", "<br />").Replace(@"<\/", @"</")) };
                IsLoading = false;
            }
        }

        public void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query)
        { }

        #endregion IWebViewCustom implements
    }
}
