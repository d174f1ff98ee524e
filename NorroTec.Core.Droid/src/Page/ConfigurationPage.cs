/*
 * Lets the user turn push notifications on or off and stores the choice. Initialize reads the
 * locally stored PushNotification record and sets the switch from it, defaulting to off when none
 * exists. Saving first fetches the server, then registers or unregisters the stored token with the
 * API according to the switch. Only after that call succeeds is the switch state written back into
 * the local record. Without a stored record, the save fails with an app error, the switch is reset
 * to off and nothing is written.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Api;
using System.Threading.Tasks;
using System;
using System.Net;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class ConfigurationPage : ContentPageBase
	{
		#region Prepare

		private static InstancesController<ConfigurationPage> ictrl = new InstancesController<ConfigurationPage>();

		public static string TitlePage { get
			{
				return AppResource.Configuration;
			} }
		public static string IconNamePage { get { return Utility.GetResourceNavigationBar( "ic_configuration_light.png", "ic_configuration_dark.png" ); } }
		public static string IconNameMenu { get { return "ic_configuration_light.png"; } }
		public static string IconNameHome { get { return Utility.GetResourceHome( "ic_configuration_light.png", "ic_configuration_dark.png" ); } }

		public static ConfigurationPage GetInstance()
		{
			if( ictrl.HasCustom() )
				return ictrl.GetInstance();

			return new ConfigurationPage();
		}

		[IoCConstructor]
		protected ConfigurationPage()
		{
			PreInit();
			Initialize();
			TrackAppPage( "ConfigurationPage", null, null, false, false );
		}

		public virtual void PreInit()
		{
			BackHome = true;
			Title = TitlePage;
			Icon = IconNamePage;
		}

		private Switch swtPushNotification;
		public Button btnSave;
		/// <summary>
		/// Loaded once in Initialize and reused by every save; it is null when no record is stored.
		/// </summary>
		private PushNotification pushNotification;

		public virtual void Initialize()
		{
			// Recuperar Configuração
			pushNotification = new DataPushNotification().GetPushNotification();

			// Label
			var lblPushNotification = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Vertical,
				Spacing = 3,
				Children =
				{
					new Label
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						FontSize = 14,
						TextColor = Skin.labelBlackColor,
						Text = AppResource.PushNotificationActive,
					},
					new Label
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						FontSize = 12,
						TextColor = Skin.labelGrayColor,
						Text = AppResource.PushNotificationActiveDescription,
					}
				}
			};

			// Switch
			swtPushNotification = new Switch
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				IsToggled = pushNotification == null ? false : pushNotification.IsActive
			};

			// StackLayout1
			var stackLayout1 = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness( 10, 20 ),
				Children =
				{
					lblPushNotification,
					swtPushNotification
				}
			};

			// Salvar
			btnSave = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Text = AppResource.Save
			};
			btnSave.Clicked += btnSave_Clicked;

			// StackLayout2
			var stackLayout2 = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness( 20, 0 ),
				Children =
				{
					btnSave
				}
			};

			// StackLayout
			var stackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					stackLayout1,
					stackLayout2
				}
			};

			createLayout( stackLayout );
		}

		async void btnSave_Clicked( object sender, EventArgs e )
		{
			try
			{
				// The loading flag is set inside the try block, so the finally block clears it
				// even if getServerAsync fails.
				IsLoading = true;
				server = await getServerAsync();
				// The local record is updated only after the API call returns, so a failed
				// register or unregister leaves the stored IsActive unchanged.
				await TaskPushNotification();

				// Salvar no Banco de Dados
				pushNotification.IsActive = swtPushNotification.IsToggled;
				var dataPushNotification = new DataPushNotification();
				dataPushNotification.Save( pushNotification );

				await DisplayAlert( AppResource.Success, AppResource.SaveMessage, AppResource.OK );
			}
			catch( ExceptionBase ex )
			{
				// An ExceptionBase, including the missing-record case thrown by
				// TaskPushNotification, shows its message and forces the switch off. Network and
				// other failures keep the switch where the user left it.
				DisplayAlert( AppResource.Connection, ex.Message, AppResource.OK );
				swtPushNotification.IsToggled = false;
			}
			catch( WebException )
			{
				DisplayAlert( AppResource.Connection, AppResource.ConnectionError, AppResource.OK );
			}
			catch( Exception )
			{
				DisplayAlert( AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK );
			}
			finally
			{
				IsLoading = false;
			}
		}

		private async Task TaskPushNotification()
		{
			// Runs on a worker task. The switch state decides between registering and
			// unregistering the same stored token and platform, and a null record throws instead
			// of calling the API.
			await Task.Factory.StartNew( () =>
			{
				var apiPushNotification = new ApiPushNotification( server );

				if( pushNotification != null )
				{
					// The ticket comes from the stored authentication and is sent with either API
					// call.
					var authentication = new DataAuthentication().GetAuthentication();

					if( swtPushNotification.IsToggled )
						apiPushNotification.RegisterPushNotificationToken( authentication.Ticket, pushNotification.Token, true, pushNotification.Platform );	
					else
						apiPushNotification.UnregisterPushNotificationToken( authentication.Ticket, pushNotification.Token, pushNotification.Platform );
				} else
					throw new ExceptionBase( AppResource.PushNotificationActiveNotPossible );
			} );
		}

		#endregion
	}
}
