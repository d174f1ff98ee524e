/*
 * Builds and runs a change-password screen: a card over a full-screen background image holding the
 * current password, the new password and its confirmation, plus send and cancel buttons. The
 * constructor sets title and icon in PreInit, builds the view tree in Initialize and then records
 * the page visit, while GetInstance lets a registered replacement type be created instead. On
 * send, ValidateFields marks empty or mismatched entries, then the API call is made with the
 * ticket of the stored authentication and the outcome is reported in an alert. Every attempt that
 * passes validation ends by clearing all three password entries.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.View;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using AppResource = NorroTec.Core.Resource.AppResource;
using NorroTec.Core.Model;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Classe de representação da View UserChangePasswordPage
    /// </summary>
    public class UserChangePasswordPage : ContentPageBase
    {
        /// <summary>
        /// Label do EntryView CurrentPassword
        /// </summary>
        protected EntryView entCurrentPassword;

        /// <summary>
        /// Label do EntryView Password
        /// </summary>
        protected EntryView entPassword;

        /// <summary>
        /// Label do EntryView PasswordConfirm
        /// </summary>
        protected EntryView entPasswordConfirm;

        /// <summary>
        /// Titulo da página UserChangePasswordPage
        /// </summary>
        public static string TitlePage
        {
            // Comes from the localized resources and serves both as the page title and as the
            // caption of the result alerts in btnSend_Clicked.
            get { return AppResource.ChangePassword; }
        }

        /// <summary>
        /// Nome do ícone da página UserChangePasswordPage
        /// </summary>
        public static string IconNamePage
        {
            // Utility picks one of two help icon files, light or dark, for the navigation bar;
            // PreInit turns the result into the page icon.
            get { return Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png"); }
        }

        /// <summary>
        /// Nome do ícone do Menu da página UserChangePasswordPage
        /// </summary>
        public static string IconNameMenu
        {
            // No variant choice is made for the menu: the light file name is always returned.
            get { return "ic_help_light.png"; }
        }

        /// <summary>
        /// Nome do ícone de Home da página UserChangePasswordPage
        /// </summary>
        public static string IconNameHome
        {
            // Same pair of file names as IconNamePage, but resolved through the home-screen
            // helper.
            get { return Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png"); }
        }

        /// <summary>
        /// InstancesController da classe UserChangePasswordPage
        /// </summary>
        private static InstancesController<UserChangePasswordPage> ictrl = new InstancesController<UserChangePasswordPage>();

        /// <summary>
        /// Retorna uma instância da página UserChangePasswordPage
        /// </summary>
        /// <returns>Instância da página</returns>
        public static UserChangePasswordPage GetInstance()
        {
            // Without a registered custom type the page is built directly; otherwise the
            // controller creates it from index 0 with no arguments, and the constructor here is
            // tagged IoCConstructor(0) and takes none.
            if (!ictrl.HasCustom())
                return new UserChangePasswordPage();

            return ictrl.GetInstance(0, null);
        }

        /// <summary>
        /// Construtor da classe UserChangePasswordPage
        /// </summary>
        [IoCConstructor(0)]
        protected UserChangePasswordPage()
        {
            // PreInit and Initialize are virtual and called from the constructor, so an override
            // in a subclass runs before that subclass's own constructor body; title and icon are
            // set before the layout is built.
            PreInit();

            Initialize();

            // The visit is recorded under a fixed page name after both setup steps have finished.
            TrackAppPage("UserChangePasswordPage");
        }

        /// <summary>
        /// Método PreInit
        /// </summary>
        public virtual void PreInit()
        {
            Title = TitlePage;

            // The string file name is converted to a FileImageSource so it can serve as the page
            // icon.
            Icon = (FileImageSource)IconNamePage;

            BackHome = true;
        }

        /// <summary>
        /// Método Initialize
        /// </summary>
        public virtual void Initialize()
        {
            // The navigation bar is hidden, so the title has to be drawn inside the card by
            // stackTitle below.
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
                        Text = AppResource.ChangePassword
                    }
                }
            };
            Label lblDescription = new Label()
            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.ChangePasswordDescription,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18
            };
            // All three password entries mask their input and show only a placeholder;
            // ValidateFields and btnSend_Clicked read their Text, and btnSend_Clicked clears it.
            entCurrentPassword = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                IsPassword = true,
                Placeholder = AppResource.CurrentPassword

            };
            entPassword = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                Placeholder = AppResource.NewPassword,
                IsPassword = true
            };
            entPasswordConfirm = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                Placeholder = AppResource.PasswordConfirm, 
                IsPassword = true
            };
            // The top margin of 20 separates the send button from the confirmation entry above it.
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

            // Cancel runs no validation and simply closes the page.
            btnCancel.Clicked += BtnCancel_Clicked; ;

            // The inner stack is a white panel at 0.9 alpha, and the scroll view lets the form
            // scroll when the card has less height than its contents need.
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
                        entCurrentPassword,
                        entPassword,
                        entPasswordConfirm,
                        btnSend,
                        btnCancel
                    }
                }
            };
            // Card of fixed width 275 wrapping the title row and the scrollable form, kept 30
            // units from the screen edges.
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
            // Both children use proportional bounds (0,0,1,1) with all flags, so each spans the
            // whole layout; the image is added first and therefore lies beneath the card.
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
        /// Declared async void because it is an event handler, so every exception is caught inside
        /// rather than left to escape.
        /// </summary>
        protected virtual async void btnSend_Clicked(object sender, EventArgs e)
        {
            // When validation fails nothing is sent and nothing is cleared, so the user keeps the
            // typed values.
            if (ValidateFields())
            {
                try
                {
                    ApiUser user = new ApiUser(getServer());

                    // The call runs synchronously on the calling thread with the current password,
                    // the new password and the stored authentication ticket; the confirmation is
                    // not sent because ValidateFields already required it to equal the new
                    // password.
                    if (user.UserChangePassword(entCurrentPassword.Text, entPassword.Text, new DataAuthentication().GetAuthentication().Ticket))
                    {
                        await DisplayAlert(TitlePage, AppResource.ChangePasswordSuccess, AppResource.OK);
                        // Success closes the page from the modal stack, the same way the cancel
                        // button does.
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert(TitlePage, AppResource.ChangePasswordError, AppResource.OK);
                    }
                }
                catch (ExceptionBase ex)
                {
                    // Catches run from specific to general: ExceptionBase messages are shown as
                    // they are, network failures get the connection message, and anything else
                    // falls through to the generic message.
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
                    // Runs after success, failure and error alike, so the entries are empty even
                    // when the user has to retry; IsLoading is reset here too.
                    entCurrentPassword.Text =entPassword.Text = entPasswordConfirm.Text = "";
                    IsLoading = false;
                }
            }
        }

        protected void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Not awaited; it pops the modal stack, as the success path does.
            Navigation.PopModalAsync();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when no entry was flagged. Each check adds the failing entry to
        /// lstView, so one entry can appear twice, which only sets the same icon again.
        /// </summary>
        protected virtual bool ValidateFields()
        {
            List<object> lstView = new List<object>();

            // Warning icons from an earlier attempt are removed first so only the current faults
            // are marked.
            entCurrentPassword.IconRight = entPassword.IconRight = entPasswordConfirm.IconRight = null;

            if (string.IsNullOrEmpty(entCurrentPassword.Text))
                lstView.Add(entCurrentPassword);
                
            if (string.IsNullOrEmpty(entPassword.Text))
                lstView.Add(entPassword);

            if (string.IsNullOrEmpty(entPasswordConfirm.Text))
                lstView.Add(entPasswordConfirm);

            // String inequality is ordinal and case-sensitive. Example: new password "abc" and an
            // empty confirmation give the list confirmation, new, confirmation, so focus goes to
            // the confirmation entry, the first one flagged.
            if(entPassword.Text != entPasswordConfirm.Text)
            {
                lstView.Add(entPassword);
                lstView.Add(entPasswordConfirm);
            }

            // The picker and date picker branches set the same attention icon; this form only ever
            // adds EntryView fields.
            for (int i = 0; i < lstView.Count; i++)
            {
                if (lstView[i] is EntryView)
                    (lstView[i] as EntryView).IconRight = ImageSource.FromFile("ic_attention.png");
                else if (lstView[i] is PickerView)
                    (lstView[i] as PickerView).IconRight = ImageSource.FromFile("ic_attention.png");
                else if (lstView[i] is DatePickerView)
                    (lstView[i] as DatePickerView).IconRight = ImageSource.FromFile("ic_attention.png");
            }

            // The alert is not awaited, so focus moves and the method returns while it is still on
            // screen; the cast to ContentView requires the first flagged view to be one.
            if (lstView.Count > 0)
            {
                DisplayAlert(AppResource.Attention, AppResource.FillAllFields, AppResource.OK);
                (lstView[0] as ContentView).Focus();
            }

            return lstView.Count == 0;
        }

        #endregion
    }
}
