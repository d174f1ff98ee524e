/*
 * Shows a scrollable sign-up form over a full-screen background image, checks that every field is
 * filled in, and sends the entered data to the server as a new user. The constructor builds the
 * page: PreInit sets the title and icon, and Initialize creates the controls and keeps the inputs
 * in protected fields. Tapping Save runs ValidateFields, which marks each invalid input and
 * focuses the first one. Only if every field passes does BtnSave_Clicked build a UserMobile from
 * those fields, check the PIN, call ApiUser.CreateUser and then leave the page or report the
 * error. Cancel leaves the page without saving.
 */
using System;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using NorroTec.Core.Model;
using NorroTec.Core.Api;
using NorroTec.Core.Utils;
using NorroTec.Core.View;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;

namespace NorroTec.Core.Page
{
	/// <summary>
	/// Registration page. Subclasses can override PreInit, Initialize and ValidateFields, and can
	/// read the input fields directly.
	/// </summary>
	public class UserRegistrationPage : ContentPageBase
	{
		/// <summary>
		/// Inputs are stored as fields so that ValidateFields and BtnSave_Clicked can read them
		/// after Initialize has created them. Each is null until Initialize runs.
		/// </summary>
		protected EntryView entFullName;
		protected EntryView entEmail;
		protected EntryView entUserName;
		protected EntryView entPassword;
		protected EntryView entPasswordConfirm;
		protected PickerView pkrGender;
		protected DatePickerView pkrBirthDate;
		protected PickerView pkrState;
		protected EntryView entCity;
		protected EntryView entCEP;
		protected EntryView entAddress;
		protected EntryView entAreaCode;
		protected EntryView entPhone;
		protected PickerView pkrEducationDegree;
		protected EntryView entPIN;

		/// <summary>
		/// Static page metadata that can be read without creating the page. PreInit copies the
		/// title and the navigation-bar icon onto the instance.
		/// </summary>
		public static String TitlePage => AppResource.NewUser;
		public static String IconNamePage => Utility.GetResourceNavigationBar("ic_help_light.png", "ic_help_dark.png");
		public static String IconNameMenu => "ic_help_light.png";
        public static String IconNameHome => Utility.GetResourceHome("ic_help_light.png", "ic_help_dark.png");
        /// <summary>
        /// Returns a new plain page unless the instances controller reports a custom registration,
        /// in which case it returns the controller's instance at index 0.
        /// </summary>
        public static UserRegistrationPage GetInstance()
        {
            if (!ictrl.HasCustom()) return new UserRegistrationPage();
            return ictrl.GetInstance(0);
        }
        /// <summary>
        /// Static field initializers run before any static method is used, so ictrl already exists
        /// when GetInstance reads it.
        /// </summary>
        private static InstancesController<UserRegistrationPage> ictrl = new InstancesController<UserRegistrationPage>();
        /// <summary>
        /// The constructor is protected, so outside code gets a page through GetInstance and
        /// subclasses reach it through their own constructors.
        /// </summary>
        [IoCConstructor(0)]
        protected UserRegistrationPage()
		{
			// PreInit and Initialize are virtual calls made from the constructor, so a subclass
			// override runs before that subclass's own constructor body. Such an override cannot
			// rely on fields the subclass constructor sets. PreInit must come first so the title
			// and icon are set before the layout is built.
			PreInit();
			Initialize();
			TrackAppPage("UserRegistrationPage", null, null, false);
		}

        public virtual void PreInit()
        {
            Title = TitlePage;
            // FileImageSource converts implicitly from a file-name string, so the name from
            // IconNamePage becomes the page icon.
            Icon = (FileImageSource)IconNamePage;
			BackHome = true;
        }

		public virtual void Initialize()
		{
			// The system navigation bar is hidden, and the page draws its own title label in
			// stkTitlePage instead.
			NavigationPage.SetHasNavigationBar(this, false);

			var stkTitlePage = new StackLayout()
			{
				Padding = new Thickness(10, 5),
				Children = {
					new Label()
					{
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Start,
						FontSize = 18,
						Text = AppResource.NewUser,
					},
				}
			};

			var lblFullName = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.FullName,
			};
			entFullName = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
			};
			
