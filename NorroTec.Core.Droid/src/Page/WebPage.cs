/*
 * Hosts a WebViewCustom in a page and points it either at an external URL or at the server's
 * LoginMobile.aspx, with the target page URL-encoded in u and extra parameters in p. GetInstance
 * uses the InstancesController when a custom instance is registered; otherwise it calls the
 * protected constructors, which run PreInit and then Initialize. The page registers itself as the
 * web view's delegate, so the web view can reach OnFinishWebPage and OnClosePage. IsLoading is set
 * when the page is built and when it exits, and it is cleared by the Navigated handler or by
 * OnFinishWebPage. Modal pages get a custom title bar whose back arrow, like the hardware back
 * button, goes through Exit. Exit reloads the view and sets isExiting, and the next
 * OnFinishWebPage call pops the page.
 */
using System;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using NorroTec.Core.Data;
using NorroTec.Core.Custom;
using System.Web;
using NorroTec.Core.Font;

namespace NorroTec.Core.Page
{
    public class WebPage : ContentPageBase, Custom.WebViewCustom.IWebViewCustom
    {
        /// <summary>
        /// Shared by every WebPage; HasCustom decides whether GetInstance builds the page through
        /// it or with new.
        /// </summary>
        private static InstancesController<WebPage> ictrl = new InstancesController<WebPage>();
        public WebViewCustom webView;
        public View viewLoading;
        private String urlPage;
        private String urlParams;
        private bool fitPage;
        private bool modal; 
        /// <summary>
        /// Set by Exit and cleared by OnFinishWebPage; while it is true, the next finish callback
        /// closes the page instead of only ending the loading state.
        /// </summary>
        private bool isExiting;
        /// <summary>
        /// Raised at the start of every OnFinishWebPage call, before the loading and exit handling.
        /// </summary>
        public EventHandler OnFinish;

        public static WebPage GetInstance() { return ictrl.HasCustom() ? ictrl.GetInstance(0) : new WebPage(); }

        [IoCConstructor(0)]
        protected WebPage()
        {
        }

        /// <summary>
        /// The custom path passes the arguments in the same order as the constructor's parameter
        /// list.
        /// </summary>
        public static WebPage GetInstance( 
            String urlPage, String urlParams, string title, bool fitPage, 
            bool urlExtern = false, int? textZoomAndroid = null, bool modal = false, bool openBrowserWithDifferentDomainLink = true) 
        {
            // Index 1 pairs with the constructor marked IoCConstructor(1); the array carries every
            // argument, defaults included.
            return ictrl.HasCustom() ?
                ictrl.GetInstance(
                    1,
                    new object[] { urlPage, urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink }
                ) : new WebPage(urlPage,urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink);
        }

        [IoCConstructor(1)]
        protected WebPage( 
            String urlPage, String urlParams, string title, bool fitPage, 
            bool urlExtern, int? textZoomAndroid, bool modal = false, bool openBrowserWithDifferentDomainLink = true)
        {
            // PreInit runs first so Title is already set when Initialize builds the modal title
            // bar, whose label reads Title.
            this.PreInit(title);
            this.Initialize(urlPage, urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink);
        }

        public virtual void PreInit(string title)
        {            
            Icon = null; 
            Title = title;
        }

