/*
 * Hosts a server portal page inside a custom web view, either as a pushed page or as a modal with
 * its own back-arrow title bar. GetInstance builds the page directly or through a registered
 * custom subclass, and the constructor then runs PreInit and Initialize, which compose the target
 * URL, wire the web view's events and install the layout. The web view reports back through the
 * IWebViewCustom members. OnFinishWebPage clears loading and completes a pending exit,
 * OnOpenObject fetches a news link, course or document by code and opens it, and OnClosePage pops
 * the page. The openObject and isExiting flags carry state between these callbacks and the
 * appearing and disappearing handlers.
 */
using System;
using Xamarin.Forms;
using NorroTec.Core.Business;
using NorroTec.Core.Custom;
using NorroTec.Core.Base;
using System.Threading.Tasks;
using NorroTec.Core.Model;
using NorroTec.Core.Font;
using System.Web;
using NorroTec.Core.Data;
using System.Linq;
using NorroTec.Core.Api;
using System.Net;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Page
{
    public class WebPage : ContentPageBase, WebViewCustom.IWebViewCustom
    {
        /// <summary>
        /// Static, so one registry serves every WebPage creation. When it holds a custom
        /// registration, GetInstance asks it for an instance through the constructor tagged with
        /// the matching IoCConstructor index instead of constructing WebPage.
        /// </summary>
        private static InstancesController<WebPage> ictrl = new InstancesController<WebPage>();

        public WebViewCustom webView;
        public Xamarin.Forms.View viewLoading;
        /// <summary>
        /// Relative page path on the server, or the full address when the page is external. When it
        /// is null, OnFinishWebPage does not clear the loading state.
        /// </summary>
        private string urlPage;
        private string urlParams;
        private bool fitPage;
        private bool modal;
        /// <summary>
        /// Set by Exit while the view reloads, so that OnFinishWebPage pops the page once that
        /// reload finishes.
        /// </summary>
        private bool isExiting;
        private string[] pagetoClose;
        /// <summary>
        /// True after OpenNewsLink or OpenDocument opens a course or document, so that
        /// OnDisappearing leaves the web view content in place. OnAppearing resets it.
        /// </summary>
        private bool openObject;
        private string urlMonitoringCallback;

        public EventHandler OnFinish;
        public EventHandler OnExit;
        public EventHandler<string> OnCallback;

        /// <summary>
        /// Loaded into the web view when a non-modal page disappears. When it is empty, the view is
        /// blanked instead, or dropped on Android.
        /// </summary>
        public string UrlLogoff { get; set; }

        /// <summary>
        /// Uses direct construction unless a custom subclass is registered, in which case its
        /// constructor tagged 0 is used with no arguments.
        /// </summary>
        public static WebPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new WebPage();
            else
                return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected WebPage()
        {
        }

        /// <summary>
        /// When a custom subclass is registered, its constructor tagged 1 receives these arguments
        /// positionally, in the same order as the constructor's parameter list.
        /// </summary>
        public static WebPage GetInstance(string urlPage, string urlParams, string title, bool fitPage, bool urlExtern = false, int? textZoomAndroid = null, bool modal = false, bool openBrowserWithDifferentDomainLink = true, string[] pagetoClose = null, bool forcePassTicket = false, string urlMonitoringCallback = null)
        {
            if (!ictrl.HasCustom())
                return new WebPage(urlPage, urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink, pagetoClose, forcePassTicket, urlMonitoringCallback);
            else
                return ictrl.GetInstance(1, new object[] { urlPage, urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink, pagetoClose, forcePassTicket, urlMonitoringCallback });
        }

        [IoCConstructor(1)]
        protected WebPage(string urlPage, string urlParams, string title, bool fitPage, bool urlExtern, int? textZoomAndroid, bool modal = false, bool openBrowserWithDifferentDomainLink = true, string[] pagetoClose = null, bool forcePassTicket = false, string urlMonitoringCallback = null)
		{
            // PreInit runs first so that Title is already set when Initialize builds the modal
            // title bar, which reads this.Title.
            PreInit(title);
            Initialize(urlPage, urlParams, title, fitPage, urlExtern, textZoomAndroid, modal, openBrowserWithDifferentDomainLink, pagetoClose, forcePassTicket, urlMonitoringCallback);
        }

		/// <summary>
		/// Reads false and ignores writes once the web view is gone, for example after
		/// OnDisappearing released it on Android.
		/// </summary>
		public bool ForceViewer
		{
			get
			{
				return webView?.ForceViewer == true;
			}
			set
			{
				if (webView != null)
					webView.ForceViewer = value;
			}
		}

		public virtual void PreInit(string title)
        {
            Icon = null;
            Title = title;
        }

		public virtual void Initialize(string urlPage, string urlParams, string title, bool fitPage, 
                                       bool urlExtern, int? textZoomAndroid, bool modal = false,
                                       bool openBrowserWithDifferentDomainLink = true, string[] pagetoClose = null, bool forcePassTicket = false, string urlMonitoringCallback = null)
        {
            this.urlPage = urlPage;
            this.urlParams = urlParams;
            this.server = getServer();
            this.fitPage = fitPage;
            this.modal = modal;
            this.pagetoClose = pagetoClose;
            this.urlMonitoringCallback = urlMonitoringCallback;

            // Only modal pages get the custom title view, whose back arrow routes through Exit.
            if (modal)
            {
                NavigationPage.SetTitleView(this, GeTitlePage());
            }

            // mainServerUrl prefixes every internal address below. An external urlPage is loaded
            // unchanged, and a null urlPage opens LoginMobile.aspx with an empty u. Otherwise u is
            // the URL-encoded form of mainServerUrl/urlPage, and when urlParams is non-empty, &p=
            // plus urlParams is appended unencoded. For example, urlPage "a/b.aspx" with urlParams
            // "x" gives u = encoded(mainServerUrl + "/a/b.aspx") followed by &p=x.
            string mainServerUrl = Utility.GetServerInstance(this.server);

            // Internal pages always receive the stored authentication ticket, while external pages
            // receive it only when forcePassTicket is set. Otherwise Ticket is null.
            DataAuthentication dataAuthentication = new DataAuthentication();
            dataAuthentication.GetAuthentication();

            // Inicializa a webview
            webView = new WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                TextZoomAndroid = textZoomAndroid,
                Ticket = (!urlExtern || forcePassTicket ? new DataAuthentication().GetAuthentication().Ticket : null),
                BackgroundColor = Color.Black,
                FitPage = fitPage,
                Server = mainServerUrl,
                OpenBrowserWithDifferentDomainLink = openBrowserWithDifferentDomainLink,
                PagesToClose = pagetoClose,
                Url = (urlExtern ? urlPage : urlPage == null ? $"{mainServerUrl}/Web/Portal/Main/LoginMobile.aspx?u=" : $"{mainServerUrl}/Web/Portal/Main/LoginMobile.aspx?u={HttpUtility.UrlEncode($"{mainServerUrl}/{this.urlPage}")}{(string.IsNullOrEmpty(urlParams) ? "" : "&p=" + urlParams)}"),
				UrlMonitoringCallback = urlMonitoringCallback
            };
            // Navigated ends the loading state, and OnCallback is forwarded to this page's
            // OnCallback subscribers. The delegate lets the web view call back into this page's
            // IWebViewCustom members.
            webView.Navigating += this.webView_Navigating;
            webView.Navigated += this.webView_Navigated;
            webView.OnCallback += this.webView_OnCallback;
            webView.delegateWebViewCustom = this;

            // Starts hidden. SetLoadingOn and SetLoadingOff swap visibility between this indicator
            // and the web view.
            viewLoading = GetLoading();
            viewLoading.IsVisible = false;

            var gridPage = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    viewLoading,
                    webView
                }
            };

            createLayout(gridPage);

            // Stays on until the web view navigates or OnFinishWebPage sees a non-null urlPage.
            IsLoading = true;
        }

        private void webView_OnCallback(object sender, string e)
        {
            OnCallback?.Invoke(sender, e);
        }

        private Xamarin.Forms.View GetLoading()
        {
            ActivityIndicator spin = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Black,
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true
            };

            var lblLoading = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResource.Loading
            };

            StackLayout grid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    spin,
                    lblLoading
                }
            };

            return grid;
        }

        public void SetLoadingOn()
        {
            // The null checks cover pages built through the parameterless constructor, where
            // Initialize never ran, and the Android case where OnDisappearing released the web
            // view.
            if(viewLoading != null)
                viewLoading.IsVisible = true;

            if (webView != null)
                webView.IsVisible = false;
        }

        public void SetLoadingOff()
        {
            if (viewLoading != null)
                viewLoading.IsVisible = false;

            if (webView != null)
                webView.IsVisible = true;
        }

        /// <summary>
        /// Builds the modal title bar as a three-column grid: a tappable back arrow on the left,
        /// the title in the middle and an empty column on the right.
        /// </summary>
        private Xamarin.Forms.View GeTitlePage()
        {
            //criado dentro do método pq apenas dentro do método que ele funciona de fato
            var colorNavigation = (App.Instance.MainPage as NavigationPage)?.BarTextColor ?? CustomizationApp.GetCustomization().NavigationBarTextColor;

            // The text color follows the bar of the current main NavigationPage. When MainPage is
            // not a NavigationPage, the ?. yields null and the app customization color is used.
            var grdNavigationBar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1.0, GridUnitType.Star)
                    }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition
                    {
                        // Both side columns are 38 units wide, so the empty right column balances
                        // the back arrow and the title column sits midway across the bar.
                        Width = new GridLength(38, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1.0, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(38, GridUnitType.Absolute)
                    }
                }
            };

            // iOS centers the title at default size, while other platforms left-align it at large
            // size. MaxLines keeps long titles to one line.
            var lblTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = Device.RuntimePlatform == Device.iOS ? TextAlignment.Center : TextAlignment.Start,
                TextColor = colorNavigation,
                FontSize = Device.GetNamedSize(Device.RuntimePlatform == Device.iOS ? NamedSize.Default : NamedSize.Large,
                                               typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = this.Title,
                MaxLines = 1
            };

            var layBack = new StackLayout {
                WidthRequest = 38,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                        TextColor = colorNavigation,
                        Text = FontAwesome.FAAngleLeft,
                        FontFamily = FontAwesome.GetAwesomeFont()
                    }
                }
            };

            var tapBack = new TapGestureRecognizer();
            // Dims the arrow for 50 ms as tap feedback, then leaves through Exit, the same path
            // the back button takes on a modal page.
            tapBack.Tapped += async (sender, e) => {
                layBack.Opacity = 0.5;
                await Task.Delay(50);
                layBack.Opacity = 1;

                this.Exit();
            };
            layBack.GestureRecognizers.Add(tapBack);

            grdNavigationBar.Children.Add(layBack, 0, 0);
            grdNavigationBar.Children.Add(lblTitle, 1, 0);

            return grdNavigationBar;
        }

        /// <summary>
        /// When nothing is loading, sets isExiting and reloads the view, so that OnFinishWebPage
        /// pops the page once the reload completes. If a load is already running, neither the
        /// reload nor the flag happens. OnExit is raised in both cases.
        /// </summary>
        private void Exit()
        {
            if (!IsLoading)
            {
                IsLoading = true;
                isExiting = true;
                webView.Reload();
            }
            OnExit?.Invoke(this, null);
        }
        
        /// <summary>
        /// Does nothing if the web view was released. A null url loads about:blank, and
        /// redirectLoginMobile builds the address as Initialize does. Otherwise urlParams follows
        /// mainServerUrl/url with no separator, so it must carry its own ? or &amp;. The urlParams
        /// field itself is left unchanged.
        /// </summary>
        public void SetUrl(string url, string urlParams, bool redirectLoginMobile)
        {
            if (webView != null)
            {
                this.server = getServer();
                urlPage = url;

                string mainServerUrl = Utility.GetServerInstance(this.server);

                webView.Source = new UrlWebViewSource
                {
                    Url = (urlPage == null ? "about:blank" : (redirectLoginMobile ?
                        $"{mainServerUrl}/Web/Portal/Main/LoginMobile.aspx?u={HttpUtility.UrlEncode($"{mainServerUrl}/{urlPage}")}{(string.IsNullOrEmpty(urlParams) ? "" : "&p=" + urlParams)}" : $"{mainServerUrl}/{urlPage +(string.IsNullOrEmpty(urlParams) ? "" : urlParams)}"))
                };
            }
        }

        /// <summary>
        /// Fetches the linked course or document on a background task and opens it, or alerts when
        /// the lookup returns null. Link types other than Course and Document are ignored.
        /// </summary>
        public async Task OpenNewsLink(NewsLink newsLink)
        {
            switch (newsLink.LinkType)
            {
                case TypeNewsLink.Course:
                    Course course = await TaskGetCourseById(newsLink.ID); 

                    if (course != null)
                    {
                        // Set before opening, so that if this page disappears while the course is
                        // shown, OnDisappearing keeps the web view content.
                        openObject = true;
                        CourseBusiness.GetInstance(this).OpenDetail(course, course.LastEnroll, true, false);
                    }
                    else
                        await this.DisplayAlert(AppResource.CourseNotFound, AppResource.UnableToOpenCourse, AppResource.OK);
                    break;
                case TypeNewsLink.Document:
                    DocumentLibrary document = await TaskGetDocumentById(newsLink.ID);

                    if (document != null)
                    {
                        openObject = true;
                        LibraryBusiness.GetInstance(this).Open(document);
                    }
                    else
                        await this.DisplayAlert(AppResource.DocumentNotFound, AppResource.UnableToOpenDocument, AppResource.OK);
                    break;
            }
        }

        public async Task OpenDocument(int documentId)
        {
            DocumentLibrary document = await TaskGetDocumentById(documentId);

            if (document != null)
            {
                openObject = true;
                LibraryBusiness.GetInstance(this).Open(document);
            }
            else
                await this.DisplayAlert(AppResource.DocumentNotFound, AppResource.UnableToOpenDocument, AppResource.OK);
        }

        /// <summary>
        /// On a modal page the back button is consumed and routed through Exit. Otherwise default
        /// handling applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (modal)
            {
                this.Exit();

                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        private void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }

        private void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            this.IsLoading = false;
        }

        protected override void OnAppearing()
        {
            openObject = false;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Only a non-modal page without an opened object releases its content. On Android with
            // no UrlLogoff, the web view reference is dropped, and later SetUrl and ForceViewer
            // calls then do nothing. Otherwise the view loads UrlLogoff, or about:blank when it is
            // empty.
            if (!modal && !openObject)
            {
                if (string.IsNullOrEmpty(UrlLogoff) && Device.RuntimePlatform == Device.Android)
                {
                    webView = null;
                }
                else
                {
                    webView.Source = new UrlWebViewSource
                    {
                        Url = string.IsNullOrEmpty(UrlLogoff) ? "about:blank" : UrlLogoff
                    };
                }
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs the blocking API call off the UI thread with the current server and stored ticket.
        /// A null result is reported by OnOpenObject with an alert.
        /// </summary>
        protected async Task<NewsLink> TaskGetNewsLink(string code)
        {
            NewsLink newsLink = await Task.Factory.StartNew(() =>
            {

                ApiNews apiNews = new ApiNews(getServer());

                return apiNews.GetNewsLink(new DataAuthentication().GetAuthentication().Ticket, code);
            });

            return newsLink;
        }

        /// <summary>
        /// Uses the same background pattern for a document by id. Callers treat null as not found.
        /// </summary>
        protected async Task<DocumentLibrary> TaskGetDocumentById(int documentId)
        {
            DocumentLibrary document = await Task.Factory.StartNew(() =>
            {

                ApiDocumentsLibrary apiDoc = new ApiDocumentsLibrary(getServer());

                return apiDoc.GetDocumentById(new DataAuthentication().GetAuthentication().Ticket, documentId);
            });

            return document;
        }

        /// <summary>
        /// Loads the course with all its enrollments, so that OpenNewsLink can pass its LastEnroll.
        /// </summary>
        protected async Task<Course> TaskGetCourseById(int courseId) 
        {
            Course course = await Task.Factory.StartNew(() => {
                ApiCourse apiCourse = new ApiCourse(getServer());

                return apiCourse.GetCourseAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId);
            });

            return course;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. It pops with animation from the modal
        /// or the normal stack according to modal, writes any exception to the console instead of
        /// rethrowing it, and always clears the loading state.
        /// </summary>
        public async void OnClosePage()
        {
            this.IsLoading = true;

            try
            {
                if (!modal)
                    await this.Navigation.PopAsync(true);
                else
                    await this.Navigation.PopModalAsync(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        public void OnFinishWebPage()
        {
            OnFinish?.Invoke(this, EventArgs.Empty);
			// A null urlPage leaves clearing the loading state to webView_Navigated.
			if (urlPage != null)
				IsLoading = false;

            // Se estava saindo da página, sai da página com animação.
            if(isExiting)
            {
                // Cleared before popping, so that another finish notification cannot start a
                // second close.
                isExiting = false;
                this.OnClosePage();
            }
        }

		/// <summary>
		/// Declared async void. ExceptionBase shows its own message under the connection title,
		/// WebException shows a generic connection error, and anything else shows a generic error.
		/// Loading is cleared in every case.
		/// </summary>
		public async void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string code)
		{
            this.IsLoading = true;

			try
			{
				switch (objectOpenOrigin)
				{
					case TypeOpenObjectOrigin.NewsArticleRedirect:
						   NewsLink newsLink = await TaskGetNewsLink(code);

							if (newsLink != null)
								await this.OpenNewsLink(newsLink);
							else
								await this.DisplayAlert(AppResource.UnableToOpenTitle, AppResource.UnableToOpenMessage, AppResource.OK);
						break;
                    case TypeOpenObjectOrigin.Document:
                        // code is a query string: "DocumentID=42&x=1" becomes {DocumentID: "42",
                        // x: "1"} and opens document 42. A non-numeric DocumentID does nothing. A
                        // missing DocumentID key, a pair without '=' or a repeated key throws and
                        // ends in the generic error alert.
                        var keyValues = code.Split('&').Select(q => q.Split('=')).ToDictionary(k => k[0], v => v[1]);
                        var documentId = 0;
                        if (Int32.TryParse(keyValues["DocumentID"], out documentId))
                        {
                            await this.OpenDocument(documentId);
                        }
						break;
				}
			}
			catch (ExceptionBase ex)
			{
                await this.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
			}
			catch (WebException)
			{
                await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
			}
			catch (Exception)
			{
                await this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
			}
			finally
			{
				this.IsLoading = false;
			}
		}
    }
}