			var lblEmail = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.Email,
			};
			entEmail = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Email,
			};
			var lblUserName = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.UserName,
			};
			entUserName = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
			};
			var lblPassword = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.Password,
			};
			entPassword = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
				IsPassword = true,
			};
			var lblPasswordConfirm = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.PasswordConfirm,
			};
			entPasswordConfirm = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
				IsPassword = true,
			};
			var lblBirthDate = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.BirthDate,
			};
			pkrBirthDate = new DatePickerView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Skin.labelBlackColor,
			};
			// Dates are shown day first, for example 7 March 1990 is displayed as 07/03/1990.
			// BtnSave_Clicked reads the DateTime value, not this text.
			pkrBirthDate.pkr.Format = "dd/MM/yyyy";
			var lblGender = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.Gender,
			};
			pkrGender = new PickerView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Skin.labelBlackColor,
			};
			// The gender items are localized resource strings. BtnSave_Clicked stores the selected
			// item text, so the value sent as Gender depends on the app's current language.
			pkrGender.pkr.Items.Add(AppResource.Male);
			pkrGender.pkr.Items.Add(AppResource.Female);
			
			var lblState = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.State,
			};
			pkrState = new PickerView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Skin.labelBlackColor,
			};
			// There are 27 entries: 26 states plus Distrito Federal. The selected display string
			// is sent as-is in user.State, so editing the spelling or order of an item changes the
			// value the server receives.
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

			var lblCity = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.City,
			};
			entCity = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
			};
			
			var lblAreaCode = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.AreaCode,
			};
			// The numeric keyboard together with MaxLenght set to 2 limits the area code to two
			// characters.
			entAreaCode = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Numeric,
				MaxLenght = 2
			};
			var lblCEP = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.ZipCode,
			};
			// The CEP entry uses the EntryView CEP mask, and its masked text is stored in user.Cep
			// unchanged.
			entCEP = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
				Mask = EntryView.MaskCEP
			};
			var lblAddress = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.Address,
			};
			entAddress = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
			};

			var lblPhone = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.Phone,
			};
			// The phone entry is masked, but BtnSave_Clicked passes its text through
			// StringUtils.getOnlyNumbers before storing it.
			entPhone = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Telephone,
				Mask = EntryView.MaskPhone
			};
			var lblEducationDegree = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = AppResource.EducationDegree,
			};
			pkrEducationDegree = new PickerView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = Skin.labelBlackColor,
			};
			// Like the state list, the selected education text itself is sent to the server, so
			// these seven strings are the values the server receives.
			pkrEducationDegree.pkr.Items.Add("Ensino Fundamental Incompleto");
			pkrEducationDegree.pkr.Items.Add("Ensino Fundamental Completo");
			pkrEducationDegree.pkr.Items.Add("Ensino Médio Incompleto");
			pkrEducationDegree.pkr.Items.Add("Ensino Médio Completo");
			pkrEducationDegree.pkr.Items.Add("Ensino Superior Incompleto");
			pkrEducationDegree.pkr.Items.Add("Ensino Superior Completo");
			pkrEducationDegree.pkr.Items.Add("Pós Graduação");

			var btnSave = new Button()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.buttonWhiteColor,
				BackgroundColor = Color.FromHex("#2e5498"),
				FontSize = 18,
				Text = AppResource.Save,
				Margin = new Thickness(0, 20, 0, 0),
			};
			// Save runs validation and the server call. Cancel only leaves the page.
			btnSave.Clicked += BtnSave_Clicked;
			var btnCancel = new Button()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.buttonBlackColor,
				FontSize = 18,
				Text = AppResource.Cancel,
			};
			btnCancel.Clicked += BtnCancel_Clicked;

			var lblPIN = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Text = "PIN",
			};
			entPIN = new EntryView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
				TextColor = Skin.labelBlackColor,
				Keyboard = Xamarin.Forms.Keyboard.Text,
			};
			
			// The order of Children sets the on-screen order, which differs from the order in
			// which the controls were created: CEP and address come before area code and phone.
			// The first-error focus in ValidateFields follows the check order, not this order.
			ScrollView scrollView = new ScrollView()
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
						lblFullName,
						entFullName,
						lblEmail,
						entEmail,
						lblUserName,
						entUserName,
						lblPassword,
						entPassword,
						lblPasswordConfirm,
						entPasswordConfirm,
						lblBirthDate,
						pkrBirthDate,
						lblGender,
						pkrGender,
						lblState,
						pkrState,
						lblCity,
						entCity,
						lblCEP,
						entCEP,
						lblAddress,
						entAddress,
						lblAreaCode,
						entAreaCode,
						lblPhone,
						entPhone,
						lblEducationDegree,
						pkrEducationDegree,
						lblPIN,
						entPIN,
						btnSave,
						btnCancel,
					}
				}
			};
			// The frame holds the fixed title above the scroll view, so the title stays visible
			// while the form scrolls.
			var frmContainer = new Frame()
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
						stkTitlePage,
						scrollView,
					}
				}
			};

			var image = new Image()
			{
				Aspect = Aspect.AspectFill,
				Source = "bg_login.png",
			};
			var content = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// Both children use proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All, so
			// each fills the whole layout. The frame is added second and is therefore drawn on top
			// of the background image.
			content.Children.Add(image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			content.Children.Add(frmContainer, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// The finished layout is passed to the base page through createLayout.
			createLayout(content);
        }

		/// <summary>
		/// async void is required for an event handler. Every failure inside the try is turned into
		/// an alert here, because nothing outside the handler could observe it.
		/// </summary>
		private async void BtnSave_Clicked(object sender, EventArgs e)
		{
			// When validation fails, ValidateFields has already shown its own alert, so nothing
			// more happens here.
			if (ValidateFields())
			{
				// Indexing Items by SelectedIndex below is valid only because ValidateFields has
				// already rejected a SelectedIndex of -1 for gender, state and education.
				var user = new UserMobile();
				user.Name = entFullName.Text;
				user.Email = entEmail.Text;
				user.UserName = entUserName.Text;
				user.Password = entPassword.Text;
				user.Gender = pkrGender.pkr.Items[pkrGender.pkr.SelectedIndex];
				user.BirthDate = pkrBirthDate.pkr.Date;
				user.State = pkrState.pkr.Items[pkrState.pkr.SelectedIndex];
				user.City = entCity.Text;
				user.Cep = entCEP.Text;
				user.Address = entAddress.Text;
				user.AreaCode = entAreaCode.Text;
				user.Phone = StringUtils.getOnlyNumbers(entPhone.Text);
				user.EducationDegree = pkrEducationDegree.pkr.Items[pkrEducationDegree.pkr.SelectedIndex];
				// The loading flag is raised only after validation passes and the model is built.
				// The finally block clears it on every exit path.
				IsLoading = true;
				try
				{
					// The PIN check is awaited before the API object is created. Any exception it
					// raises skips CreateUser and is handled by the catch blocks below.
					await ValidatePIN(entPIN.Text);
					var apiUser = new ApiUser(getServer());
					// On true the success alert is awaited before the page is popped, so the user
					// sees the message first. On false the page stays open with its data, so the
					// user can correct it and try again.
					if (apiUser.CreateUser(user))
					{
						await DisplayAlert(TitlePage, AppResource.NewUserSuccess, AppResource.OK);
						await Navigation.PopAsync();
					} else
						await DisplayAlert(TitlePage, AppResource.NewUserError, AppResource.OK);
				}
				catch (ExceptionBase ex)
				{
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
					IsLoading = false;
				}
			}
		}

		/// <summary>
		/// The pop is started without awaiting, so the handler returns at once.
		/// </summary>
		protected void BtnCancel_Clicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// Returns true only when every check passes. Before checking, it clears the warning icon
		/// on the tracked inputs, so marks from an earlier attempt disappear once a field is
		/// corrected.
		/// </summary>
		protected virtual bool ValidateFields() {
			List<object> itemsError = new List<object>();
			entFullName.IconRight = entUserName.IconRight = entPassword.IconRight = 
			entPasswordConfirm.IconRight = pkrGender.IconRight = pkrState.IconRight =
			entCity.IconRight = entCEP.IconRight = entAddress.IconRight = entAreaCode.IconRight = 
			entPhone.IconRight = entEmail.IconRight = pkrEducationDegree.IconRight = 
			entPIN.IconRight = null;

			// Entries are added in check order, so itemsError[0] is the first failing field in
			// this sequence. A field can appear twice, for example an empty password with a
			// non-empty confirmation. A duplicate just sets the same icon again.
			if (string.IsNullOrEmpty(entFullName.Text)) { itemsError.Add(entFullName); }
			// The email fails when it is empty or when RegexUtils.checkEmail rejects it.
			if (string.IsNullOrEmpty(entEmail.Text) || !RegexUtils.checkEmail(entEmail.Text)) { itemsError.Add(entEmail); }
			if (string.IsNullOrEmpty(entUserName.Text)) { itemsError.Add(entUserName); }
			if (string.IsNullOrEmpty(entPassword.Text)) { itemsError.Add(entPassword); }
			if (string.IsNullOrEmpty(entPasswordConfirm.Text)) { itemsError.Add(entPasswordConfirm); }
			// A mismatch marks both password fields. For example, "abc" against "abd" marks both,
			// although neither is empty. Two null values compare equal, so they pass this check
			// and are caught by the empty checks above.
			if (entPasswordConfirm.Text != entPassword.Text) { itemsError.Add(entPassword); }
			if (entPasswordConfirm.Text != entPassword.Text) { itemsError.Add(entPasswordConfirm); }
			// Pickers report -1 when nothing has been chosen, which is treated as a missing value.
			if (pkrGender.pkr.SelectedIndex == -1) { itemsError.Add(pkrGender); }
			if (pkrState.pkr.SelectedIndex == -1) { itemsError.Add(pkrState); }
			if (string.IsNullOrEmpty(entCity.Text)) { itemsError.Add(entCity); }
			if (string.IsNullOrEmpty(entCEP.Text)) { itemsError.Add(entCEP); }
			if (string.IsNullOrEmpty(entAddress.Text)) { itemsError.Add(entAddress); }
			if (string.IsNullOrEmpty(entAreaCode.Text)) { itemsError.Add(entAreaCode); }
			if (string.IsNullOrEmpty(entPhone.Text)) { itemsError.Add(entPhone); }
			if (pkrEducationDegree.pkr.SelectedIndex == -1) { itemsError.Add(pkrEducationDegree); }
			if (string.IsNullOrEmpty(entPIN.Text)) { itemsError.Add(entPIN); }
			// The warning icon goes on whichever input type is in the list. Each branch casts to
			// its own type because IconRight is set through that type.
			for (int i = 0;i< itemsError.Count;i++) {
				if (itemsError[i] is EntryView) {
					((EntryView)itemsError[i]).IconRight = ImageSource.FromFile("ic_attention.png");
				}else if (itemsError[i] is PickerView) {
					((PickerView)itemsError[i]).IconRight = ImageSource.FromFile("ic_attention.png");
				}else if (itemsError[i] is DatePickerView) {
					((DatePickerView)itemsError[i]).IconRight = ImageSource.FromFile("ic_attention.png");
				}
			}
			// The alert is started without being awaited, so false is returned while it is still
			// on screen. Focus goes to the first failing field through a ContentView cast, which
			// the code relies on for every tracked input type.
			if (itemsError.Count > 0) {
				DisplayAlert(AppResource.Attention, AppResource.FillAllFields, AppResource.OK);
				((ContentView)itemsError[0]).Focus();
			}
			return (itemsError.Count == 0);
		}
	}
}
