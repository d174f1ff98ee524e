/*
 * Two pages show server-supplied HTML in a WebViewCustom, after first loading the server's
 * LoginMobile.aspx with the stored authentication ticket. Each registers itself as the web view's
 * delegate. The first OnFinishWebPage call swaps the source to an HtmlWebViewSource, sets
 * finishLoad so later calls do nothing, and clears IsLoading. WebViewPage blanks its view when it
 * disappears and reloads its HTML on the next appearance once loading has finished.
 * AccessRestrictionPeriodPage shows the access period's content the same way, or a fixed message
 * when there is none, and wraps either in a pull-to-refresh that returns to the main page once the
 * period is valid. It also offers an exit toolbar item that unregisters and logs out.
 */
using System;
using System.Windows.Input;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class WebViewPage : ContentPageBase, Custom.WebViewCustom.IWebViewCustom
    {
        private static InstancesController<WebViewPage> ictrl = new InstancesController<WebViewPage>();
        private Custom.WebViewCustom webView;
        /// <summary>
        /// False until the first OnFinishWebPage call; it gates both the one-time HTML swap and the
        /// reload in OnAppearing.
        /// </summary>
        private bool finishLoad;
        /// <summary>
        /// The HTML to show, already prefixed with the viewport tag when GetInstance was asked to
        /// add it.
        /// </summary>
        private string content;

        public static WebViewPage GetInstance() { return ictrl.HasCustom() ? ictrl.GetInstance(0) : new WebViewPage(); }

        [IoCConstructor(0)]
        protected WebViewPage() { }

        public static WebViewPage GetInstance(string title, string content, bool defineViewport = true)
        {
            if (defineViewport)
            {
                // The viewport tag is prepended as plain text, so it lands ahead of any markup in
                // content, including an html element. The custom path receives this prefixed
                // string as well.
                content = "<meta name=\"viewport\" content=\"width=device-width,initial-scale = 1\">" + content;
            }

            return ictrl.HasCustom() ?
                ictrl.GetInstance(
                    1,
                    new object[] { title, content }
                ) : new WebViewPage(title, content);
        }

        [IoCConstructor(1)]
        protected WebViewPage(string title, string content)
        {
            this.PreInit(title);
            this.Initialize(content);
            this.TrackAppPage(nameof(WebViewPage));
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
            this.server = this.getServer();
            string server = Utility.GetServerInstance(base.server, false, true);

            this.webView = new Custom.WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Ticket = new DataAuthentication().GetAuthentication().Ticket,
                Url = string.Format("{0}/Web/Portal/Main/LoginMobile.aspx", server)
            };
            this.webView.delegateWebViewCustom = this;

            StackLayout layWeb = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    this.webView
                }
            };

            this.createLayout(layWeb);

            this.IsLoading = true;            
        }        

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Before the first finish callback, the login page is still loading and
            // OnFinishWebPage will load the HTML. After it, this restores the HTML that
            // OnDisappearing replaced with about:blank.
            if (this.finishLoad)
            {
                this.webView.Source = new HtmlWebViewSource
                {
                    Html = this.content
                };
            }
        }

        protected override void OnDisappearing()
        {
            // Blanking the view here is why OnAppearing must set the HTML again.
            this.webView.Source = new UrlWebViewSource { Url = "about:blank" };
			base.OnDisappearing();
        }

        public virtual void OnClosePage()
        {
            try { Navigation.PopAsync(true); }
            catch { }
        }

        public virtual void OnFinishWebPage()
        {
            // Only the first call acts; later calls leave the source and IsLoading unchanged.
            if (!this.finishLoad)
            {
                this.finishLoad = true;
                this.webView.Source = new HtmlWebViewSource
                {
                    Html = this.content
                };

                this.IsLoading = false;
            }
        }
    }

    public class AccessRestrictionPeriodPage : ContentPageBase, Custom.WebViewCustom.IWebViewCustom
    {
        private static InstancesController<AccessRestrictionPeriodPage> ictrl = new InstancesController<AccessRestrictionPeriodPage>();
        private Custom.WebViewCustom webView;
        private AccessPeriod accessPeriod;
        private bool finishLoad;

        public static AccessRestrictionPeriodPage GetInstance(
            AccessPeriod accessPeriod) 
        {
            return ictrl.HasCustom() ?
                    ictrl.GetInstance(
                        1,
                        new object[] { accessPeriod }
                    ) : new AccessRestrictionPeriodPage(accessPeriod);
        }

        [IoCConstructor(0)]
        protected AccessRestrictionPeriodPage(
            AccessPeriod accessPeriod)
        {
            this.accessPeriod = accessPeriod;

            this.PreInit();
            this.Initialize();

            this.TrackAppPage(nameof(AccessRestrictionPeriodPage));
        }

        public virtual void PreInit()
        {
            Title = AppResource.AccessRestrictionPeriod;
            BackHome = false;            
        }

        public virtual void Initialize()
        {
            // The exit item goes through Exit's confirmation. On Android it gets an icon that
            // matches the light or dark navigation bar; on iOS it gets text instead.
            var exitItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    this.Exit();
                })
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                exitItem.IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_exit_light.png" : "ic_exit_dark.png";
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                exitItem.Text = AppResource.Exit;
            }
            ToolbarItems.Add(exitItem);

            // With no access period, or with empty content, the page shows the helper label
            // instead of a web view, and webView stays null.
            if (accessPeriod != null && !string.IsNullOrEmpty(accessPeriod.Content))
            {
                this.finishLoad = false;

                String server = Utility.GetServerInstance(this.getServer(), true, true);

                this.webView = new Custom.WebViewCustom
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Ticket = new DataAuthentication().GetAuthentication().Ticket,
                    Url = server + "/Web/Portal/Main/LoginMobile.aspx"
                };
                this.webView.delegateWebViewCustom = this;

                // AddRefresh wraps the web view in a ScrollView inside a RefreshView, so
                // pull-to-refresh works on both branches.
                this.createLayout(this.AddRefresh(this.webView));

                this.IsLoading = true;
            }
            else
            {
                Label lbTxt = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = AppResource.AccessRestrictionPeriodHelper
                };
                this.createLayout(AddRefresh(lbTxt));
            }            
        }

        protected virtual View AddRefresh(View view)
        {            
            ScrollView scroll = new ScrollView();
            scroll.Content = view;

            var refreshView = new RefreshView();
            // On pull, asks whether the access period is now valid and, if so, shows the main
            // page. The finally block stops the refresh indicator even when the check throws.
            ICommand refreshCommand = new Command(async () =>
            {
                try
                {
                    if (await UserBase.GetInstance().IsAccessPeriodValid())
                    {                        
                        App.Instance.ShowMainPage();
                    }
                }
                finally
                {
                    refreshView.IsRefreshing = false;
                }
            });
            refreshView.Command = refreshCommand;
            refreshView.Content = scroll;

            return refreshView;
        }

        /// <summary>
        /// After a Yes answer, clears the tracking id, unregisters against the current server and
        /// logs out. The catches are checked in order: ExceptionBase is shown with its own message,
        /// WebException as a connection error, and any other exception as a generic error. The
        /// finally block resets IsLoading whatever the answer was.
        /// </summary>
        protected virtual async void Exit()
        {
            try
            {
                if (await DisplayAlert(
                    AppResource.Exit,
                    AppResource.ExitConfirmation,
                    AppResource.Yes,
                    AppResource.No))
                {
                    this.IsLoading = true;
                    ApiMobile.TrackingId = null;

                    // info do servidor
                    await UnregistrationUser.GetInstance().TaskUnregistration(this.getServer());

                    App.Instance.Logout();
                }
            }
            catch (ExceptionBase e)
            {
                await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public void OnClosePage()
        {
            try { Navigation.PopAsync(true); }
            catch { }
        }

        public void OnFinishWebPage()
        {
            // Only the first call acts. It wraps the content in an html document with a viewport
            // tag in its head and replaces the login page with it.
            if (!this.finishLoad)
            {
                this.finishLoad = true;
                this.webView.Source = new HtmlWebViewSource
                {
                    Html = "<html><head><meta name=\"viewport\" content=\"width=device-width,initial-scale = 1\"></head><body>" + this.accessPeriod.Content + "</body></html>"
                };

                this.IsLoading = false;
            }
        }
    }
}