        public virtual void Initialize(
            String urlPage, String urlParams, string title, bool fitPage, 
            bool urlExtern, int? textZoomAndroid, bool modal = false, bool openBrowserWithDifferentDomainLink = true) 
        {
            this.urlPage = urlPage;
            this.urlParams = urlParams;
            // Refreshes the base server field, which GetServerInstance turns into the URL prefix
            // used below.
            this.server = this.getServer();
            this.fitPage = fitPage;
            this.modal = modal;

            // Only modal pages replace the navigation title with GeTitlePage's back arrow and
            // label; non-modal pages keep the standard bar.
            if(this.modal)
            {
                NavigationPage.SetTitleView(this, this.GeTitlePage());
            }
                        
            String server = Utility.GetServerInstance(base.server, false,true);
                                  
            DataAuthentication auth = new DataAuthentication();
            auth.GetAuthentication();

            // Url is chosen in order: an external urlPage is used as given; a null urlPage loads
            // LoginMobile.aspx with an empty u; otherwise u carries the URL-encoded full target,
            // and when urlParams is non-empty, &p= is appended with urlParams unencoded. Example:
            // server S, urlPage a/b.aspx and urlParams x=1 give
            // S/Web/Portal/Main/LoginMobile.aspx?u=S%2fa%2fb.aspx&p=x=1. External URLs get no
            // Ticket.
            this.webView = new WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                TextZoomAndroid = textZoomAndroid,
                Ticket = urlExtern ? null : new DataAuthentication().GetAuthentication().Ticket,
                BackgroundColor = Color.Black,
                FitPage = fitPage,
                Server = server,
                OpenBrowserWithDifferentDomainLink = openBrowserWithDifferentDomainLink,
                Url =
                    urlExtern ? urlPage :
                    urlPage == null ? String.Format("{0}/Web/Portal/Main/LoginMobile.aspx?u=", server) :
                    String.Format("{0}/Web/Portal/Main/LoginMobile.aspx?u={1}{2}", server, HttpUtility.UrlEncode(String.Format("{0}/{1}", server, this.urlPage)), string.IsNullOrEmpty(urlParams) ? "" : "&p=" + urlParams)
            };

            // The Navigating handler is empty; the Navigated handler clears IsLoading after each
            // navigation.
            this.webView.Navigating += this.webView_Navigating;
            this.webView.Navigated += this.webView_Navigated;
            // Registering the page as delegate is what lets the web view call OnFinishWebPage and
            // OnClosePage.
            this.webView.delegateWebViewCustom = this;

            // The loading view starts hidden and sits above the web view in the stack;
            // SetLoadingOn and SetLoadingOff switch which of the two is visible.
            this.viewLoading = this.GetLoading();
            this.viewLoading.IsVisible = false;

