/*
 * Builds and runs a sign-up form for a new user. The constructor calls PreInit to set the title
 * and icon, then Initialize, which creates every input, fills the pickers and stacks them in a
 * scrolling, framed panel over a background image, then wires the Save and Cancel buttons. Tapping
 * Save runs ValidateFields, which marks each missing or inconsistent input and shows an alert.
 * Only when it passes does BtnSave_Clicked copy the inputs into a UserMobile, await ValidatePIN on
 * the PIN text and send the user through ApiUser. The input controls are shared fields set in
 * Initialize and read later by validation and save, so Initialize must run before either.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Utils;
using NorroTec.Core.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Static members such as TitlePage and the icon names hide the base ones with new, and a
    /// static ictrl decides whether GetInstance builds this class or hands back another instance.
    /// </summary>
    public class UserRegistrationPage : ContentPageBase
    {
        #region Attributes
        /// <summary>
        /// The input controls are protected fields that stay null until Initialize assigns them.
        /// ValidateFields and BtnSave_Clicked read every one, so a subclass that overrides
        /// Initialize must still create all of them or override those methods too.
        /// </summary>
        protected EntryView entFullName;

        protected EntryView entEmail;

        protected EntryView entUserName;

        protected EntryView entPassword;

        protected EntryView entPasswordConfirm;
        /// <summary>
        /// Pickers hold fixed item lists filled in Initialize. An unselected picker has
        /// SelectedIndex -1, which ValidateFields treats as missing.
        /// </summary>
        protected PickerView pkrGender;
        protected DatePickerView pkrBirthDate;
        protected PickerView pkrState;
        protected EntryView entCity;

        /// <summary>
        /// The CEP is entered through EntryView.MaskCEP and saved as typed, unlike the phone, which
        /// is passed through StringUtils.getOnlyNumbers first.
        /// </summary>
        protected EntryView entCEP;
        protected EntryView entAddress;
        protected EntryView entAreaCode;
        protected EntryView entPhone;
        protected PickerView pkrEducationDegree;
        /// <summary>
        /// The PIN is required by ValidateFields and passed to ValidatePIN before the account is
        /// created.
        /// </summary>
        protected EntryView entPIN;

        /// <summary>
        /// Hides the base static with new. Because it is static, PreInit and the alerts in
        /// BtnSave_Clicked always read this class's value, so a subclass that declares its own
        /// TitlePage must also override PreInit for the page title to change.
        /// </summary>
        public static new string TitlePage
        {
            get
            {
                return AppResource.NewUser;
            }
        }

        /// <summary>
        /// Passes a light and a dark file name to Base.Utility.GetResourceNavigationBar, which
        /// returns the name to use; PreInit casts that string to FileImageSource for Icon.
        /// </summary>
        public static new string IconNamePage
        {
            get
            {
                return Base.Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png");
            }
        }

        /// <summary>
        /// Returns the light file name directly, with no helper choosing between the two variants.
        /// </summary>
        public static new string IconNameMenu
        {
            get
            {
                return "ic_help_light.png";
            }
        }

        public static new string IconNameHome
        {
            get
            {
                // Uses the same light and dark pair as IconNamePage, but
                // Base.Utility.GetResourceHome picks between them.
                return Base.Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png");
            }
        }
        #endregion

        #region Controller Dependency
        /// <summary>
        /// Shared by every page of this type because it is static; GetInstance asks it whether a
        /// custom instance exists.
        /// </summary>
        private static InstancesController<UserRegistrationPage> ictrl = new InstancesController<UserRegistrationPage>();

        /// <summary>
        /// Builds a plain UserRegistrationPage unless ictrl.HasCustom reports otherwise, in which
        /// case ictrl.GetInstance supplies the page. Callers outside subclasses must come through
        /// here, since the constructor is protected.
        /// </summary>
        public static UserRegistrationPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new UserRegistrationPage();
            }
            return ictrl.GetInstance();
        }
        #endregion

        #region Page life cycle
        /// <summary>
        /// PreInit and Initialize are virtual and called from this constructor, so a subclass
        /// override runs before that subclass's own constructor body and must not rely on fields
        /// set there.
        /// </summary>
        [IoCConstructor]
        protected UserRegistrationPage()
        {
            #region Pre Init
            PreInit();
            #endregion

            #region Initialize
            Initialize();
            #endregion

            // Runs only after the whole layout exists. The name is a fixed string, so subclasses
            // built through this constructor report under the same name.
            TrackAppPage("UserRegistrationPage");
        }

        public virtual void PreInit()
        {
            Title = TitlePage;
            Icon = (FileImageSource)IconNamePage;
            BackHome = true;
        }

        public virtual void Initialize()
        {
            // The system navigation bar is hidden, so the label in layoutTitlePage is the only
            // title drawn on screen; Title is still set in PreInit.
            NavigationPage.SetHasNavigationBar(this, false);

            var layoutTitlePage = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 18,
                        Text = AppResource.NewUser
                    }
                }
            };

            var labelFullName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.FullName
            };

            // Each input follows its label. The pairs are built here, but the Children list of the
            // scroll view sets their on-screen order, not the order of these statements.
            entFullName = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text
            };

            var labelEmail = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.Email
            };

            entEmail = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Email,
            };

            var labelUserName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.UserName
            };

            entUserName = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text
            };

            var labelPassword = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.Password
            };

            // IsPassword hides the typed characters. ValidateFields compares this text with
            // entPasswordConfirm and flags both fields on any difference.
            entPassword = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                IsPassword = true,
            };

            var labelPasswordConfirm = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.PasswordConfirm
            };

            entPasswordConfirm = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                IsPassword = true,
            };

            var labelBirthDate = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.BirthDate
            };

            pkrBirthDate = new DatePickerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Skin.labelBlackColor
            };
            // Sets only the display format of the inner picker, so 5 March 1990 shows as
            // 05/03/1990. BtnSave_Clicked reads pkr.Date as a DateTime, not this text.
            pkrBirthDate.pkr.Format = "dd/MM/yyyy";

            var labelGender = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.Gender
            };

            pkrGender = new PickerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Skin.labelBlackColor
            };
            // Index 0 is Male and 1 is Female. The chosen item's localized text from AppResource
            // is stored in user.Gender, so the value sent depends on the app language.
            pkrGender.pkr.Items.Add(AppResource.Male);
            pkrGender.pkr.Items.Add(AppResource.Female);

            var labelState = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.State
            };

            pkrState = new PickerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Skin.labelBlackColor
            };
            // The 27 entries are stored by text. For example, choosing Bahia gives SelectedIndex 4
            // and user.State "Bahia". Editing a spelling here changes what the server receives;
            // reordering changes only the display and the indexes.
            pkrState.pkr.Items.Add("Acre");
            pkrState.pkr.Items.Add("Alagoas");
            pkrState.pkr.Items.Add("Amapá");
            pkrState.pkr.Items.Add("Amazonas");
            pkrState.pkr.Items.Add("Bahia");
            pkrState.pkr.Items.Add("Ceará");
            pkrState.pkr.Items.Add("Distrito Federal");
            pkrState.pkr.Items.Add("Espírito Santo");
            pkrState.pkr.Items.Add("Goiás");
            pkrState.pkr.Items.Add("Maranhão");
            pkrState.pkr.Items.Add("Mato Grosso");
            pkrState.pkr.Items.Add("Mato Grosso do Sul");
            pkrState.pkr.Items.Add("Minas Gerais");
            pkrState.pkr.Items.Add("Pará");
            pkrState.pkr.Items.Add("Paraíba");
            pkrState.pkr.Items.Add("Paraná");
            pkrState.pkr.Items.Add("Pernambuco");
            pkrState.pkr.Items.Add("Piauí");
            pkrState.pkr.Items.Add("Rio de janeiro");
            pkrState.pkr.Items.Add("Rio Grande do Norte");
            pkrState.pkr.Items.Add("Rio Grande do Sul");
            pkrState.pkr.Items.Add("Rondônia");
            pkrState.pkr.Items.Add("Roraima");
            pkrState.pkr.Items.Add("Santa Catarina");
            pkrState.pkr.Items.Add("São Paulo");
            pkrState.pkr.Items.Add("Sergipe");
            pkrState.pkr.Items.Add("Tocantins");

            var labelCity = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.City
            };

            entCity = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text
            };

            var labelAreaCode = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.AreaCode
            };

            // The numeric keyboard and MaxLenght 2 limit input to two characters. ValidateFields
            // checks only that the field is not empty, so a single digit passes.
            entAreaCode = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Numeric,
                MaxLenght = 2
            };

            var labelCEP = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.ZipCode
            };

            // The masked text is saved unchanged in user.Cep; ValidateFields checks only that it
            // is not empty.
            entCEP = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
                Mask = EntryView.MaskCEP
            };

            var labelAddress = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.Address
            };

            entAddress = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text
            };

            var labelPhone = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.Phone
            };

            // MaskPhone shapes the text on screen. BtnSave_Clicked passes the result through
            // StringUtils.getOnlyNumbers before storing it in user.Phone.
            entPhone = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Telephone,
                Mask = EntryView.MaskPhone
            };

            var labelEducationDegree = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = AppResource.EducationDegree
            };

            pkrEducationDegree = new PickerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Skin.labelBlackColor
            };
            // Seven levels, stored by item text in user.EducationDegree. The first item has index
            // 0, so only -1 counts as no selection.
            pkrEducationDegree.pkr.Items.Add("Ensino Fundamental Incompleto");
            pkrEducationDegree.pkr.Items.Add("Ensino Fundamental Completo");
            pkrEducationDegree.pkr.Items.Add("Ensino Médio Incompleto");
            pkrEducationDegree.pkr.Items.Add("Ensino Médio Completo");
            pkrEducationDegree.pkr.Items.Add("Ensino Superior Incompleto");
            pkrEducationDegree.pkr.Items.Add("Ensino Superior Completo");
            pkrEducationDegree.pkr.Items.Add("Pós Graduação");

            var btnSave = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.buttonWhiteColor,
                BackgroundColor = Color.FromHex("#2e5498"),
                FontSize = 18,
                Text = AppResource.Save,
                Margin = new Thickness(0,20,0,0)
            };

            // Save goes through BtnSave_Clicked, which validates before any network call is made.
            btnSave.Clicked += BtnSave_Clicked;

            var btnCancel = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.buttonBlackColor,
                FontSize = 18,
                Text = AppResource.Cancel
            };

            btnCancel.Clicked += BtnCancel_Clicked;

            // The label text is a fixed string rather than an AppResource entry, so it is the same
            // in every language.
            var labelPIN = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Text = "PIN"
            };

            entPIN = new EntryView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                Keyboard = Keyboard.Text,
            };

            // The Children order here sets the visual order. Focus after a failed save follows the
            // order of the checks in ValidateFields instead, so keep both lists aligned when
            // adding a field.
            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(30),
                    BackgroundColor = Color.FromRgba(255, 255, 255, 0.9),
                    Spacing = 10,
                    Children = {
                        labelFullName,
                        entFullName,
                        labelEmail,
                        entEmail,
                        labelUserName,
                        entUserName,
                        labelPassword,
                        entPassword,
                        labelPasswordConfirm,
                        entPasswordConfirm,
                        labelBirthDate,
                        pkrBirthDate,
                        labelGender,
                        pkrGender,
                        labelState,
                        pkrState,
                        labelCity,
                        entCity,
                        labelCEP,
                        entCEP,
                        labelAddress,
                        entAddress,
                        labelAreaCode,
                        entAreaCode,
                        labelPhone,
                        entPhone,
                        labelEducationDegree,
                        pkrEducationDegree,
                        labelPIN,
                        entPIN,
                        btnSave,
                        btnCancel
                    }
                }
            };

            // The frame stacks the title row above the scroll view, so the title stays in place
            // while the fields scroll.
            var frameGroup = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(3),
                Margin = new Thickness(30),
                OutlineColor = Color.FromHex("#c9c9c9"),
                BackgroundColor = Color.FromHex("#dddddd"),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                        layoutTitlePage,
                        scrollView
                    }
                }
            };

            var imgBackground = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "bg_login.png",
            };

            var absoluteLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Both children use proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All, so
            // each fills the whole layout. The image is added first and so sits behind the frame.
            absoluteLayout.Children.Add(imgBackground, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(frameGroup, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // The assembled tree goes to createLayout as the last step, after every control has
            // been created and wired.
            createLayout(absoluteLayout);

        }
        #endregion

        #region Methods
        /// <summary>
        /// This handler is async void because it is an event handler. Every awaited call after
        /// IsLoading is set sits inside the try, so failures become alerts instead of leaving the
        /// handler. When ValidateFields fails, nothing else happens here, because it has already
        /// shown its own alert.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (ValidateFields())
            {
                var user = new UserMobile();

                user.Name = entFullName.Text;
                user.Email = entEmail.Text;
                user.UserName = entUserName.Text;
                user.Password = entPassword.Text;
                // ValidateFields has rejected SelectedIndex -1 for all three pickers, so these
                // indexes fall within Items. The stored value is the item text, not the index.
                user.Gender = (pkrGender.pkr.Items[pkrGender.pkr.SelectedIndex]);
                user.BirthDate = pkrBirthDate.pkr.Date;
                user.State = (pkrState.pkr.Items[pkrState.pkr.SelectedIndex]);
                user.City = entCity.Text;
                user.Cep = entCEP.Text;
                user.Address = entAddress.Text;
                user.AreaCode = entAreaCode.Text;
                user.Phone = StringUtils.getOnlyNumbers(entPhone.Text);
                user.EducationDegree = (pkrEducationDegree.pkr.Items[pkrEducationDegree.pkr.SelectedIndex]);

                // Set before the try and cleared in finally, so the loading state ends on success,
                // on a false result and on every caught exception.
                IsLoading = true;

                try
                {
                    // Awaited before the ApiUser is created, so any exception it raises skips
                    // account creation and is turned into an alert by the catches below.
                    await ValidatePIN(entPIN.Text);

                    ApiUser api = new ApiUser(getServer());
                    // CreateUser runs synchronously and returns a bool. True shows the success
                    // alert and then pops back to the previous page. False shows NewUserError and
                    // keeps the page with its inputs for another try.
                    if (api.CreateUser(user))
                    {
                        await DisplayAlert(TitlePage, AppResource.NewUserSuccess, AppResource.OK);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert(TitlePage, AppResource.NewUserError, AppResource.OK);
                    }
                }
                catch (ExceptionBase ex)
                {
                    // ExceptionBase messages are shown as they are. Catch order matters because C#
                    // rejects a catch already covered by an earlier one, so the general Exception
                    // handler must stay last.
                    await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    // A WebException from ValidatePIN or CreateUser shows the fixed connection
                    // message, not the exception's own text.
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception)
                {
                    // Any other exception shows a generic message under the Authentication title,
                    // without its details.
                    await DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
                }
                finally
                {
                    IsLoading = false;
                }
            }
        }

        protected void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Returns to the previous page without validating or saving; the PopAsync task is not
            // awaited.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Returns true only when no input is flagged. Each failed check adds its control to
        /// lMandatory. Each flagged control then gets an attention icon, an alert asks the user to
        /// fill all fields, and the first failure receives focus.
        /// </summary>
        protected virtual bool ValidateFields()
        {
            List<object> lMandatory = new List<object>();

            // Clears markers left by an earlier attempt on these controls before rechecking, so a
            // field corrected since then loses its icon.
            entFullName.IconRight = pkrGender.IconRight = pkrState.IconRight = entCity.IconRight = entAddress.IconRight = entAreaCode.IconRight = entPhone.IconRight = entEmail.IconRight = pkrEducationDegree.IconRight = entPIN.IconRight = null;

            if (string.IsNullOrEmpty(entFullName.Text)) lMandatory.Add(entFullName);
            // An empty email and text rejected by RegexUtils.checkEmail both flag the field.
            if (string.IsNullOrEmpty(entEmail.Text) || !RegexUtils.checkEmail(entEmail.Text)) lMandatory.Add(entEmail);
            if (string.IsNullOrEmpty(entUserName.Text)) lMandatory.Add(entUserName);
            if (string.IsNullOrEmpty(entPassword.Text)) lMandatory.Add(entPassword);
            if (string.IsNullOrEmpty(entPasswordConfirm.Text)) lMandatory.Add(entPasswordConfirm);
            // A mismatch flags both password fields. For example, password "abc" with an empty
            // confirmation gives the list Confirm, Password, Confirm. The repeated entry just
            // receives the same icon twice, and the count stays above zero.
            if (entPasswordConfirm.Text != entPassword.Text) lMandatory.Add(entPassword);
            if (entPasswordConfirm.Text != entPassword.Text) lMandatory.Add(entPasswordConfirm);
            // SelectedIndex -1 means no item was chosen.
            if (pkrGender.pkr.SelectedIndex == -1) lMandatory.Add(pkrGender);
            if (pkrState.pkr.SelectedIndex == -1) lMandatory.Add(pkrState);
            if (string.IsNullOrEmpty(entCity.Text)) lMandatory.Add(entCity);
            if (string.IsNullOrEmpty(entCEP.Text)) lMandatory.Add(entCEP);
            if (string.IsNullOrEmpty(entAddress.Text)) lMandatory.Add(entAddress);
            if (string.IsNullOrEmpty(entAreaCode.Text)) lMandatory.Add(entAreaCode);
            if (string.IsNullOrEmpty(entPhone.Text)) lMandatory.Add(entPhone);
            if (pkrEducationDegree.pkr.SelectedIndex == -1) lMandatory.Add(pkrEducationDegree);
            if (string.IsNullOrEmpty(entPIN.Text)) lMandatory.Add(entPIN);


            // The list holds controls of different types as object, so type tests decide which
            // cast sets IconRight.
            for (int i = 0; i < lMandatory.Count; i++)
            {
                if (lMandatory[i] is EntryView)
                {
                    (lMandatory[i] as EntryView).IconRight = ImageSource.FromFile("ic_attention.png");
                }
                else if (lMandatory[i] is PickerView)
                {
                    (lMandatory[i] as PickerView).IconRight = ImageSource.FromFile("ic_attention.png");
                }
                else if (lMandatory[i] is DatePickerView)
                {
                    (lMandatory[i] as DatePickerView).IconRight = ImageSource.FromFile("ic_attention.png");
                }
            }

            // The alert is not awaited, so the method returns false while it is still showing.
            // Focus moves to lMandatory[0], the first failure in check order, which is not always
            // the control highest on screen.
            if (lMandatory.Count > 0)
            {
                DisplayAlert(AppResource.Attention, AppResource.FillAllFields, AppResource.OK);

                (lMandatory[0] as ContentView).Focus();
            }


            // An empty list means every check passed.
            return lMandatory.Count == 0;
        }
        #endregion
    }
}
