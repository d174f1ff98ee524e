/*
 * Shows a block of HTML in a web view after first loading the mobile login page with the stored
 * ticket. The constructor runs PreInit, Initialize and page tracking. The first OnFinishWebPage
 * call swaps in the HTML and ends loading, and finishLoad keeps later calls from repeating that.
 * Disappearing blanks the view, and appearing again after that first load restores the HTML.
 */
using Xamarin.Forms;

using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Custom;
using NorroTec.Core.Resource;
using NorroTec.Core.Font;
using NorroTec.Core.Enum;

namespace NorroTec.Core.Page
{
    public class WebViewPage : ContentPageBase, WebViewCustom.IWebViewCustom
    { 
        private static InstancesController<WebViewPage> ictrl = new InstancesController<WebViewPage>();

        private WebViewCustom webView;
        private bool finishLoad;
        private string content;

        public static WebViewPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new WebViewPage();
            else
                return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected WebViewPage()
        {
        }

        /// <summary>
        /// The viewport tag is prepended before either construction path, so a registered custom
        /// subclass also receives the prefixed content.
        /// </summary>
        public static WebViewPage GetInstance(string title, string content, bool defineViewport = true)
        {
            if(defineViewport)
                content = "<meta name=\"viewport\" content=\"width=device-width,initial-scale = 1\">" + content;

            if (!ictrl.HasCustom())
                return new WebViewPage(title, content);
            else
                return ictrl.GetInstance(1, new object[] { title, content });
        }

        [IoCConstructor(1)]
        protected WebViewPage(string title, string content)
		{
            PreInit(title);
            Initialize(content);

            TrackAppPage("WebViewPage");
        }

        protected virtual void PreInit(string title)
        {
            Title = title;
            Icon = null;
        }

        protected virtual void Initialize(string content)
        {
            this.content = content;
            this.finishLoad = false;

            // The login page is loaded first so that the session is established with the ticket
            // before the HTML replaces it.
            this.server = getServer();

            string mainServerUrl = Utility.GetServerInstance(this.server);

            // Inicializa a webview
            webView = new WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Ticket = new DataAuthentication().GetAuthentication().Ticket,
                Url = $"{mainServerUrl}/Web/Portal/Main/LoginMobile.aspx"
            };

            webView.delegateWebViewCustom = this;

            var layMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    webView
                }
            };

            createLayout(layMain);
            IsLoading = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Until the first load finishes, the login page is still running, so the HTML is
            // restored only on later appearances, after OnDisappearing blanked the view.
            if (finishLoad)
            {
                webView.Source = new HtmlWebViewSource
                {
                    Html = this.content
                };
            }
        }

        protected override void OnDisappearing()
        {
            // Always blanks on leaving, which is why OnAppearing must reload the HTML.
            webView.Source = new UrlWebViewSource
            {
                Url = "about:blank"
            };
            base.OnDisappearing();
        }

        public virtual void OnClosePage()
        {
            try
            {
                this.Navigation.PopAsync(true);
            }
            catch
            {
            }
        }

        public virtual void OnFinishWebPage()
        {
            // Runs once. Any later finish, including one for the HTML itself, finds finishLoad set
            // and changes nothing.
            if(!finishLoad)
            {
                finishLoad = true;
                webView.Source = new HtmlWebViewSource
                {
                    Html = this.content
                };
                IsLoading = false;
            }
        }

		/// <summary>
		/// Opening objects from this content does nothing on this page.
		/// </summary>
		public void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query) { }
    }
}
