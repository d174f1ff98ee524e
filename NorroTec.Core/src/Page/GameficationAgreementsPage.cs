/*
 * Shows a game's agreements in an authenticated web view and lets the user agree or disagree,
 * reporting the answer through OnClickAccept or OnClickReject and then leaving the page. The web
 * view opens the server's mobile login page and passes the agreement address as a parameter. The
 * loading indicator is turned on at the end of Initialize and turned off by the Navigated event or
 * by the web view's finish callback. Both buttons go through Save, which differs only in whether
 * the page is popped before or after the event is raised.
 */
using System;
using Xamarin.Forms;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Base;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Resource;
using NorroTec.Core.Model;

namespace NorroTec.Core.Page
{
    public class GameficationAgreementsPage : ContentPageBase, WebViewCustom.IWebViewCustom
    {
        /// <summary>
        /// OnClickAccept passes back the same GameficationItem given to the constructor.
        /// </summary>
        public event EventHandler<GameficationItem> OnClickAccept;
        public event EventHandler OnClickReject;

        WebViewCustom webView;

        GameficationItem item;

        private static InstancesController<GameficationAgreementsPage> ictrl = new InstancesController<GameficationAgreementsPage>();
        /// <summary>
        /// Without a custom registration in ictrl the page is constructed directly; otherwise the
        /// item is passed in a one-element argument array.
        /// </summary>
        public static GameficationAgreementsPage GetInstance(GameficationItem item)
        {
            if (!ictrl.HasCustom())
                return new GameficationAgreementsPage(item);
            return ictrl.GetInstance(0, new object[] { item });
        }

        [IoCConstructor]
        protected GameficationAgreementsPage(GameficationItem item)
        {
            this.item = item;

            PreInit();
            Initialize();
            // The page view is tracked with the game's ID under the key "GameId".
            TrackAppPage("GameficationAgreementsPage", item.GameID, "GameId");
        }

        public virtual void PreInit()
        {
            Title = AppResource.Agreements;
            Icon = null;
        }

        public virtual void Initialize()
        {
            server = getServer();

            webView = new WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Ticket = new DataAuthentication().GetAuthentication().Ticket,
                BackgroundColor = Color.White,
                FitPage = false,
                UseWideViewPort = false,
                Url = new Uri(new Uri(server.Http), $"{server.Instance}/Web/Portal/Main/LoginMobile.aspx?u={System.Web.HttpUtility.UrlEncode(server.Http + item.UrlAgreements)}").AbsoluteUri
            };

            webView.Navigated += webView_Navigated;
            // Registers this page for the IWebViewCustom callbacks below.
            webView.delegateWebViewCustom = this;

            var btnAgree = new ButtonCustom
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 45,
                WidthRequest = 130,
                colorType = ButtonCustom.typeColor.Green,
                FontAttributes = FontAttributes.Bold,
                TextColor = Skin.buttonWhiteColor,
                Text = AppResource.Agree,
            };
            btnAgree.Clicked += btnAgree_Clicked;

            var btnBack = new ButtonCustom
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 45,
                WidthRequest = 130,
                colorType = ButtonCustom.typeColor.Gray,
                FontAttributes = FontAttributes.Bold,
                TextColor = Skin.buttonBlackColor,
                Text = AppResource.Disagree
            };
            btnBack.Clicked += btnBack_Clicked;

            StackLayout contentAll = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Children =
                {
                    webView,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.Gray,
                        Padding = new Thickness(5, 5, 5, 5),
                        Spacing = 5,
                        Children =
                        {
                            btnBack,
                            btnAgree
                        }
                    }
                }
            };

            createLayout(contentAll);
            // Stays on until the first Navigated event or OnFinishWebPage.
            IsLoading = true;
        }

        /// <summary>
        /// Async void, so clicks do not wait for it. Any exception becomes an alert, and the
        /// loading flag is always cleared.
        /// </summary>
        protected async void Save(bool accept)
        {
            IsLoading = true;

            try
            {
                server = await getServerAsync();

                if (accept)
                {
                    // On accept the page is popped first, so subscribers run after it has left the
                    // navigation stack.
                    await this.Navigation.PopAsync(true);
                    OnClickAccept?.Invoke(this, this.item);
                }
                else
                {
                    // On reject the event is raised first, while the page is still on the stack.
                    OnClickReject?.Invoke(this, System.EventArgs.Empty);
                    await this.Navigation.PopAsync(true);
                }
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            IsLoading = false;
        }

        void btnAgree_Clicked(object sender, System.EventArgs e)
        {
            Save(true);
        }

        void btnBack_Clicked(object sender, System.EventArgs e)
        {
            Save(false);
        }

        /// <summary>
        /// Called through IWebViewCustom. It pops the navigation stack only when the modal stack
        /// holds at least one page, and the pop is not awaited.
        /// </summary>
        public void OnClosePage()
        {
            if (Navigation.ModalStack.Count > 0)
                Navigation.PopAsync(true);
        }

        /// <summary>
        /// Called through IWebViewCustom when the web page finishes. It clears the same indicator
        /// that Navigated clears.
        /// </summary>
        public void OnFinishWebPage()
        {
            IsLoading = false;
        }

        public void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query)
        {
        }
    }
}
