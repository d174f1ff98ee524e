/*
 * Shows an agreement document in a web view with Disagree and Agree buttons and reports the user's
 * choice to the server. Agreeing saves the choice, closes the modal and then calls back the
 * IAgreements delegate. Disagreeing first asks for confirmation, then saves the refusal,
 * unregisters the user and closes the modal without a callback. The loading indicator is raised at
 * the end of Initialize and lowered by the web view's Navigated event or its OnFinishWebPage
 * callback. It is raised again around each save.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Resource;
using NorroTec.Core.Api;
using System.Threading.Tasks;
using System;
using System.Net;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class AgreementsPage : ContentPageBase, WebViewCustom.IWebViewCustom
	{
		#region Prepare

		private static InstancesController<AgreementsPage> ictrl = new InstancesController<AgreementsPage>();

		/// <summary>
		/// Passes the url and the callback through unchanged to either the custom controller or the
		/// protected constructor.
		/// </summary>
		public static AgreementsPage GetInstance( string url, IAgreements delgateAgreements )
		{
			if( ictrl.HasCustom() )
				return ictrl.GetInstance( url, delgateAgreements );

			return new AgreementsPage( url, delgateAgreements );
		}

		[IoCConstructor]
		protected AgreementsPage( string url, IAgreements delgateAgreements )
		{
			PreInit();
			Initialize( url );
			TrackAppPage( "AgreementsPage", null, null, false, false );
			// The delegate is stored only after Initialize, so it is still null while the layout
			// is built; it is first read in Save after a successful accept.
			this.delgateAgreements = delgateAgreements;
		}

		public interface IAgreements
		{
			void AgreementsAccept();
		}

		public virtual void PreInit()
		{
			Title = AppResource.Agreements;
			Icon = null;
		}

		private WebViewCustom webView;
		private IAgreements delgateAgreements;

		public virtual void Initialize( string url )
		{
			// WebView
			webView = new WebViewCustom()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				FitPage = false,
				UseWideViewPort = false,
				Url = url
			};
			webView.Navigated += webView_Navigated;
			// Registers this page as the web view's callback target, so the web view can invoke
			// OnClosePage and OnFinishWebPage on it.
			webView.delegateWebViewCustom = this;

			// Botao Aceitar
			var btnAgree = new ButtonCustom()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HeightRequest = 45,
				WidthRequest = 130,
				colorType = ButtonCustom.typeColor.Green,
				FontAttributes = (FontAttributes)FontAttributes.Bold,
				TextColor = Skin.buttonWhiteColor,
				Text = AppResource.Agree
			};
			btnAgree.Clicked += btnAgree_Clicked;

			// Botao Não Aceitar
			var btnBack = new ButtonCustom()
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HeightRequest = 45,
				WidthRequest = 130,
				colorType = ButtonCustom.typeColor.Gray,
				FontAttributes = (FontAttributes)FontAttributes.Bold,
				TextColor = Skin.buttonBlackColor,
				Text = AppResource.Disagree
			};
			btnBack.Clicked += btnBack_Clicked;


			var fullscreen = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Padding = new Thickness( 0, 0, 0, 0 ),
				Spacing = 0,
				Children =
				{
					webView,
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.End,
						Orientation = StackOrientation.Horizontal,
						BackgroundColor = Color.Gray,
						Padding = new Thickness(5),
						Spacing = 5,
						Children =
						{
							btnBack,
							btnAgree
						}
					}
				}
			};

			createLayout( fullscreen );

			// Set only after the layout exists; it is cleared when navigation completes or when
			// the web page reports it has finished.
			IsLoading = true;
		}

		protected async void Save( bool accept )
		{
			IsLoading = true;
			try
			{
				// server must be assigned before the background save, because
				// TaskAgreementsUserMobileSave reads that inherited field from its worker task.
				server = await getServerAsync();
				await TaskAgreementsUserMobileSave( accept );

				// On accept, the modal is popped first and only then is the delegate notified. On
				// refusal, the user is unregistered against the same server before the pop, so a
				// failed unregistration leaves the page open.
				if( accept )
				{
					await Navigation.PopModalAsync( true );

					delgateAgreements.AgreementsAccept();
				} else
				{
					await UnregistrationUser.GetInstance().TaskUnregistration( server );
					await Navigation.PopModalAsync( true );
				}
			}
			catch( ExceptionBase ex )
			{
				// Errors of the app's own exception type show their message, while network
				// failures and anything else show fixed texts. None of these alerts is awaited, so
				// the finally block clears the loading flag right away.
				DisplayAlert( AppResource.Connection, ex.Message, AppResource.OK );
			}
			catch( WebException )
			{
				DisplayAlert( AppResource.Connection, AppResource.ConnectionError, AppResource.OK );
			}
			catch( Exception )
			{
				DisplayAlert( AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK );
			}
			finally
			{
				IsLoading = false;
			}
		}

		protected async Task TaskAgreementsUserMobileSave( bool accept )
		{
			// Runs the stored-ticket lookup and the API call on a worker task so the UI thread is
			// not blocked. Any exception thrown there surfaces through the await into Save's
			// handlers.
			await Task.Factory.StartNew( () =>
			{
				var authentication = new DataAuthentication().GetAuthentication();
				new ApiUser( server ).AgreementsUserMobileSave( authentication.Ticket, accept );
			} );
		}

		#endregion

		#region Events

		void webView_Navigated( object sender, WebNavigatedEventArgs e )
		{
			IsLoading = false;
		}

		void btnAgree_Clicked( object sender, EventArgs e )
		{
			Save( true );
		}

		async void btnBack_Clicked( object sender, EventArgs e )
		{
			// Save(false) runs only if the user answers Yes; No leaves the page as it is.
			if( await DisplayAlert( AppResource.Agreements, AppResource.DisagreeConfirm, AppResource.Yes, AppResource.No ) )
				Save( false );
		}

		#endregion

		#region Override

		/// <summary>
		/// Replaces the base OnDisappearing with an empty body, so whatever the base class does
		/// when a page disappears is not done for this page.
		/// </summary>
		protected override void OnDisappearing() { }

		#endregion

		#region Implementar

		public void OnClosePage()
		{
			// Called from the web view. It only pops when a modal stack exists, and the pop is
			// a modal pop.
			if( Navigation.ModalStack.Count > 0 )
				Navigation.PopModalAsync( true );
		}

		public void OnFinishWebPage()
		{
			IsLoading = false;
		}

		#endregion
	}
}
