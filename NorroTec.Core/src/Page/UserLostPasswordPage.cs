/*
 * Builds and runs a lost-password screen with the same card-over-background layout, asking for a
 * login and a PIN. On send, ValidateFields requires both fields, ValidatePIN checks the PIN, and
 * only then is the reset requested through the API on a background task. The returned result
 * decides between a success alert that closes the page and an error alert that shows the server
 * message when there is one. Unlike the change-password flow, the page is popped from the normal
 * navigation stack rather than the modal one, and the entries keep their text after an attempt.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppResource = NorroTec.Core.Resource.AppResource;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Classe de representação da View UserLostPasswordPage
    /// </summary>
    public class UserLostPasswordPage : ContentPageBase
    {
        /// <summary>
        /// Label do EntryView Login
        /// </summary>
        protected EntryView entLogin;

        /// <summary>
        /// Label do EntryView PIN
        /// </summary>
        protected EntryView entPIN;

        /// <summary>
        /// Titulo da página UserLostPasswordPage
        /// </summary>
        public static string TitlePage
        {
            // Localized title, used for the page and as the caption of the result alerts.
            get { return AppResource.LostPassword; }
        }

        /// <summary>
        /// Nome do ícone da página UserLostPasswordPage
        /// </summary>
        public static string IconNamePage
        {
            // Same pair of help icon files as the change-password page, resolved for the
            // navigation bar.
            get { return Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png"); }
        }

        /// <summary>
        /// Nome do ícone do Menu da página UserLostPasswordPage
        /// </summary>
        public static string IconNameMenu
        {
            // The light file name is always returned for the menu.
            get { return "ic_help_light.png"; }
        }

        /// <summary>
        /// Nome do ícone de Home da página UserLostPasswordPage
        /// </summary>
        public static string IconNameHome
        {
            // Same file pair as IconNamePage, resolved through the home-screen helper.
            get { return Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png"); }
        }

        /// <summary>
        /// InstancesController da classe UserLostPasswordPage
        /// </summary>
        private static InstancesController<UserLostPasswordPage> ictrl = new InstancesController<UserLostPasswordPage>();

        /// <summary>
        /// Retorna uma instância da página UserLostPasswordPage
        /// </summary>
        /// <returns>Instância da página</returns>
        public static UserLostPasswordPage GetInstance()
        {
            // Without a registered custom type the page is built directly; otherwise the
            // controller creates it from index 0 with no arguments, matching the parameterless
            // constructor tagged IoCConstructor(0).
            if (!ictrl.HasCustom())
                return new UserLostPasswordPage();

            return ictrl.GetInstance(0, null);
        }

        /// <summary>
        /// Construtor da classe UserLostPasswordPage
        /// </summary>
        [IoCConstructor(0)]
        protected UserLostPasswordPage()
        {
            // Both virtual setup steps run from the constructor, so subclass overrides execute
            // before the subclass constructor body; title and icon are set before the layout
            // exists.
            PreInit();

            Initialize();

            // The visit is recorded under a fixed page name once setup has finished.
            TrackAppPage("UserLostPasswordPage");
        }

        /// <summary>
        /// Método PreInit
        /// </summary>
        public virtual void PreInit()
        {
            Title = TitlePage;

            // The string file name is converted to a FileImageSource for the page icon.
            Icon = (FileImageSource)IconNamePage;

            BackHome = true;
        }

        /// <summary>
        /// Método Initialize
        /// </summary>
        public virtual void Initialize()
        {
            // With the navigation bar hidden, stackTitle draws the title inside the card instead.
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayout stackTitle = new StackLayout()
            {
                Padding = new Thickness(10, 5),
                Children =
                {
                    new Label()
                    {

                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 18,
                        Text = AppResource.LostPassword
                    }
                }
            };
            Label lblDescription = new Label()
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.LostPasswordDescription,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18
            };
            // Neither entry sets IsPassword, so both login and PIN are shown as typed.
            entLogin = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Placeholder = AppResource.Identification
            };
            entPIN = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Email,
                Placeholder = AppResource.Pin
            };
            Xamarin.Forms.Button btnSend = new Xamarin.Forms.Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.buttonWhiteColor,
                BackgroundColor = Color.FromHex("#2e5498"),
                FontSize = 18,
                Text = AppResource.Send,
                Margin = new Thickness(0,20,0,0)
            };
            // Send runs validation, the PIN check and the reset request; cancel below just leaves
            // the page.
            btnSend.Clicked += btnSend_Clicked;

            Xamarin.Forms.Button btnCancel = new Xamarin.Forms.Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.buttonBlackColor,
                FontSize = 18,
                Text = AppResource.Cancel
            };
            btnCancel.Clicked += BtnCancel_Clicked;

            // The inner stack is a white panel at 0.9 alpha inside a scroll view, so the form can
            // scroll when the card has less height than it needs.
            ScrollView scrollContainer = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(30),
                    BackgroundColor = Color.FromRgba(255, 255, 255, 0.9),
                    Spacing = 10,
                    Children =
                    {
                        lblDescription,
                        entLogin,
                        entPIN,
                        btnSend,
                        btnCancel
                    }
                }
            };
            Frame containerResetPassword = new Frame()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(3),
                Margin = new Thickness(30),
                OutlineColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#dddddd"),
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 275,
                    Children =
                    {
                        stackTitle,
                        scrollContainer
                    }
                }
            };
            
            Image imgPhoto = new Xamarin.Forms.Image()
            {
                Aspect = Aspect.Fill,
                Source = "bg_login.png"
            };
            // Proportional bounds (0,0,1,1) with all flags make both children fill the layout; the
            // image, added first, lies beneath the card.
            AbsoluteLayout stackScreen = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    { imgPhoto, new Rectangle(0,0,1,1), AbsoluteLayoutFlags.All },
                    { containerResetPassword, new Rectangle(0,0,1,1), AbsoluteLayoutFlags.All }
                }
            };

            // The finished view tree is handed to the base page's createLayout.
            createLayout(stackScreen);
        }

        #region Events

        /// <summary>
        /// An async void event handler, so every exception is caught inside.
        /// </summary>
        protected virtual async void btnSend_Clicked(object sender, EventArgs e)
        {
            if (ValidateFields())
            {
                try
                {
                    // Raised before the first await and lowered in finally, so the loading state
                    // covers both the PIN check and the reset request.
                    IsLoading = true;

                    // When the PIN check returns false, only the PinNotFound alert is shown and no
                    // reset request is made.
                    if (await ValidatePIN(entPIN.Text))
                    {
                        // The API call runs on a background task; await rethrows the task's
                        // original exception, so a WebException thrown by the API still reaches
                        // its own catch below.
                        var result = await TaskUserLostPasswordWithMessage(entLogin.Text);

                        // A null result is handled the same way as a failed one.
                        if (result != null && result.Success)
                        {
                            await DisplayAlert(TitlePage, AppResource.LostPasswordSuccess, AppResource.OK);
                            // Success pops the regular navigation stack, as the cancel button
                            // does.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // Example: Success false with an empty Message, or a null result,
                            // shows LostPasswordError; a failure with a non-empty Message shows
                            // that server text instead.
                            await DisplayAlert(TitlePage, result == null || string.IsNullOrEmpty(result.Message) ? AppResource.LostPasswordError : result.Message, AppResource.OK);
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                    }
                }
                catch (ExceptionBase ex)
                {
                    // Catches run from specific to general: ExceptionBase messages are shown
                    // directly, network failures get the connection message, and anything else
                    // gets the generic message.
                    await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception)
                {
                    await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
                }
                finally
                {
                    // Only the loading state is reset; login and PIN keep their text so the user
                    // can correct and resend.
                    IsLoading = false;
                }
            }
        }

        protected void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Not awaited; it pops the regular navigation stack rather than the modal one.
            Navigation.PopAsync();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks only that both fields are non-empty, showing no alert: failing entries get the
        /// attention icon and the first one receives focus.
        /// </summary>
        protected virtual bool ValidateFields()
        {
            List<object> lstView = new List<object>();

            // Icons from an earlier attempt are removed so only current faults are marked.
            entLogin.IconRight = entPIN.IconRight = null;

            if (string.IsNullOrEmpty(entLogin.Text))
                lstView.Add(entLogin);

            if (string.IsNullOrEmpty(entPIN.Text))
                lstView.Add(entPIN);

            // The picker and date picker branches set the same icon; this form only ever adds
            // EntryView fields.
            for (int i = 0; i < lstView.Count; i++)
            {
                if (lstView[i] is EntryView)
                    (lstView[i] as EntryView).IconRight = ImageSource.FromFile("ic_attention.png");
                else if (lstView[i] is PickerView)
                    (lstView[i] as PickerView).IconRight = ImageSource.FromFile("ic_attention.png");
                else if (lstView[i] is DatePickerView)
                    (lstView[i] as DatePickerView).IconRight = ImageSource.FromFile("ic_attention.png");
            }

            // The cast to ContentView requires the first flagged view to be one.
            if (lstView.Count > 0)
                (lstView[0] as ContentView).Focus();

            return lstView.Count == 0;
        }


        /// <summary>
        /// Runs UserLostPassword on a background task and returns its bool result, creating a new
        /// ApiUser inside the task for each call; btnSend_Clicked uses the message-returning
        /// variant below instead.
        /// </summary>
        protected async Task<bool> TaskUserLostPassword(string login)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiUser user = new ApiUser(getServer());
                
                return user.UserLostPassword(login);
            });
        }

        /// <summary>
        /// Same background pattern, but it returns the Result whose Success and Message drive the
        /// alerts in btnSend_Clicked, which also accepts a null Result.
        /// </summary>
        protected async Task<Result> TaskUserLostPasswordWithMessage(string login)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiUser user = new ApiUser(getServer());

                return user.LostPasswordWithMessage(login);
            });
        }

        #endregion
    }
}
