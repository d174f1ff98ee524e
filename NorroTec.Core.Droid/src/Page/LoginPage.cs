/*
 * Builds a login screen and signs the user in by one of several routes: typed login, password and
 * PIN; a scanned or linked QR code that carries a ticket and a PIN; a ticket already stored on the
 * device; or a PIN and ticket passed in by a caller. Each route checks the PIN, obtains, validates
 * or renews a ticket through ApiAuthentication and saves it. It then fetches system info and
 * customization, stores the token in Settings, registers for cloud messaging and calls
 * OpenMain(ticket). OpenMain(ticket) checks the access period, pending password changes and
 * agreements before handing over to the ILogin delegate. Blocking API and database calls run
 * inside Task.Factory.StartNew so the UI thread stays free, and each route raises IsLoading and
 * turns exceptions into alerts.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.PushNotificationApp;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Also implements AgreementsPage.IAgreements, so it can pass itself to AgreementsPage and be
    /// called back through AgreementsAccept once the user accepts.
    /// </summary>
    public class LoginPage : ContentPageBase, AgreementsPage.IAgreements
	{
        #region Fields

        /// <summary>
        /// Delegate responsible for handling events triggered after login
        /// </summary>
        protected ILogin _delegateLogin;

        /// <summary>
        /// Saves login information
        /// </summary>
        protected EntryView entLogin;

        /// <summary>
        /// Saves login password information
        /// </summary>
        protected EntryView entPassword;

        /// <summary>
        /// Saves the PIN filled in
        /// </summary>
        private EntryView entPIN;

        /// <summary>
        /// Controls custom instances of this page
        /// </summary>
        protected static InstancesController<LoginPage> ictrl = new InstancesController<LoginPage>();
        #endregion

        #region Constructor
        /// <summary>
        /// Returns a custom registered page when ictrl has one, built with constructor index 0 and
        /// no arguments; otherwise it returns a plain LoginPage.
        /// </summary>
        public static LoginPage GetInstance()
        {
            // The index passed to ictrl.GetInstance matches the number in the IoCConstructor
            // attribute of the constructor with the same parameter list.
            if (ictrl.HasCustom())
                return ictrl.GetInstance(0, null);
            else
                return new LoginPage();
        }

        /// <summary>
        /// This parameterless constructor neither calls PreInit nor Initialize, so it builds no
        /// layout and sets no delegate.
        /// </summary>
        [IoCConstructor(0)]
        protected LoginPage()
        {
        }

        /// <summary>
        /// Same selection as the parameterless overload, but with index 1 and the delegate passed
        /// as the single constructor argument.
        /// </summary>
        public static LoginPage GetInstance(ILogin delegateLogin)
        {
            if (ictrl.HasCustom())
                return ictrl.GetInstance(1, new object[] { delegateLogin });
            else
                return new LoginPage(delegateLogin);
        }

        /// <summary>
        /// Sets the title first, then builds the layout; Initialize ends by starting the automatic
        /// login.
        /// </summary>
        [IoCConstructor(1)]
        protected LoginPage(ILogin delegateLogin)
        {
            // PreInit runs before Initialize, so an override can change the title or other state
            // before the layout is built.
            PreInit();
            Initialize(delegateLogin);
        }

        /// <summary>
        /// Before start. Can override.
        /// </summary>
        public virtual void PreInit()
		{
			Title = AppResource.LoginTitle;
		}

        /// <summary>
        /// Initialize values
        /// </summary>
        /// <param name="delegateLogin">delegate login</param>
        public virtual void Initialize(ILogin delegateLogin)
        {
            // Hides the navigation bar; the page shows its own logo and background image instead.
            NavigationPage.SetHasNavigationBar(this, false);

            // Kept for OpenMain(), which calls ShowMainPage on it once every check has passed.
            _delegateLogin = delegateLogin;

            // Top block inside the grey frame, holding only the description label.
            StackLayout layoutFields = new StackLayout
            { Padding = new Thickness(10, 5) };
            layoutFields.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 18,
                Text = AppResource.LoginDescription
            });
            // Second reference to the same layout object; it is added to the frame's stack further
            // down.
            StackLayout stackLayout2 = layoutFields;

            // PIN entry; ValidateFields flags it when empty, and Authenticate passes its text to
            // ValidatePIN.
            entPIN = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IconLeft = ImageSource.FromFile("ic_computer.png"),
                Placeholder = AppResource.Pin
            };
           

            entPassword = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IconLeft = ImageSource.FromFile("ic_lock.png"),
                Placeholder = AppResource.Password,
                IsPassword = true
            };
            // Pressing the keyboard's completion key in the password field runs the same handler
            // as the login button.
            entPassword.entText.Completed += btnLogin_Clicked;

            entLogin = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IconLeft = ImageSource.FromFile("ic_user.png"),
                Placeholder = AppResource.Identification
            };
            // Creates a keyboard with no flags set, so capitalization, spell check and suggestions
            // are not turned on for the identification field.
            entLogin.entText.Keyboard = Keyboard.Create(KeyboardFlags.None);


            // Main login button; Clicked runs Authenticate through btnLogin_Clicked.
            Button btnLogin = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                Text = AppResource.LoginButton,
            };
            btnLogin.Clicked += btnLogin_Clicked;

            // Shown only when Client.canResetPassword is true; it opens the lost-password page.
            Button btnResetPassword = new Button()
            {
                BackgroundColor = Color.Gray,
                TextColor = Skin.buttonWhiteColor,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                Text = AppResource.LostPassword,
                IsVisible = Client.canResetPassword
            };
            btnResetPassword.Clicked += btnResetPassword_Clicked;

            // White inner block with the entries in the order login, password, PIN, followed by
            // the two buttons.
            StackLayout layoutParent = new StackLayout()
            {
                Padding = new Thickness(20),
                BackgroundColor = Color.White
            };
            layoutParent.Children.Add(entLogin);
            layoutParent.Children.Add(entPassword);
            layoutParent.Children.Add(entPIN);
            layoutParent.Children.Add(btnLogin);
            layoutParent.Children.Add(btnResetPassword);

            // Grey outlined frame that wraps the description block and the white entries block.
            Frame frameEntries = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(3),
                OutlineColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#dddddd"),
            };
            StackLayout layoutFrameEntries = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 275
            };
            layoutFrameEntries.Children.Add(stackLayout2);
            layoutFrameEntries.Children.Add(layoutParent);
            frameEntries.Content = layoutFrameEntries;

            // Starts a scan and passes the result to QrCodeLogin.
            Button btnLoginQrCode = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.FromHex("#dddddd"),
                Text = AppResource.LoginQrCodeButton
            };
            btnLoginQrCode.Clicked += btnLoginQrCode_Clicked;

            // Shown only when Client.canCreateUser is true; it opens the registration page.
            Button btnNewUser = new Button()
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 275,
                BackgroundColor = Color.FromHex("#2e5498"),
                TextColor = Skin.buttonWhiteColor,
                Text = AppResource.NewUser,
                IsVisible = Client.canCreateUser
            };
            btnNewUser.Clicked += btnNewUser_Clicked;

            // Scroll view holding the logo, the frame and the extra buttons, so the content can
            // still be reached when it is taller than the screen.
            var scrollLayout = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var stackContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(40, 10)
            };
            // Content order from top to bottom: logo, entries frame, then the QR code and new user
            // buttons in their own stack.
            stackContent.Children.Add(new Image { Source = "logo.png" });
            stackContent.Children.Add(frameEntries);
            stackContent.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                WidthRequest = 275,
                Padding = new Thickness(0, 10, 0, 0),
                Children = { btnLoginQrCode, btnNewUser },
            });

            scrollLayout.Content = stackContent;

            // AspectFill covers the whole area and crops the image where its ratio differs from
            // the screen's.
            var img = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                Source = "bg_login.png"
            };

            // The background image and the scroll view both fill the parent at origin (0, 0). The
            // image is added first, so it sits behind the scroll view.
            RelativeLayout layout = new RelativeLayout();
            layout.Children.Add(img,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));
            layout.Children.Add(scrollLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

            // Hands the finished layout to createLayout, which places it on the page.
            createLayout(layout);

            // Runs last, after every control exists. The call is async void and is not awaited, so
            // construction finishes while the automatic login is still running.
            AutoLogin();
        }
        #endregion
        #region Method events
        /// <summary>
        /// Authenticates and, if successful, redirects to the main page
        /// </summary>
        /// <seealso cref="Authenticate()"/>
        protected async void btnLogin_Clicked(object sender, EventArgs e)
        {
            // Authenticate catches its own exceptions, so nothing escapes this async void handler.
            await Authenticate();
        }

        /// <summary>
        /// Forward to request new password
        /// </summary>
        protected async void btnResetPassword_Clicked(object sender, EventArgs e)
        {
            // PushAsync adds the page to the navigation stack, so the user can go back to the
            // login page.
            await Navigation.PushAsync(UserLostPasswordPage.GetInstance());
        }

        /// <summary>
        /// Scans for QR Code and authenticate
        /// <seealso cref="QrCodeLogin(string)"/>
        /// </summary>
        protected virtual async void btnLoginQrCode_Clicked(object sender, EventArgs e)
        {
            // The scanner comes from the platform's DependencyService registration. A null or
            // empty result makes QrCodeLogin do nothing beyond toggling IsLoading.
            string result = await DependencyService.Get<IBarCodeScanner>().Scan();
            QrCodeLogin(result);
        }

        /// <summary>
        /// Opens main page
        /// </summary>
        protected void OpenMain()
        {
            // Clears the tracking id before the page view is tracked and the main page is shown.
            ApiMobile.TrackingId = null;

            TrackAppPage("LoginPage", null, null, true, true);

            // Final step of every successful login, reached either directly from OpenMain(ticket)
            // or through AgreementsAccept.
            _delegateLogin.ShowMainPage();
        }

        /// <summary>
        /// Checks the access period, pendencies and agreements, then opens the main page
        /// </summary>
        protected virtual async void OpenMain(string ticket)
        {
            // Raised again here because callers such as Authenticate do not await this async void
            // method and reset IsLoading in their own finally blocks.
            IsLoading = true;

            // If the access period is not valid, nothing is shown and the user stays on the login
            // page with IsLoading cleared.
            try
            {
                UserBase userBase = UserBase.GetInstance();
                // CheckPendencies reads the ticket stored through DataAuthentication rather than
                // the ticket argument, so authentication must already be saved when this runs;
                // every caller saves it first.
                if (await userBase.IsAccessPeriodValid())
                {
                    // Check Pendencies
                    List<TypeLoginPends> validationsLoginPend = await CheckPendencies();
                    // Pendencies are fetched before the functionality flag is checked. Only a
                    // ChangePassword entry stops the flow, and it then opens the change-password
                    // page modally instead of the main page.
                    if (Functionality.ValidateFunctionality(TypeFunctionality.CheckPendencies)
                    && (validationsLoginPend.Contains(TypeLoginPends.ChangePassword))) //If any validation is not fulfilled
                    {
                        await Navigation.PushModalAsync(UserChangePasswordPage.GetInstance());
                        return;
                    }

                    // If consider agreement
                    if (Functionality.ValidateFunctionality(TypeFunctionality.Agreements))
                    {
                        // Call webservice for view agreements
                        Agreements agreements = await GetAgreements(ticket, server);

                        // If server set agreement for that user
                        if (agreements != null && agreements.AgreementsShow == true)
                        {
                            // Passes this page as the callback, so accepting the agreement reaches
                            // AgreementsAccept and then OpenMain(). The return stops the main page
                            // from opening underneath the modal.
                            await Navigation.PushModalAsync(AgreementsPage.GetInstance(agreements.URL, this));
                            return;
                        }

                        // Open main page
                        OpenMain();
                    }
                    // If not consider agreement
                    else
                        // Open main page
                        OpenMain();
                }
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase messages are shown as they are; web failures and any other
                // exception get fixed resource texts.
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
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
                // Runs on every exit, including the early returns after a modal page is pushed.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Consult the customizations of the application
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        protected virtual async Task CustomizationAppSave(string ticket)
        {
            // Request API
            Customization customization = await ConsultCustomizationApp(ticket, server);

            // Stores whatever the API returned through CustomizationApp.Save; null handling is
            // left to that method.
            CustomizationApp.Save(customization);
        }

        /// <summary>
        /// Consult and save the system information
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        protected async Task SysInfoData(string ticket)
        {
            // Request API
            SysInfoData infoData = await ConsultSysInfoData(ticket, server);
            // Persists the system info locally through DataSysInfo once the API call finishes.
            DataSysInfo ds = new DataSysInfo();
            ds.Save(infoData);
        }

        /// <summary>
        /// Authenticates user and redirects to the main screen
        /// </summary>
        protected virtual async Task Authenticate()
        {
            // Covers the whole sequence from field validation to the hand-off to OpenMain(ticket).
            IsLoading = true;

            // Order matters here: fields, then PIN, then ticket. Authentication is saved before
            // OpenMain(ticket) because CheckPendencies reads the stored ticket.
            try
            {
                // When any field is empty, ValidateFields marks it with an icon and no alert is
                // shown.
                if (ValidateFields())
                {
                    // If PIN exists
                    if (await ValidatePIN(entPIN.Text))
                    {
                        // A null or empty ticket from the login and password request is treated as
                        // an unknown user rather than as an error.
                        string dataTicket = await Ticket(server);
                        if (!string.IsNullOrEmpty(dataTicket))
                        {
                            // Convert ticket to authentication
                            Authentication authentication = Authentication.ParseByTicket(dataTicket);

                            // Validate token
                            await ValidateTicket(authentication.Ticket, server);

                            // Save authentication in database
                            DataAuthentication dataAuthentication = new DataAuthentication();
                            // Authentication is stored before the info and customization calls, so
                            // any later failure leaves the new ticket on the device.
                            dataAuthentication.Save(authentication);
                            
                            // Save data info
                            await SysInfoData(authentication.Ticket);
                            
                            // Save customization
                            await CustomizationAppSave(authentication.Ticket);

                            // The token is set only after system info and customization are saved;
                            // an exception in either skips this and all later steps.
                            Settings.AuthenticationToken = authentication.Ticket;

                            // Registration runs before OpenMain(ticket), so it happens even when
                            // that method later stops at pendencies or agreements.
                            NotificationCloudMessaging.SendRegister();

                            // Not awaited because OpenMain(ticket) is async void; it handles its
                            // own errors and loading state.
                            OpenMain(authentication.Ticket);
                        }
                        else
                            await DisplayAlert(AppResource.Authentication, AppResource.AuthenticationUserNotFound, AppResource.OK);
                    }
                    else
                        await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                } // Else fields is not valid
            }
            catch (ExceptionBase ex)
            {
                // Catch clauses go from specific to general, so WebException and other exceptions
                // never hide an ExceptionBase message.
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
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
                // Clears the loading state here even while OpenMain(ticket) may still be running,
                // which is why that method raises it again itself.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Request API, to consult a token
        /// </summary>
        /// <param name="server">login and password request</param>
        /// <returns>token</returns>
        public virtual async Task<string> Ticket(Server server)
        {
            // Runs the synchronous API call on a task so the UI thread is not blocked while
            // waiting. The entry texts are read inside that task.
            string ticket = await Task<string>.Factory.StartNew(() =>
            {
                ApiAuthentication apiAuthentication = new ApiAuthentication(server);

                // The login and password are read at call time, so this method depends on the
                // entries built in Initialize.
                return apiAuthentication.GetAuthLoginTicket(entLogin.Text, entPassword.Text);
            });

            return ticket;
        }

        /// <summary>
        /// Performs an automatic login
        /// <seealso cref="AutoLogin(string, string)"/>
        /// </summary>
        protected virtual async void AutoLogin()
        {
            // The URL branch has no finally of its own; QrCodeLogin's finally clears IsLoading on
            // that path.
            IsLoading = true;
            // A ticket link saved in Settings.URLTicket takes priority over any stored
            // authentication.
            if (!string.IsNullOrEmpty(Settings.URLTicket))
            {
                // Cleared before the QR code login starts, the same reset that OpenMain() does
                // before tracking.
                ApiMobile.TrackingId = null;

                // QrCodeLogin is async void and not awaited, so the setting below is cleared as
                // soon as the login starts, not after it ends.
                QrCodeLogin(Settings.URLTicket);

                // Set to replay link
                Settings.URLTicket = null;
            }
            else
            {
                // When no stored authentication exists or its ticket is empty, this method does
                // nothing visible.
                try
                {
                    DataAuthentication dataAuthentication = new DataAuthentication();
                    // Reads the authentication saved by an earlier login on this device.
                    Authentication authentication = dataAuthentication.GetAuthentication();

                    // If exists authentication in database
                    if (authentication != null &&
                        (!string.IsNullOrEmpty(authentication.Ticket)))
                    {
                        // If pin is found
                        if (await ValidatePIN())
                        {
                            // Check validity of the session
                            if (DateTime.UtcNow > authentication.Create.AddHours(double.Parse((authentication.Duration - 2).ToString())))
                            {
                                // Renews the token
                                string newTicket = await RenewTicket(authentication.Ticket, server);

                                // Replaces the local object with the one returned by Save, so the
                                // checks below use the renewed ticket.
                                authentication = dataAuthentication.Save(Authentication.ParseByTicket(newTicket));
                            }

                            // A ticket the server rejects ends automatic login with an alert, and
                            // the user has to sign in manually.
                            if (await ValidateTicket(authentication.Ticket, server))
                            {
                                // Save data info
                                await SysInfoData(authentication.Ticket);

                                // Save customization
                                await CustomizationAppSave(authentication.Ticket);

                                Settings.AuthenticationToken = authentication.Ticket;

                                NotificationCloudMessaging.SendRegister();

                                OpenMain(authentication.Ticket);
                            }
                            else
                                // Automatic login setting access method by user and password
                                await DisplayAlert(AppResource.Authentication, AppResource.FailLogin, AppResource.OK);
                        } // Else not found pin
                        else
                            await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                    }
                }
                catch (ExceptionBase ex)
                {
                    // ExceptionBase messages appear under the connection title on this path,
                    // unlike in Authenticate.
                    await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
                }
                catch (System.Net.WebException)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception )
                {
                    await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
                }
                finally
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Opens the registration page on the navigation stack; the button is visible only when
        /// Client.canCreateUser is true.
        /// </summary>
        protected async void btnNewUser_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(UserRegistrationPage.GetInstance());
        }

        /// <summary>
        /// Log in when scan barcode
        /// </summary>
        protected async void QrCodeLogin(string code)
        {
            // Also called from AutoLogin for a saved link, which relies on this finally to clear
            // IsLoading.
            IsLoading = true;
            try
            {
                // A null or empty code falls straight through to the finally with no alert.
                if (!string.IsNullOrEmpty(code))
                {
                    // The first three characters are dropped before splitting on "||". A code
                    // shorter than three characters throws from Substring and ends in the generic
                    // error alert.
                    string[] split = code.Substring(3).Split(new string[] { "||" }, StringSplitOptions.None);
                    // Exactly two parts are required: the ticket followed by the PIN. A remainder
                    // such as "T||P" gives ticket "T" and PIN "P"; zero or three separators give
                    // the invalid-code alert.
                    if (split.Length == 2)
                    {
                        string ticket = split[0];
                        string pin = split[1];

                        #region Validation Pin
                        // If PIN exists
                        if (await ValidatePIN(pin))
                        {
                            // The ticket text from the code is parsed here, and its creation time
                            // and duration drive the expiry check below.
                            Authentication authentication = Authentication.ParseByTicket(ticket);

                            // Validate ticket
                            if (await ValidateTicket(authentication.Ticket, server))
                            {
                                // Check validity of the session
                                if (DateTime.UtcNow > authentication.Create.AddHours(double.Parse(authentication.Duration.ToString())))
                                {
                                    await DisplayAlert(AppResource.Error, AppResource.QrCodeExpired, AppResource.OK);
                                    return;
                                }
                                else
                                {
                                    // Renews the token
                                    string newTicket = await RenewTicket(authentication.Ticket, server);

                                    DataAuthentication dataAuthentication = new DataAuthentication();
                                    authentication = dataAuthentication.Save(Authentication.ParseByTicket(newTicket));
                                }

                                // Save data info
                                await SysInfoData(authentication.Ticket);

                                // Save customization
                                await CustomizationAppSave(authentication.Ticket);

                                // The remaining steps match Authenticate: info, customization,
                                // token, messaging registration, then OpenMain(ticket).
                                Settings.AuthenticationToken = authentication.Ticket;

                                NotificationCloudMessaging.SendRegister();

                                OpenMain(authentication.Ticket);
                            }
                            else
                                // Automatic login setting access method by user and password
                                await DisplayAlert(AppResource.Authentication, AppResource.QrCodeInvalid, AppResource.OK);
                        } // Else not found pin
                        else
                            await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                        #endregion
                    }
                    else
                        await DisplayAlert(AppResource.Authentication, AppResource.QrCodeInvalid, AppResource.OK);
                }
            }
            catch (ExceptionBase ex)
            {
                // Exceptions here include parse and Substring failures, which fall to the generic
                // message in the last catch.
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception )
            {
                await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Performs an automatic login
        /// <param name="pin">PIN that identifies the server</param>
        /// <param name="ticket">Session ticket to renew</param>
        /// </summary>
        protected async void AutoLogin(string pin, string ticket)
        {
            IsLoading = true;

            try
            {
                DataAuthentication dataAuthentication = new DataAuthentication();
                // The stored value is read but then replaced by the renewed authentication at each
                // successful path.
                Authentication authentication = dataAuthentication.GetAuthentication();

                if (!string.IsNullOrEmpty(ticket))
                {
                    #region Validation Pin
                    // If PIN exists
                    if (await ValidatePIN(pin))
                    {
                        // Renews the token
                        string newTicket = await RenewTicket(ticket, server);

                        authentication = dataAuthentication.Save(Authentication.ParseByTicket(newTicket));

                        if (await ValidateTicket(authentication.Ticket, server))
                        {
                            // Save data info
                            await SysInfoData(authentication.Ticket);

                            // Save customization
                            await CustomizationAppSave(authentication.Ticket);

                            Settings.AuthenticationToken = authentication.Ticket;

                            NotificationCloudMessaging.SendRegister();

                            // Same closing sequence as the other login paths; OpenMain(ticket)
                            // runs on its own and reports its own errors.
                            OpenMain(authentication.Ticket);
                        }
                        else
                            // Automatic login setting access method by user and password
                            await DisplayAlert(AppResource.Authentication, AppResource.FailLogin, AppResource.OK);
                    } // Else not found pin
                    else
                        await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                    #endregion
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

        /// <summary>
        /// Check token with API, verifying it is valid
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns>true == valid token || false == invalid token</returns>
        public virtual async Task<bool> ValidateTicket(string ticket, Server server)
        {
            // Wraps the synchronous API check in a task and returns its boolean result. Exceptions
            // from the API surface at the caller's await.
            bool status = await Task<bool>.Factory.StartNew(() =>
            {
                ApiAuthentication apiAuthentication = new ApiAuthentication(server);

                return apiAuthentication.ValidateTicket(ticket);
            });

            return status;
        }

        /// <summary>
        /// Renews the session token
        /// </summary>
        protected virtual async Task<string> RenewTicket(string ticket, Server server)
        {
            // Returns the new ticket text, which callers parse with Authentication.ParseByTicket
            // and then save.
            string newTicket = await Task<string>.Factory.StartNew(() =>
            {
                ApiAuthentication apiAuthentication = new ApiAuthentication(server);

                return apiAuthentication.RenewTicket(ticket);
            });

            return newTicket;
        }

        /// <summary>
        /// Check if a PIN exists and, if so, loads its server
        /// </summary>
        protected async Task<bool> ValidatePIN()
        {
            // Checks for a stored PIN and, only when one exists, loads its server into the page's
            // server member. That assignment happens on the task's thread before the result
            // returns.
            bool pin = await Task<bool>.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                bool result = dataServer.ValidatePIN();
                if (result)
                    server = dataServer.GetServer();
                return result;
            });
            return pin;
        }

        /// <summary>
        /// Consult the customizations of the application
        /// </summary>
        protected async Task<Customization> ConsultCustomizationApp(string ticket, Server server)
        {
            // Fetches customization for the given ticket on a task; CustomizationAppSave awaits it
            // and saves the result.
            Customization customization = await Task<Customization>.Factory.StartNew(() =>
            {
                ApiCustomizationApp apiCustomizationApp = new ApiCustomizationApp(server);

                return apiCustomizationApp.GetCustomization(ticket);
            });
            return customization;
        }

        /// <summary>
        /// Consult the system information
        /// </summary>
        protected async Task<SysInfoData> ConsultSysInfoData(string ticket, Server server)
        {
            // Fetches system info for the given ticket on a task; SysInfoData awaits it and saves
            // the result.
            SysInfoData infoData = await Task<SysInfoData>.Factory.StartNew(() =>
            {
                ApiSysInfo apiCustomizationApp = new ApiSysInfo(server);

                return apiCustomizationApp.GetSysInfoData(ticket);
            });

            return infoData;
        }

        /// <summary>
        /// Register push notification
        /// </summary>
        protected async Task RegisterPushNotification()
        {
            // Runs PushNotificationService.Registration on a task. The login paths shown here call
            // NotificationCloudMessaging.SendRegister instead.
            await Task.Factory.StartNew(() =>
            {
                PushNotificationService pushNotificationService = new PushNotificationService();
                pushNotificationService.Registration();
            });
        }

        /// <summary>
        /// Check for login and password change or unused user
        /// </summary>
        /// <returns>A list with the reasons for not checking certain conditions</returns>
        protected async Task<List<TypeLoginPends>> CheckPendencies()
        {
            // Uses the ticket stored through DataAuthentication rather than a parameter, so an
            // authentication must already be saved before this is called.
            return await Task<List<TypeLoginPends>>.Factory.StartNew(() =>
            {
                ApiUser apiUser = new ApiUser(server);
                DataAuthentication dataAuthentication = new DataAuthentication();

                return apiUser.CheckPendencies(dataAuthentication.GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Call api to get agreements
        /// </summary>
        protected async Task<Agreements> GetAgreements(string ticket, Server server)
        {
            // Returns the agreement settings for the ticket; OpenMain(ticket) shows AgreementsPage
            // only when the result is not null and AgreementsShow is true.
            return await Task<Agreements>.Factory.StartNew(() =>
            {
                ApiUser apiUser = new ApiUser(server);

                return (apiUser.AgreementsUserMobileShow(ticket));
            });
        }

        /// <summary>
        /// Checks that the filled fields are valid
        /// </summary>
        /// <returns></returns>
        protected virtual bool ValidateFields()
        {
            // Each field is checked without returning early, so every empty field is marked in one
            // pass. For example, a filled login with empty password and PIN marks two fields and
            // returns false.
            bool valid = true;

            // Cleans input messages
            entLogin.IconRight = entPassword.IconRight = entPIN.IconRight = null;

            // Validates the login is filled
            if (string.IsNullOrEmpty(entLogin.Text))
            {
                entLogin.IconRight = ImageSource.FromFile("ic_attention.png");
                valid = false;
            }

            // Validates the password is filled
            if (string.IsNullOrEmpty(entPassword.Text))
            {
                entPassword.IconRight = ImageSource.FromFile("ic_attention.png");
                valid = false;
            }

            // Validates if the PIN is valid
            if (string.IsNullOrEmpty(entPIN.Text))
            {
                entPIN.IconRight = ImageSource.FromFile("ic_attention.png");
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Answers false to the base page's safe-area query, so this page does not ask for
        /// safe-area handling.
        /// </summary>
        public override bool AllowUseSafeArea()
        {
            return false;
        }

        /// <summary>
        /// Called by AgreementsPage after the user accepts, and finishes the login through
        /// OpenMain().
        /// </summary>
        public void AgreementsAccept()
        {
            OpenMain();
        }

        #endregion
    }
}
