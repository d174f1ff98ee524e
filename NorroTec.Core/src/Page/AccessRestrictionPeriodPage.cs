/*
 * Shows the access restriction notice and lets the user either pull to re-check access or log out.
 * When the AccessPeriod has content, a WebViewCustom first opens the server's LoginMobile page
 * with the authentication ticket. This page, registered as its delegate, receives OnFinishWebPage
 * and then swaps the source, once, for HTML wrapping that content. Without content, a centred
 * warning label is shown instead. Either view is wrapped by AddRefresh, whose command returns to
 * the main page when UserBase reports the access period valid again.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class AccessRestrictionPeriodPage : ContentPageBase, WebViewCustom.IWebViewCustom
    {
        private static InstancesController<AccessRestrictionPeriodPage> ictrl = new InstancesController<AccessRestrictionPeriodPage>();
        private WebViewCustom webView;
        private AccessPeriod accessPeriod;
        /// <summary>
        /// False until the first OnFinishWebPage. It makes the content swap happen once, so a
        /// finish callback from loading the HTML does not replace the source again.
        /// </summary>
        private bool finishLoad;

        public static AccessRestrictionPeriodPage GetInstance(AccessPeriod accessPeriod)
        {
            // Returns the controller's custom instance, passing accessPeriod along, when one is
            // registered; otherwise it builds the base page.
            return ictrl.HasCustom()
                    ? ictrl.GetInstance(1, accessPeriod)
                    : new AccessRestrictionPeriodPage(accessPeriod);
        }

        [IoCConstructor(0)]
        protected AccessRestrictionPeriodPage(AccessPeriod accessPeriod)
        {
            this.accessPeriod = accessPeriod;
            PreInit();
            Initialize();
            TrackAppPage("AccessRestrictionPeriodPage");
        }

        public virtual void PreInit()
        {
            this.Title = AppResource.AccessRestrictionPeriod;
            this.BackHome = false;
        }

        public virtual void Initialize()
        {
            // Exit button: Android shows an icon chosen by the customization's navigation bar
            // colour, and iOS shows text; other platforms get neither.
            var ToolbarItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    Exit();
                })
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                ToolbarItem.IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_exit_light.png": "ic_exit_dark.png";
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItem.Text = AppResource.Exit;
            }
            ToolbarItems.Add(ToolbarItem);
          
            // Null or empty content selects the label branch, where no web view or delegate
            // exists, so OnFinishWebPage only runs with content present.
            if (accessPeriod != null && !string.IsNullOrEmpty(accessPeriod.Content))
            {
                finishLoad = false;

                webView = new WebViewCustom
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Xamarin.Forms.Color.White,
                    Ticket = new DataAuthentication().GetAuthentication().Ticket,
                    Url = $"{Utility.GetServerInstance(getServer(), true, true)}/Web/Portal/Main/LoginMobile.aspx"
                };
                // Registering this page routes the web view's finish, close and open-object
                // callbacks to the interface methods below.
                webView.delegateWebViewCustom = this;

                createLayout(AddRefresh(webView));
                // The loading indicator stays on until OnFinishWebPage clears it.
                IsLoading = true;
            }
            else
            {
                var lblWarning = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                lblWarning.BackgroundColor = Xamarin.Forms.Color.White;
                lblWarning.TextColor = Xamarin.Forms.Color.Black;
                lblWarning.FontAttributes = FontAttributes.Bold;
                lblWarning.VerticalTextAlignment = TextAlignment.Center;
                lblWarning.HorizontalTextAlignment = TextAlignment.Center;
                lblWarning.Text = AppResource.AccessRestrictionPeriodHelper;
                createLayout(AddRefresh(lblWarning));
            }
        }

        protected virtual Xamarin.Forms.View AddRefresh(Xamarin.Forms.View view)
        {
            // RefreshView gets a ScrollView child, so the pull gesture also works for the
            // non-scrolling label.
            var ScrollView = new ScrollView();
            ScrollView.Content = view;

            var refreshView = new RefreshView
            {
            };
            refreshView.Command = new Command(async () =>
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
                    // Runs whether the check succeeds, fails or throws, so the refresh spinner
                    // always stops; an invalid period simply leaves the user on this page.
                    refreshView.IsRefreshing = false;
                }
            });
            refreshView.Content = ScrollView;
            return refreshView;
        }

        /// <summary>
        /// Nothing happens unless the user confirms. The tracking id is cleared before
        /// unregistering, and Logout runs only after TaskUnregistration completes. Any failure
        /// shows a message chosen by exception type, the user stays on this page, and IsLoading is
        /// reset in finally.
        /// </summary>
        protected virtual async void Exit()
        {
            try
            {
                if (await DisplayAlert(AppResource.Exit, AppResource.ExitConfirmation, AppResource.Yes, AppResource.No))
                {
                    IsLoading = true;
                    Api.ApiMobile.TrackingId = null;
                    await UnregistrationUser.GetInstance().TaskUnregistration(getServer());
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
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }


        public void OnClosePage()
        {
            try
            {
                // Pops this page with animation; synchronous exceptions from the call are
                // swallowed.
                Navigation.PopAsync(true);
            }
            catch
            {

            }
        }

        public void OnFinishWebPage()
        {
            if (!finishLoad)
            {
                finishLoad = true;
                // accessPeriod.Content becomes the body of a page with a device-width viewport
                // meta tag.
                webView.Source = new HtmlWebViewSource
                {
                    Html = $"<html><head><meta name=\"viewport\" content=\"width=device-width,initial-scale = 1\"></head><body>{accessPeriod.Content}</body></html>"
                };
                IsLoading = false;
            }
        }

        /// <summary>
        /// Required by WebViewCustom.IWebViewCustom; this page does nothing here.
        /// </summary>
        public void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query)
        {
            
        }
    }
}
