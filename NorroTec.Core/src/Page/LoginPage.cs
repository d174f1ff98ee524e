/*
 * Builds the login screen and runs every route into the app: typed credentials, a scanned QR code,
 * a stored ticket at start-up, and a ticket handed in by the caller. Each route checks a PIN, gets
 * or renews a ticket and checks it against the server. It then stores the ticket and fetches
 * system info and customization, in that order, before OpenMainAsync decides between a password
 * change, an agreements screen or the main page. Server calls run on worker threads through
 * Task.Factory.StartNew and share the page's server value, which ValidatePIN sets. The login
 * routes toggle IsLoading around their work and turn exceptions into alerts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.Page;

public class LoginPage : ContentPageBase, AgreementsPage.IAgreements
{
    /// <summary>
    /// Shared by both GetInstance overloads to decide whether a registered custom instance replaces
    /// a plain LoginPage.
    /// </summary>
    protected static InstancesController<LoginPage> ictrl = new InstancesController<LoginPage>();

    protected ILogin _delegateLogin;

    protected EntryView entLogin;

    protected EntryView entPassword;

    /// <summary>
    /// The ent pin.
    /// </summary>
    EntryView entPIN;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <returns>The instance.</returns>
    public static LoginPage GetInstance()
    {

        if (!ictrl.HasCustom())
        {
            return new LoginPage();
        }
        else
        {
            // Index 0 matches the IoCConstructor(0) number on the parameterless constructor, and
            // no arguments are passed.
            return ictrl.GetInstance(0, null);
        }
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="T:NorroTec.Core.Page.LoginPage"/> class.
	/// </summary>
	[IoCConstructor(0)]
    protected LoginPage(){ }

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	/// <param name="delegateLogin">Delegate login.</param>
	public static LoginPage GetInstance(ILogin delegateLogin)
    {
        if (!ictrl.HasCustom())
        {
            return new LoginPage(delegateLogin);
        }
        else
        {
            // Index 1 matches IoCConstructor(1), so delegateLogin is passed to the one-argument
            // constructor.
            return ictrl.GetInstance(1, new object[] { delegateLogin });
        }
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="T:NorroTec.Core.Page.LoginPage"/> class.
	/// </summary>
	/// <param name="delegateLogin">Delegate login.</param>
	[IoCConstructor(1)]
    protected LoginPage(ILogin delegateLogin)
    {
        // PreInit runs before Initialize, so an override can set page state before the layout is
        // built. The parameterless constructor calls neither, which leaves _delegateLogin unset
        // until Initialize is called.
        PreInit();
        Initialize(delegateLogin);
    }

	/// <summary>
	/// Pres the init.
	/// </summary>
	public virtual void PreInit()
    {
        Title = AppResource.LoginTitle;
    }

	/// <summary>
	/// Initialize the specified delegateLogin.
	/// </summary>
	/// <param name="delegateLogin">Delegate login.</param>
	public virtual void Initialize(ILogin delegateLogin)
    {
        // Hides the navigation bar so the full-screen background and scroll view fill the page.
        // The delegate is stored here because OpenMainAsync later calls ShowMainPage on it.
        NavigationPage.SetHasNavigationBar(this, false);
        _delegateLogin = delegateLogin;

        var layoutDescription = new StackLayout
        {
            Padding = new Thickness(10, 5),
            Children =
            {
                new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 18,
                    Text = AppResource.LoginDescription
                }
            }
        };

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
        // Pressing the return key in the password box starts the same login as the button.
        entPassword.entText.Completed += btnLogin_Clicked;

        entLogin = new EntryView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
            IconLeft = ImageSource.FromFile("ic_user.png"),
            Placeholder = AppResource.Identification
        };
        // A keyboard created with no flags turns off capitalization, spell check and suggestions,
        // so the typed identification is not altered.
        entLogin.entText.Keyboard = Keyboard.Create(KeyboardFlags.None);

        var btnLogin = new Button
        {
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 275,
            Text = AppResource.LoginButton
        };
        btnLogin.Clicked += btnLogin_Clicked;

        var btnResetPassword = new Button
        {
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 275,
            Text = AppResource.LostPassword,
            BackgroundColor = Color.Gray,
            TextColor = Skin.buttonWhiteColor,
            IsVisible = Client.canResetPassword
        };
        btnResetPassword.Clicked += btnResetPassword_Clicked;

        // The order of this list is the on-screen order: identification, password, PIN, then the
        // two buttons.
        var layoutFields = new StackLayout
        {
            Padding = 20,
            BackgroundColor = Color.White,
            Children =
            {
                entLogin,
                entPassword,
                entPIN,
                btnLogin,
                btnResetPassword
            }
        };

        var frame = new Frame
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(3),
            OutlineColor = Color.FromHex("#c9c9c9"),
            BackgroundColor = Color.FromHex("#dddddd"),
            Content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 275,
                Children = {
                    layoutDescription,
                    layoutFields
                }
            }
        };

        var btnLoginQrCode = new Button
        {
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 275,
            BackgroundColor = Color.FromHex("#dddddd"),
            Text = AppResource.LoginQrCodeButton
        };
        btnLoginQrCode.Clicked += btnLoginQrCode_Clicked;

        var btnNewUser = new Button
        {
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 275,
            BackgroundColor = Color.FromHex("#2e5498"),
            TextColor = Skin.buttonWhiteColor,
            Text = AppResource.NewUser,
            IsVisible = Client.canCreateUser
        };
        // Like the reset button, this one is shown only when Client.canCreateUser is true at build
        // time.
        btnNewUser.Clicked += btnNewUser_Clicked;

        var scrollView = new ScrollView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(40, 10),
                Children =
                {
                    new Image()
                    {
                        Source = "logo.png",
                        Margin = new Thickness (0,0,0,40)
                    },
                    frame,
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Vertical,
                        WidthRequest = 275,
                        Padding = new Thickness(0,10,0,0),
                        Children =
                        {
                            btnLoginQrCode,
                            btnNewUser
                        }
                    }
                }
            }
        };

        var img = new Image
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Aspect = Aspect.AspectFill,
            Source = "bg_login.png"
        };

        // Both children are pinned at (0,0) and sized to the parent. The image is added first, so
        // it is drawn behind the scrolling content.
        var relative = new RelativeLayout();
        relative.Children.Add(img,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height)
            );
        
        relative.Children.Add(scrollView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height)
            );

        createLayout(relative);


        // Runs once the layout exists, so the loading state and any alert appear on a built page.
        // AutoLogin is async void, so the constructor does not wait for it.
        AutoLogin();
    }

	/// <summary>
	/// Handles the Clicked event of the btnLogin control.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">The event args.</param>
	protected async void btnLogin_Clicked(object sender, EventArgs e)
    {
        // Authenticate handles its own errors, so nothing is thrown back into the event handler.
        await Authenticate();
    }

	/// <summary>
	/// Handles the Clicked event of the btnResetPassword control.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">The event args.</param>
	protected async void btnResetPassword_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(UserLostPasswordPage.GetInstance());
    }

	/// <summary>
	/// Handles the Clicked event of the btnLoginQrCode control.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">The event args.</param>
	protected virtual async void btnLoginQrCode_Clicked(object sender, EventArgs e)
    {
        var scannerService = DependencyService.Get<IBarCodeScanner>();
        // The scanned text goes straight to QrCodeLogin, which treats a null or empty result as
        // "nothing scanned" and shows no message.
        QrCodeLogin(await scannerService.Scan());
    }

	/// <summary>
	/// Initializes the push notifications.
	/// </summary>
	/// <returns>The push notifications.</returns>
	protected virtual async Task InitializePushNotifications()
    {
        // Any exception in here is swallowed so a push-notification failure never blocks entry to
        // the app.
        try
        {
            // Each guard returns without setting HasBeenInitialized: the feature being off, no app
            // id from the server, or no user data.
            if (!Functionality.ValidateFunctionality(TypeFunctionality.OneSignalPushNotification))
            {
                return;
            }

            // The app id request reads the stored ticket and server, so it needs the
            // authentication saved earlier in the login flow.
            var appId = await TaskPushNotificationAppId();
            if (string.IsNullOrEmpty(appId)){
                return;
            }

            var userData = await UserBusiness.UserDataAsync();
            if(userData == null){
                return;
            }
            
            OneSignal.Default.Initialize(appId);
            await OneSignal.Default.PromptForPushNotificationsWithUserResponse();
            // OneSignal is keyed to the user's id as a string, so notifications can be addressed
            // to this user.
            await OneSignal.Default.SetExternalUserId(userData.UserId.ToString());

            if(Device.RuntimePlatform == "Android")
            {
                OneSignal.Default.NotificationOpened += (result) => {
                    // The null-conditional Count compares as false when additionalData is null, so
                    // the dictionary is read only when it has entries and a "tag" key.
                    if(result.notification.additionalData?.Count > 0 &&
                        result.notification.additionalData.ContainsKey("tag"))
                    {
                        DataPushNotification.Tag = result.notification.additionalData["tag"] as string;
                    }
                };
            }


            // Set only when every step above succeeded.
            DataPushNotification.HasBeenInitialized = true;
        }
        catch { }
    }

	/// <summary>
	/// Opens the main async.
	/// </summary>
	/// <returns>The main async.</returns>
	protected async Task OpenMainAsync()
    {   

        // Awaited before the delegate shows the main page, so OneSignal is set up, or skipped,
        // first.
        await InitializePushNotifications();

        // Zera o definição do Id da API para os novos logins.
        ApiMobile.TrackingId = null;
        TrackAppPage(nameof(LoginPage), null, null, true, true);
        // Throws if _delegateLogin was never set.
        _delegateLogin.ShowMainPage();
    }

	/// <summary>
	/// Opens the max async.
	/// </summary>
	/// <returns>The max async.</returns>
	/// <param name="ticket">Ticket.</param>
	protected virtual async Task OpenMainAsync(string ticket)
	{
        // Valida as datas do usuário de acesso, considerando a data e hora atual do usuário
        if (!await UserBase.GetInstance().IsAccessPeriodValid())
        {
            return;
        }

        // Valida se existe pendencias para o aceite
        var pendencies = await CheckPendencies();

        // Pendencies are fetched before this check, even when CheckPendencies is turned off. They
        // only count when it is on, and a password change takes priority over agreements.
        if (Functionality.ValidateFunctionality(TypeFunctionality.CheckPendencies)
            && pendencies.Contains(TypeLoginPends.ChangePassword))
        {
            await Navigation.PushModalAsync(UserChangePasswordPage.GetInstance());
        }
        else if (Functionality.ValidateFunctionality(TypeFunctionality.Agreements))
        {
            var agreements = await GetAgreements(ticket, server);
            if (agreements != null && agreements.AgreementsShow)
            {
                // Passing this page as the callback means AgreementsAccept continues to
                // OpenMainAsync once the user accepts.
                await Navigation.PushModalAsync(AgreementsPage.GetInstance(agreements.URL, this));
            }
            else{
                await OpenMainAsync();
            }
        }
        else
        {
            await OpenMainAsync();
        }
    }
    
    /// <summary>
    /// Fetches the app customization with the new ticket and persists it through
    /// CustomizationApp.Save.
    /// </summary>
    protected virtual async Task CustomizationAppSave(string ticket)
    {
        var customization = await ConsultCustomizationApp(ticket, server);
        CustomizationApp.Save(customization);
    }

    protected async Task SysInfoData(string ticket)
    {
        // Fetches system info with the given ticket and stores it through a new DataSysInfo.
        var sysInfoData = await ConsultSysInfoData(ticket, server);
        var dataSysInfo = new DataSysInfo();
        dataSysInfo.Save(sysInfoData);
    }

	/// <summary>
	/// Authenticate the user
	/// </summary>
	protected virtual async Task Authenticate()
    {
        // The finally block resets IsLoading whichever branch or exception ends the attempt.
        IsLoading = true;
        try
        {
            // ValidateFields marks every empty field, so the user sees all problems at once. No
            // alert is shown in that case.
            if (ValidateFields())
            {
                // ValidatePIN with the entered PIN must succeed before the server value used by
                // Ticket is relied on.
                if (await ValidatePIN(GetPIN()))
                {
                    var ticket = await Ticket(server);
                    if (!string.IsNullOrEmpty(ticket))
                    {
                        // The raw ticket string is parsed into an Authentication, and from here on
                        // only its Ticket property is used.
                        var authentication = Authentication.ParseByTicket(ticket);
                        // The returned bool is discarded here, unlike in the other login routes.
                        await ValidateTicket(authentication.Ticket, server);
                        var dataAuthentication = new DataAuthentication();
                        // Saved before OpenMainAsync because CheckPendencies and the push app-id
                        // request read the ticket back from DataAuthentication.
                        dataAuthentication.Save(authentication);
                        Settings.AuthenticationToken = authentication.Ticket;
                        await SysInfoData(authentication.Ticket);
                        await CustomizationAppSave(authentication.Ticket);
                        await OpenMainAsync(authentication.Ticket);
                    }
                    else
                    {
                        await DisplayAlert(AppResource.Authentication, AppResource.AuthenticationUserNotFound, AppResource.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                }
            }
        }
        catch (ExceptionBase exc)
        {
            await DisplayAlert(AppResource.Error, exc.Message, AppResource.OK);
        }
        catch (WebException went)
        {
            await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
        }
        catch (Exception exc)
        {
            await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
        }
        finally
        {
            IsLoading = false;
        }
    }

	/// <summary>
	/// Ticket
	/// </summary>
	/// <returns>The ticket.</returns>
	/// <param name="server">Server.</param>
	public virtual async Task<string> Ticket(Server server)
    {
        // The blocking API call runs on a worker task, reading the identification and password
        // boxes from that task.
        var ticket = await Task.Factory.StartNew(() => new ApiAuthentication(server).GetAuthLoginTicket(entLogin.Text, entPassword.Text));
        return ticket;
    }

	/// <summary>
	/// Auto login
	/// </summary>
	protected virtual async void AutoLogin()
    {
        // A pending URL ticket takes priority over a stored login. QrCodeLogin's finally clears
        // IsLoading on that path, because this method returns before its own try.
        IsLoading = true;

        if (!string.IsNullOrEmpty(Settings.URLTicket))
        {
            // Zera o definição do Id da API para os novos logins.
            ApiMobile.TrackingId = null;
            QrCodeLogin(Settings.URLTicket);
            // Cleared after QrCodeLogin starts, so the same URL ticket is not used again on the
            // next page load. QrCodeLogin is async void, so it has only run up to its first await.
            Settings.URLTicket = null;
            return;
        }
        
        try
        {
            var dataAuthentication = new DataAuthentication();
            var authentication = dataAuthentication.GetAuthentication();
            // With no stored ticket, nothing happens apart from the loading toggle and the manual
            // form stays in use.
            if (authentication != null && !string.IsNullOrEmpty(authentication.Ticket))
            {
                // The parameterless ValidatePIN checks the stored PIN and loads the stored server
                // into server for the calls below.
                if(await ValidatePIN())
                {
                    // Renews two hours before expiry, with the duration converted through its
                    // string form. Example: Create 10:00 UTC and Duration 8 renews after 16:00 UTC
                    // (10 + 8 − 2).
                    if (DateTime.UtcNow > authentication.Create.AddHours(double.Parse((authentication.Duration - 2).ToString())))
                    {
                        var ticket = await RenewTicket(authentication.Ticket, server);
                        // Save returns the authentication that is used from here on, so validation
                        // below checks the renewed ticket.
                        authentication = dataAuthentication.Save(Authentication.ParseByTicket(ticket));
                    }

                    if (await ValidateTicket(authentication.Ticket, server))
                    {
                        Settings.AuthenticationToken = authentication.Ticket;
                        await SysInfoData(authentication.Ticket);
                        await CustomizationAppSave(authentication.Ticket);
                        await OpenMainAsync(authentication.Ticket);
                    }
                    else
                    {
                        await DisplayAlert(AppResource.Authentication, AppResource.FailLogin, AppResource.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                }
            }
        }
        catch (ExceptionBase exc)
        {
            await DisplayAlert(AppResource.Connection, exc.Message, AppResource.OK);
        }
        catch (WebException went)
        {
            await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
        }
        catch (Exception exc)
        {
            await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
        }
        finally
        {
            IsLoading = false;
        }
    }

	/// <summary>
	/// Handles the Clicked event of the btnNewUser control.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">The event args.</param>
	protected async void btnNewUser_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(UserRegistrationPage.GetInstance());
    }

	/// <summary>
	/// Qrs the code login.
	/// </summary>
	/// <param name="code">Code.</param>
	protected async void QrCodeLogin(string code)
    {
        IsLoading = true;
        try
        {
            if (!string.IsNullOrEmpty(code))
            {
                // Example: "abcT1||9876" drops "abc" and splits into ["T1", "9876"]. A ticket
                // containing "||" gives three parts and is rejected as invalid.
                var content = code.Substring(3).Split(new string[]{ "||" }, StringSplitOptions.None);
                if (content.Length == 2)
                {
                    var ticket = content[0];
                    var pin = content[1].ToString();
                    // Validar PIN
                    if (await ValidatePIN(pin))
                    {
                        var authentication = Authentication.ParseByTicket(ticket);
                        if(await ValidateTicket(authentication.Ticket, server))
                        {
                            // Unlike AutoLogin there is no two-hour margin. Example: Create 10:00
                            // and Duration 8 rejects the code only after 18:00 UTC.
                            if (DateTime.UtcNow > authentication.Create.AddHours(double.Parse(authentication.Duration.ToString())))
                            {
                                await DisplayAlert(AppResource.Error, AppResource.QrCodeExpired, AppResource.OK);
                                return;
                            }
                            // A valid QR ticket is always swapped for a renewed one, and only the
                            // renewed ticket is stored and used.
                            var ticketRenew = await RenewTicket(authentication.Ticket, server);
                            var dataAuthentication = new DataAuthentication();
                            authentication = dataAuthentication.Save(Authentication.ParseByTicket(ticketRenew));
                            Settings.AuthenticationToken = authentication.Ticket;
                            await SysInfoData(authentication.Ticket);
                            await CustomizationAppSave(authentication.Ticket);
                            await OpenMainAsync(authentication.Ticket);
                        }
                        else
                        {
                            await DisplayAlert(AppResource.Authentication, AppResource.QrCodeInvalid, AppResource.OK);
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResource.Authentication, AppResource.QrCodeInvalid, AppResource.OK);
                }
            }
        }
        catch (ExceptionBase exc)
        {
            await DisplayAlert(AppResource.Error, exc.Message, AppResource.OK);
        }
        catch (WebException went)
        {
            await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
        }
        catch (Exception exc)
        {
            await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
        }
        finally
        {
            IsLoading = false;
        }
    }

	/// <summary>
	/// Autos the login.
	/// </summary>
	/// <param name="pin">Pin.</param>
	/// <param name="ticket">Ticket.</param>
	protected async void AutoLogin(string pin, string ticket)
    {
        IsLoading = true;
        try
        {
            var dataAuthentication = new DataAuthentication();
            // This stored authentication is replaced below by the renewed one before it is used.
            var authentication = dataAuthentication.GetAuthentication();
            if (!string.IsNullOrEmpty(ticket))
            {
                // Validar PIN
                if (await ValidatePIN(pin))
                {
                    // Renews before validating, so the check below applies to the new ticket.
                    var ticketRenew = await RenewTicket(ticket, server);
                    authentication = dataAuthentication.Save(Authentication.ParseByTicket(ticketRenew));
                    if(await ValidateTicket(authentication.Ticket, server))
                    {
                        Settings.AuthenticationToken = authentication.Ticket;
                        await SysInfoData(authentication.Ticket);
                        await CustomizationAppSave(authentication.Ticket);
                        await OpenMainAsync(authentication.Ticket);
                    }
                    else
                    {
                        await DisplayAlert(AppResource.Authentication, AppResource.FailLogin, AppResource.OK);
                    }
                }
                else
                {
                    await DisplayAlert(AppResource.Pin, AppResource.PinNotFound, AppResource.OK);
                }
            }
        }
        catch (ExceptionBase exc)
        {
            await DisplayAlert(AppResource.Connection, exc.Message, AppResource.OK);
        }
        catch (WebException went)
        {
            await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
        }
        catch (Exception exc)
        {
            await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
        }
        finally
        {
            IsLoading = false;
        }
    }

	/// <summary>
	/// Validates the ticket async.
	/// </summary>
	/// <returns>The ticket async.</returns>
	/// <param name="ticket">Ticket.</param>
	/// <param name="server">Server.</param>
	public virtual async Task<bool> ValidateTicket(string ticket, Server server)
    {
        // Runs the server check off the calling thread and returns its bool unchanged.
        return await Task.Factory.StartNew(() => new ApiAuthentication(server).ValidateTicket(ticket));
    }

	/// <summary>
	/// Renews the ticket async.
	/// </summary>
	/// <returns>The ticket async.</returns>
	/// <param name="ticket">Ticket.</param>
	/// <param name="server">Server.</param>
	protected virtual async Task<string> RenewTicket(string ticket, Server server)
    {
        // Returns the raw renewed ticket string, which callers parse with
        // Authentication.ParseByTicket.
        return await Task.Factory.StartNew(() => new ApiAuthentication(server).RenewTicket(ticket));
    }

	/// <summary>
	/// Validates the PIN async.
	/// </summary>
	/// <returns>The PIN async.</returns>
	protected async Task<bool> ValidatePIN()
    {
        // On success it also sets server from DataServer, which RenewTicket, ValidateTicket and
        // the consult methods then receive. On failure server is left as it was.
        return await Task.Factory.StartNew(() => {
            var dataServer = new DataServer();

            var retorno = dataServer.ValidatePIN();
            if(retorno)
            {
                server = dataServer.GetServer();
            }

            return retorno;
        });
    }

	/// <summary>
	/// Consults the customization app async.
	/// </summary>
	/// <returns>The customization app async.</returns>
	/// <param name="ticket">Ticket.</param>
	/// <param name="server">Server.</param>
	protected async Task<Customization> ConsultCustomizationApp(string ticket, Server server)
    {
        return await Task.Factory.StartNew(() => new ApiCustomizationApp(server).GetCustomization(ticket));
    }

	/// <summary>
	/// Consults the sys info data async.
	/// </summary>
	/// <returns>The sys info data async.</returns>
	/// <param name="ticket">Ticket.</param>
	/// <param name="server">Server.</param>
	protected async Task<SysInfoData> ConsultSysInfoData(string ticket, Server server)
    {
        return await Task.Factory.StartNew(() => new ApiSysInfo(server).GetSysInfoData(ticket));
    }

    /// <summary>
    /// Checks the pendencies.
    /// </summary>
    /// <returns>The pendencies.</returns>
    protected async Task<List<TypeLoginPends>> CheckPendencies()
    {
        // Reads the ticket from DataAuthentication rather than taking a parameter, so it must run
        // after the ticket has been saved.
        return await Task.Factory.StartNew(() => new ApiUser(server).CheckPendencies(new DataAuthentication().GetAuthentication().Ticket));
    }

    /// <summary>
    /// Gets the agreements.
    /// </summary>
    /// <returns>The agreements.</returns>
    protected async Task<Agreements> GetAgreements(string ticket, Server server)
    {
        // The caller checks both for null and for AgreementsShow before pushing the agreements
        // page.
        return await Task.Factory.StartNew(() => new ApiUser(server).AgreementsUserMobileShow(ticket));
    }

    /// <summary>
    /// Taskpushes the notification app identifier.
    /// </summary>
    /// <returns>The pushnotification app identifier.</returns>
    protected virtual async Task<string> TaskPushNotificationAppId()
    {
        // Builds its own server from DataServer and reads the stored ticket, independent of the
        // page's server value.
        return await Task.Factory.StartNew(() => new ApiPushNotification(new DataServer().GetServer())
            .GetPushNotificationAppId(new DataAuthentication().GetAuthentication().Ticket));
    }

	/// <summary>
	/// Validates the fields.
	/// </summary>
	/// <returns><c>true</c>, if fields was validateded, <c>false</c> otherwise.</returns>
	protected virtual bool ValidateFields()
    {
        // Warning icons from a previous attempt are cleared first, so only the fields that are
        // still empty are flagged.
        var valid = true;
        entLogin.IconRight = null;
        entPassword.IconRight = null;
        entPIN.IconRight = null;
        
        // The three checks do not stop at the first failure, so every empty field gets a warning
        // icon.
        if (string.IsNullOrEmpty(entLogin.Text))
        {
            entLogin.IconRight = ImageSource.FromFile("ic_attention.png");
            valid = false;
        }

        if (string.IsNullOrEmpty(entPassword.Text))
        {
            entPassword.IconRight = ImageSource.FromFile("ic_attention.png");
            valid = false;
        }

        if (string.IsNullOrEmpty(entPIN.Text))
        {
            entPIN.IconRight = ImageSource.FromFile("ic_attention.png");
            valid = false;
        }
        
        return valid;
    }

    public override bool AllowUseSafeArea()
    {
        return false;
    }

    /// <summary>
    /// Callback from AgreementsPage; goes straight to the main page without repeating the pendency
    /// and agreement checks.
    /// </summary>
    public async void AgreementsAccept()
    {
        await OpenMainAsync();
    }

    /// <summary>
    /// Gets the PIN.
    /// </summary>
    /// <returns>The Number PIN.</returns>
    protected virtual string GetPIN()
    {
        // Virtual so a subclass can take the PIN from somewhere else. Authenticate passes whatever
        // this returns to ValidatePIN.
        return entPIN.Text;
    }
}
