/*
 * Shows an agreement web page with Disagree and Agree buttons and records the user's answer on the
 * server. Initialize turns on the loading indicator, and either the web view's Navigated event or
 * the IWebViewCustom finish callback turns it off. Agree saves acceptance, pops the modal and then
 * notifies the IAgreements delegate. Disagree asks for confirmation, saves the refusal, runs
 * unregistration and then pops the modal. Server or connection failures show an alert and leave
 * the page open.
 */
using System;
using Xamarin.Forms;
using NorroTec.Core.Resource;
using Xamarin.Forms.Xaml;
using NorroTec.Core.Data;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using System.Net;
using NorroTec.Core.Enum;
using NorroTec.Core.Custom;

namespace NorroTec.Core.Page
{
    public class AgreementsPage : ContentPageBase, WebViewCustom.IWebViewCustom
    {

        /// <summary>
        /// GetInstance checks this controller first. When it reports a custom registration, the
        /// controller supplies the page instead of the constructor here.
        /// </summary>
        private static readonly InstancesController<AgreementsPage> ictrl = new InstancesController<AgreementsPage>();

        protected WebViewCustom webView;

        /// <summary>
        /// Receives AgreementsAccept once acceptance has been saved and the modal has been popped.
        /// </summary>
        protected IAgreements delgateAgreements;

        /// <summary>
        /// Builds this class directly unless the controller has a custom registration. In that case
        /// it passes index 0 and the same url and delegate to the controller.
        /// </summary>
        public static AgreementsPage GetInstance(String url, IAgreements delgateAgreements)
        {
            if (!ictrl.HasCustom())
            {
                return new AgreementsPage(url, delgateAgreements);
            }

            return ictrl.GetInstance(0, url, delgateAgreements);
        }

        [IoCConstructor]
        protected AgreementsPage(String url, IAgreements delgateAgreements)
        {
            // The delegate is stored only after PreInit and Initialize have run, so overrides of
            // those methods see delgateAgreements as null.
            PreInit();
            Initialize(url);

            TrackAppPage("AgreementsPage");

            this.delgateAgreements = delgateAgreements;
        }

        public virtual void PreInit()
        {
            Title = AppResource.Agreements;
            Icon = null;
        }

        public virtual void Initialize(String url)
        {

            webView = new WebViewCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                FitPage = false,
                UseWideViewPort = false,
                Url = url,
            };
            // Either this event or OnFinishWebPage, reached through the delegate set below, ends
            // the loading state set at the end of Initialize.
            webView.Navigated += webView_Navigated;
            webView.delegateWebViewCustom = this;

            ButtonCustom btnAgree = new ButtonCustom()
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

            ButtonCustom btnBack = new ButtonCustom()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 45,
                WidthRequest = 130,

                colorType = ButtonCustom.typeColor.Gray,
                FontAttributes = FontAttributes.Bold,
                TextColor = Skin.buttonBlackColor,
                Text = AppResource.Disagree,
            };
            btnBack.Clicked += btnBack_Clicked;

            // The web view fills the space above a gray bottom bar that holds Disagree and then
            // Agree in one row.
            createLayout(new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Children = {
                    webView,
                    new StackLayout() {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.Gray,
                        Padding = new Thickness(5),
                        Spacing = 5,
                        Children = {
                            btnBack,
                            btnAgree,
                        },
                    },
                },
            });

            // Stays on until the web page reports that it has navigated or finished, which covers
            // the wait for the first load.
            IsLoading = true;
        }

        protected virtual async void Save(Boolean accept)
        {
            IsLoading = true;
            try
            {
                // The server is fetched and kept in the field before TaskAgreementsUserMobileSave
                // runs, because that task builds its ApiUser from this field.
                server = await getServerAsync();

                await TaskAgreementsUserMobileSave(accept);

                if (accept)
                {

                    // The modal is popped before the delegate is called, so AgreementsAccept runs
                    // after this page has left the modal stack.
                    await Navigation.PopModalAsync();
                    delgateAgreements.AgreementsAccept();
                }
                else
                {


                    // On refusal the user is unregistered on the same server before the page
                    // closes. If this throws, the page stays open and an alert is shown.
                    await UnregistrationUser.GetInstance().TaskUnregistration(server);

                    await Navigation.PopModalAsync();
                }
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase messages are shown as they are. Web failures get the fixed
                // connection text, and anything else gets a generic error under the authentication
                // title.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException ex)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Runs on every path, so the indicator turned on at the start is cleared after a
                // failure too.
                IsLoading = false;
            }
        }

        protected virtual async System.Threading.Tasks.Task TaskAgreementsUserMobileSave(Boolean accept)
        {
            // The synchronous API call runs inside a started task that is awaited, so Save waits
            // for it. Exceptions thrown inside reach Save's catch blocks through the await.
            await Task.Factory.StartNew(() =>
            {
                ApiUser user = new ApiUser(server);
                // Sends the stored authentication ticket together with the answer.
                user.AgreementsUserMobileSave(new DataAuthentication().GetAuthentication().Ticket, accept);
            });
        }

        protected void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            IsLoading = false;
        }

        protected void btnAgree_Clicked(object sender, EventArgs e)
        {
            this.Save(true);
        }

        protected async void btnBack_Clicked(object sender, EventArgs e)
        {
            // Save(false) runs only when the user confirms with Yes; No leaves the page as it is.
            if (await DisplayAlert(AppResource.Agreements, AppResource.DisagreeConfirm, AppResource.Yes, AppResource.No))
            {
                this.Save(false);
            }
        }

        protected override void OnDisappearing()
        {

        }

        public interface IAgreements
        {
            void AgreementsAccept();
        }

        public virtual void OnClosePage()
        {
            // Pops only when a modal is open, and does not wait for the pop to finish.
            if (Navigation.ModalStack.Count > 0)
            {
                Navigation.PopModalAsync();
            }
        }

        public virtual void OnFinishWebPage()
        {
            IsLoading = false;
        }

        public void OnOpenObject(TypeOpenObjectOrigin objectOpenOrigin, string query)
        {

        }
    }
}