            StackLayout layWeb = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    this.viewLoading,
                    this.webView
                }
            };

            this.createLayout(layWeb);

            // IsLoading starts true here, and Exit refuses to run until webView_Navigated or
            // OnFinishWebPage clears it.
            this.IsLoading = true;                        
        }

        private View GetLoading()
        {
            var laySpinner = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new ActivityIndicator
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.Black,
                        IsEnabled = true,
                        IsRunning = true,
                        IsVisible = true,
                    },
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = AppResource.Loading,
                    }
                }
            };
            return laySpinner;
        }

        /// <summary>
        /// Both views are null-checked because OnDisappearing can drop webView, and neither view
        /// exists when the parameterless constructor skipped Initialize.
        /// </summary>
        public void SetLoadingOn()
        {
            if (this.viewLoading != null) { this.viewLoading.IsVisible = true; }
            if (this.webView != null) { this.webView.IsVisible = false; }
        }

        public void SetLoadingOff()
        {
            if (this.viewLoading != null) { this.viewLoading.IsVisible = false; }
            if (this.webView != null) { this.webView.IsVisible = true; }
        }
                
        private View GeTitlePage()
        {
            // Three columns: 38 units for the back arrow, the rest for the title, and an empty
            // 38-unit column on the right so the title is flanked by equal widths.
            Grid gridNavigator = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(38, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(38, GridUnitType.Absolute) }
                }
            };

            // On iOS the title is centered at the Default size; elsewhere it is start-aligned at
            // the Large size. MaxLines 1 keeps it on a single line.
            LabelCustom lbTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = Device.RuntimePlatform == Device.iOS ? TextAlignment.Center : TextAlignment.Start,
                TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor,
                FontSize = Device.GetNamedSize(Device.RuntimePlatform == Device.iOS ? NamedSize.Default : NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Title,
                MaxLines = 1
            };            

            StackLayout layBack = new StackLayout
            {
                WidthRequest = 38,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                        TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor,
                        Text = FontAwesome.FAAngleLeft,
                        FontFamily = FontAwesome.GetAwesomeFont()
                    }
                }
            };

            TapGestureRecognizer tapBack = new TapGestureRecognizer();
            // Dims the arrow to half opacity for 50 ms as touch feedback, then runs Exit.
            tapBack.Tapped += async (object sender, EventArgs e) => 
            {
                layBack.Opacity = 0.5;
                await Task.Delay(50);
                layBack.Opacity = 1;

                this.Exit();                
            };
            layBack.GestureRecognizers.Add(tapBack);

            // Both children go in row 0, in columns 0 and 1; column 2 has no child.
            gridNavigator.Children.Add(layBack, 0, 0);
            gridNavigator.Children.Add(lbTitle, 1, 0);

            return gridNavigator;
        }

        /// <summary>
        /// Does nothing while IsLoading is true, so repeated taps or back presses during a load are
        /// ignored. Otherwise it marks the page as exiting and reloads the web view. The page
        /// closes later, when OnFinishWebPage sees isExiting and calls OnClosePage.
        /// </summary>
        private void Exit()
        {
            if(!this.IsLoading)
            {            
                this.IsLoading = true;
                this.isExiting = true;
                this.webView.Reload();
            }
        }

        /// <summary>
        /// Acts only while webView still exists, and refreshes the server first. A null url gives
        /// about:blank. redirectLoginMobile builds the same LoginMobile.aspx form as Initialize.
        /// Otherwise the server, a slash, url and urlParams are joined directly, so urlParams must
        /// carry its own separator: S, a.aspx and ?x=1 give S/a.aspx?x=1. urlParams is not stored
        /// in the field here.
        /// </summary>
        public void SetUrl(String url, String urlParams, bool redirectLoginMobile)
        {
            if(this.webView != null)
            {
                base.server = this.getServer();
                this.urlPage = url;

                String server = Utility.GetServerInstance(base.server, false,true);

                this.webView.Source = new UrlWebViewSource
                {
                    Url =
                        this.urlPage == null ? "about:blank" :
                        redirectLoginMobile ? String.Format("{0}/Web/Portal/Main/LoginMobile.aspx?u={1}{2}", server, HttpUtility.UrlEncode(String.Format("{0}/{1}", server, this.urlPage)), string.IsNullOrEmpty(urlParams) ? "" : "&p=" + urlParams) :
                        String.Format("{0}/{1}", server, this.urlPage + (string.IsNullOrEmpty(urlParams) ? "" : urlParams))
                };
            }
        }

        protected override bool OnBackButtonPressed()
        {            
            // Modal pages consume the back press and route it through Exit; other pages use the
            // default behaviour.
            if(this.modal)
            {
                this.Exit();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {            
        }

        private void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            this.IsLoading = false;
        }

        protected override void OnDisappearing()
        {
            // Modal pages keep their web view. For other pages on Android with no UrlLogoff, the
            // reference is dropped; otherwise the view navigates to UrlLogoff, or to about:blank
            // when UrlLogoff is empty.
            if(!this.modal)
            {
                if (string.IsNullOrEmpty(this.UrlLogoff) && Device.RuntimePlatform == Device.Android)
                {
                    this.webView = null;
                }
                else
                {
                    this.webView.Source = new UrlWebViewSource { Url = string.IsNullOrEmpty(this.UrlLogoff) ? "about:blank" : this.UrlLogoff };
                }
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Pops with the call that matches how the page was shown: PopAsync for normal pages,
        /// PopModalAsync for modal ones. Any exception from the pop is written to the console, and
        /// the finally block resets IsLoading either way.
        /// </summary>
        public async void OnClosePage()
        {
            this.IsLoading = true;
            try
            {
                if(!this.modal)
                {
                    await Navigation.PopAsync(true);                    
                }
                else
                {
                    await Navigation.PopModalAsync(true);
                }

            }
            catch(System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Callback reached through delegateWebViewCustom. OnFinish fires first, and IsLoading is
        /// cleared only when urlPage is set. If Exit started this load, the flag is reset before
        /// OnClosePage so that a later callback does not close the page a second time.
        /// </summary>
        public void OnFinishWebPage()
        {
            this.OnFinish?.Invoke(this, EventArgs.Empty);

            if (urlPage != null) { this.IsLoading = false; }            

            if(this.isExiting)
            {
                this.isExiting = false;
                this.OnClosePage();
            }
        }

        /// <summary>
        /// Read by OnDisappearing to choose the address a non-modal page loads when it leaves the
        /// screen.
        /// </summary>
        public String UrlLogoff { get; set; }                
    }    
}
