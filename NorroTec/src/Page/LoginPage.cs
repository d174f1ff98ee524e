/*
 * Customizes the core login page: it applies a splash background, builds the whole login form in
 * code, supplies the PIN from Client, checks that both credentials are filled, and starts QR-code
 * login through a platform barcode scanner. Initialize creates the two entry fields that
 * ValidateFields later reads, so it must run before any login attempt. The normal login button
 * uses the inherited btnLogin_Clicked handler, while the QR handler is overridden here. AutoLogin
 * is invoked only after the finished layout has been handed to the base page.
 */
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Forms;
using NorroTec.Core.Font;
using NorroTec.Base;
using System;
using NorroTec.Core.Base;

namespace NorroTec.Page
{
    public class LoginPage : NorroTec.Core.Page.LoginPage
    {
        #region Construtores

        public LoginPage() : base()
        {

        }

        public LoginPage(ILogin delegateLogin) : base(delegateLogin)
        {

        }
        #endregion
        #region Métodos

        public override void PreInit()
        {
            base.PreInit();
            // Runs after base.PreInit, so the splash image is applied on top of whatever the base
            // pre-initialization set.
            SetBackground("bg_splash.png");
        }

        /// <summary>
        /// Inicialização de componentes.
        /// </summary>
        /// <param name="delegateLogin">Delegate de Login.</param>
        public override void Initialize(ILogin delegateLogin)
        {
            // base.Initialize is not called, so the delegate is stored in the inherited field
            // directly.
            _delegateLogin = delegateLogin;

            Title = AppResource.LoginTitle;

            // Hides the navigation bar for this page; the layout built below fills the whole
            // screen instead.
            NavigationPage.SetHasNavigationBar(this, false);

            StackLayout descriptionLogin = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children = {

                    new Label()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 18,
                        TextColor = Color.White,
                        Text = AppResource.LoginDescription,
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                }
            };

            // entLogin and entPassword are assigned to inherited fields, not locals, because
            // ValidateFields reads them after the user taps a button. The placeholder is black
            // with its alpha multiplied by 0.6, so it is 60% opaque.
            entLogin = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IconAwesome = FontAwesome.FAUser,
                IconAwesomeColor = Color.White,
                IconAwesomeSize = 25,
                TextColor = Color.Black,
                Placeholder = AppResource.Identification,
                PlaceholderColor = Color.Black.MultiplyAlpha(0.6),
                PlaceholderBackgroundColor = Color.White
            };

            // IsPassword masks the typed characters; otherwise this entry mirrors the login entry,
            // with a lock icon.
            entPassword = new EntryView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IconAwesome = FontAwesome.FALock,
                IconAwesomeColor = Color.White,
                IconAwesomeSize = 25,
                TextColor = Color.Black,
                Placeholder = AppResource.Password,
                PlaceholderColor = Color.Black.MultiplyAlpha(0.6),
                PlaceholderBackgroundColor = Color.White,
                IsPassword = true
            };

            // Both buttons share the 275 width also used by the form stack and the info box, so
            // the three line up. White with alpha multiplied by 0.3 gives a translucent fill over
            // the background image.
            var btnLogin = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.White.MultiplyAlpha(0.3),
                Text = AppResource.LoginButton,
                TextColor = Color.White
            };
            // Only this wiring is done here; the handler itself is inherited. Only the QR-code
            // handler is overridden in this class.
            btnLogin.Clicked += btnLogin_Clicked;

            var btnLoginQrCode = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.White.MultiplyAlpha(0.3),
                Text = AppResource.LoginQrCodeButton,
                TextColor = Color.White
            };
            btnLoginQrCode.Clicked += btnLoginQrCode_Clicked;

            // MultiplyAlpha(0) sets alpha to zero, so this group's white background is fully
            // transparent.
            var groupEntry = new StackLayout() {
                Padding = new Thickness(20),
                BackgroundColor = Color.FromHex("#FFFFFF").MultiplyAlpha(0),
                Children = {
                    entLogin,
                    entPassword,
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(0, 10),
                        Children = {
                            btnLogin,
                            btnLoginQrCode
                        },
                    },
                }
            };

            // The outline and background colors are also multiplied to zero alpha, which makes the
            // frame invisible and leaves only its padding and margin as spacing.
            var groupForm = new Frame()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(3),
                Margin = new Thickness(0, 50),
                OutlineColor = Color.FromHex("#99c9c9c9").MultiplyAlpha(0),
                BackgroundColor = Color.FromHex("#99c9c9c9").MultiplyAlpha(0),
                HasShadow = false,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 275,
                    Children = {
                        descriptionLogin,
                        groupEntry
                    }
                }
            };

            // Wraps the content so it can scroll when it is taller than the available height.
            var sl = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(30, 30),
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout()
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        Children =
                        {
                            new Image()
                            {
                                Source = "logo.png"
                            }
                        }
                    },
                    groupForm,
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Orientation = StackOrientation.Vertical,
                        WidthRequest = 275,
                        BackgroundColor = Color.White.MultiplyAlpha(0.2),
                        Margin = new Thickness(20, 10, 20, 40),
                        Padding = new Thickness(20),
                        Spacing = 10,                        
                        Children = 
                        {
                            new Label()
                            {
                                // These notes are literal strings rather than AppResource entries,
                                // unlike the other texts on this page.
                                TextColor = Color.White,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Text = "Se você é um Colaborador Contoso, informe seu CS000000 (letras maiúsculas) nos campos de login e senha."
                            },
                            new Label()
                            {
                                TextColor = Color.White,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Text = "Agora, se você é um Parceiro Contoso, pode utilizar as mesmas informações de login e senha\u00A0do\u00A0Evolua."
                            },
                        }
                    }
                }
            };

            sl.Content = content;

            // Pins the ScrollView at 0,0 and sizes it to the parent's current width and height, so
            // it fills the page as the page resizes.
            var principal = new RelativeLayout();
            principal.Children.Add(sl,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );

            // createLayout installs the finished tree; AutoLogin runs only after the entries and
            // layout exist.
            createLayout(principal);



            AutoLogin();
        }

        protected override string GetPIN()
        {
            // The PIN is taken from Client.Pin.
            return Client.Pin;
        }

        /// <summary>
        /// Valida os campos do formulario.
        /// </summary>
        /// <returns>Retorna verdadeiro quando os campos obrigatórios estão preenchidos.</returns>
        protected override bool ValidateFields()
        {
            // Both icons are cleared first, so a field corrected since the last attempt loses its
            // warning. The two checks are independent, so both empty fields are flagged at once.
            // Example: login "abc" with an empty password marks only the password field and
            // returns false.
            var result = true;

            entLogin.IconRight = 
            entPassword.IconRight = null;

            if (string.IsNullOrEmpty(entLogin.Text))
            {
                entLogin.IconRight = ImageSource.FromFile("ic_attention.png");
                result = false;
            }

            if (string.IsNullOrEmpty(entPassword.Text))
            {
                entPassword.IconRight = ImageSource.FromFile("ic_attention.png");
                result = false;
            }

            return result;
        }

        protected async override void btnLoginQrCode_Clicked(object sender, EventArgs e)
        {
            // async void matches the event handler signature. DependencyService.Get returns the
            // IBarCodeScanner implementation registered for the platform, and its Scan result is
            // passed unchanged to the inherited QrCodeLogin.
            QrCodeLogin(await DependencyService.Get<IBarCodeScanner>().Scan());     
        }

        #endregion
    }
}
