/*
 * Builds the side navigation page: a header with the user's avatar and name above a list of menu
 * entries, and it turns taps on those entries into calls on a host-supplied IMenu. Construction
 * runs PreInit, then Initialize, which builds the controls and starts LoadMenu; LoadMenu first
 * awaits LoadPermission, whose permission flags decide which optional entries go into listMenu.
 * LoadData later fetches the server and user, fills the header and pushes badge counts into the
 * existing entries through RefreshNotification. Taps go through NavigationMenu, which checks the
 * access period before navigating, runs a custom action, or starts the logout flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	/// <summary>
	/// MenuPage Implementação das funções MenuPage
	/// </summary>
	public class MenuPage : ContentPageBase, HomePage.IHomePage
	{
		#region IController
		/// <summary>
		/// Shared by both GetInstance overloads: when it reports a custom registration, it builds
		/// the page through the constructor tagged with the matching IoCConstructor id instead of a
		/// plain new.
		/// </summary>
		protected static InstancesController<MenuPage> ictrl = new InstancesController<MenuPage>();

		/// <summary>
		/// Gives the page without a delegate; that constructor skips PreInit and Initialize, so
		/// such an instance has no layout, list or delegate until they are called.
		/// </summary>
		public static MenuPage GetInstance()
		{
			if (!ictrl.HasCustom())
				return new MenuPage();

			return ictrl.GetInstance((int)InstancesTypeEnum.NoParameters);
		}

		[IoCConstructor((int)InstancesTypeEnum.NoParameters)]
		protected MenuPage()
		{
		}

		/// <summary>
		/// Usual entry point; the delegate is passed as the single constructor argument for the
		/// MenuPage id, or straight to the constructor when nothing custom is registered.
		/// </summary>
		public static MenuPage GetInstance(IMenu delegateMenu)
		{
			if (!ictrl.HasCustom())
				return new MenuPage(delegateMenu);

			return ictrl.GetInstance((int)InstancesTypeEnum.MenuPage, new object[] { delegateMenu });
		}

		[IoCConstructor((int)InstancesTypeEnum.MenuPage)]
		protected MenuPage(IMenu delegateMenu)
		{
			// PreInit must run before Initialize, and Initialize must create lstMenu before
			// LoadMenu assigns its ItemsSource.
			PreInit();
			Initialize(delegateMenu);
		}
		#endregion

		#region Attributes
		/// <summary>
		/// Delegate menu
		/// </summary>
		protected IMenu _delegateMenu;

		/// <summary>
		/// User Mobile
		/// </summary>
		protected UserMobile userMobile;

		/// <summary>
		/// List Menu View Model
		/// </summary>
		protected List<Model.Menu> listMenu;

		/// <summary>
		/// Item Menu
		/// </summary>
		protected Model.Menu menu;
		
		/// <summary>
		/// Page Title
		/// </summary>
		protected StackLayout pageTitle;
		
		/// <summary>
		/// Image User UI
		/// </summary>
		protected ImageCircle imgAvatar;          

        /// <summary>
		/// Label Name User UI
		/// </summary>
		protected Label lblUserName;

		/// <summary>
		/// List Menu UI
		/// </summary>
		protected ListView lstMenu;

		/// <summary>
		/// True Has User Publish Video
		/// </summary>
		protected bool HasUserPublishVideo;

		/// <summary>
		/// True Has Library Category Page
		/// </summary>
		protected bool HasLibraryCategoryPage;
		
		/// <summary>
		/// True Has Miles Score
		/// </summary>
		protected bool HasMilesScore;

		/// <summary>
		/// True Has Track Access
		/// </summary>
		protected bool HasTrackAccess;

		#endregion

		#region Protected methods

        /// <summary>
		/// Pré-Inicia a pagina
		/// </summary>
		/// <returns>Pre-Inicia</returns>
		public virtual void PreInit()
		{
			// Icon for menu
            Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_menu_light.png" : "ic_action_menu_dark.png";

			// Icon is picked above from the customised navigation bar colour, so the menu glyph
			// contrasts with the bar.
			Title = AppResource.Menu;
		}

		/// <summary>
		/// Inicia a pagina
		/// </summary>
		/// <returns>Inicia</returns>
		/// <param name="delegateMenu">Delegate Menu</param>
		public virtual void Initialize(IMenu delegateMenu)
		{
			// Both colours are read once here, so a later customisation change is not reflected
			// until the page is built again.
			Color backgroundColor = CustomizationApp.GetCustomization().HomeBackgroundColor;
			Color textColor = CustomizationApp.GetCustomization().HomeTextColor;

			_delegateMenu = delegateMenu;
			BackgroundColor = backgroundColor;

			// 64 by 64 avatar, filled and cropped by AspectFill.
			imgAvatar = new ImageCircle
			{
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
				HeightRequest  = 64,
				WidthRequest = 64
			};

			lblUserName = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
				FontFamily = Skin.FontNameDefault,
                FontSize = 14,
                TextColor = textColor,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
			// extra top padding applies on iOS only.
			pageTitle = new StackLayout
			{
				Padding = new Thickness(0, Device.OnPlatform(44, 0, 0), 0, 0),
				BackgroundColor = backgroundColor,
				Children = {
					new StackLayout
					{
						// Inner stack centres the avatar and name, 10 units apart.
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Start,
						Spacing = 10,
						Padding = new Thickness (0, 20, 0, 10),
						Orientation = StackOrientation.Vertical,
						Children = {
							imgAvatar,
							lblUserName
						}
					}
				}
			};

			// Each row is drawn by CellViewMenu; uneven rows let that cell set its own height.
			lstMenu = new ListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#f8f8f8"),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                HasUnevenRows = true,
				ItemTemplate = new DataTemplate(() =>
				{
					return new CellViewMenu();
				})
			};

			// Only tap and refresh are wired; selection itself has no handler, and the tapped item
			// is read from the event arguments.
			lstMenu.ItemTapped += lstMenu_ItemTapped;
			lstMenu.Refreshing += lstMenu_Refreshing;

            // createLayout is given the header above the list as the page content.
            createLayout(new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0),
				Spacing = 0,
				Children = {
					pageTitle,
					lstMenu
				}
			});

			// LoadMenu is async void, so Initialize, and the constructor that calls it, return
			// before the list is filled.
			LoadMenu();
		}
		#endregion

		#region Routine

		/// <summary>
		/// Refresh list Menu
		/// </summary>
		/// <returns>Refresh</returns>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Arguments</param>
		protected void lstMenu_Refreshing(object sender, EventArgs e)
		{
			// The handler reads the list from sender, not lstMenu, and ItemsSource is cast to a
			// sequence of Model.Menu.
			var list = (ListView)sender;
			var items = (IEnumerable<Model.Menu>)list.ItemsSource;

			// Scrolls to the first item after a 0.1 s delay; returning false stops the timer after
			// this single run.
			Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
			{
				// items is null before LoadMenu has set ItemsSource, and FirstOrDefault gives null
				// for an empty list.
				if (items != null)
					list.ScrollTo(items.FirstOrDefault(), ScrollToPosition.MakeVisible, true);

				return false;
			});
		}

		/// <summary>
		/// Routine Touch ListView Cell Menu
		/// </summary>
		/// <returns>Touch</returns>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Arguments</param>
		public void lstMenu_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped item is kept in the menu field; the "as" cast gives null for a non-menu
			// item, which NavigationMenu ignores.
			menu = (e.Item as Model.Menu);

			NavigationMenu(menu);
		}
		#endregion

		#region Carregar Dados
        public virtual async void LoadData()
        {
	        try
	        {
		        // The server is stored on the page because GetTaskUserMobile and Unregistration
		        // read this.server rather than asking DataServer again.
		        this.server = await getServerAsync();
		        userMobile = await GetTaskUserMobile();

		        // Counts are pushed only when LoadMenu has already built the list; otherwise
		        // LoadMenu reads them from userMobile as it builds each entry.
		        if (listMenu != null && listMenu.Count > 0)
		        {
			        // Keys are target page types. The assessment key is added only under the same
			        // functionality check LoadMenu uses to add that entry.
			        var dicQuantity = new Dictionary<Type, int>();
			        dicQuantity.Add(typeof(ListNotificationAppPage), userMobile.NotificationQuantity);

			        if (Functionality.ValidateFunctionality(TypeFunctionality.AssessmentList))
			        {
				        dicQuantity.Add(typeof(ListAssessmentPage), userMobile.AssessmentPending);
			        }

			        RefreshNotification(dicQuantity);
		        }

		        // The avatar and name are set after the badge refresh, so a failure on either step
		        // leaves the header as it was.
		        imgAvatar.Source = await ImageUtility.SourceAsync(userMobile.AvatarUrl);
		        lblUserName.Text = userMobile.Name;
	        }
	        catch (ExceptionBase e)
	        {
		        // ExceptionBase is caught before WebException and Exception, so its own message is
		        // shown; the other two use fixed resource texts.
		        await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
	        }
	        catch (System.Net.WebException)
	        {
		        await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
	        }
	        catch (Exception)
	        {
		        await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
	        }
        }
        #endregion

		/// <summary>
		/// Loads the four flags that gate optional entries; they are fetched one after another, and
		/// a failure on any call leaves that flag and the ones after it unchanged (false on first
		/// load).
		/// </summary>
		protected virtual async Task LoadPermission()
		{
			try
			{
				IsLoading = true;
                HasMilesScore = await GetTaskHasTaskMilesScore();
                HasUserPublishVideo = await GetTaskUserPublishVideo();
                HasLibraryCategoryPage = await GetTaskLibraryCategoryPage();
                // When track access checking is off, HasTrackAccess is true and the API is not
                // called, so the track entry depends only on the Track functionality.
                HasTrackAccess = Functionality.ValidateFunctionality(TypeFunctionality.VerifyTrackAccess) ? await GetTaskHasTrackAccess() : true;
			}
			catch (ExceptionBase e)
			{
				await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
			}
			catch (System.Net.WebException)
			{
				await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
			}
			catch (Exception)
			{
				await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
			}
			finally
			{
				// IsLoading is cleared whether the calls succeeded or an alert was shown.
				IsLoading = false;
			}
		}

		#region Methods

		/// <summary>
		/// Métodos utilizados para carregar o menu
		/// </summary>
		/// <returns>Retorno de Menu</returns>
		protected virtual async void LoadMenu()
		{
			// Awaited first because HasTrackAccess, HasLibraryCategoryPage, HasUserPublishVideo
			// and HasMilesScore gate entries below.
			await LoadPermission();
            // A new list replaces any previous one; order of the adds is the on-screen order.
            listMenu = new List<Model.Menu>();

			// Home is always first and shows no badge.
			listMenu.Add(new Model.Menu
			{
				Title = HomePage.TitlePage,
				IconSource = HomePage.IconNameMenu,
				MenuAction = TypeMenuAction.openScreen,
				ShowNotificationQuantity = false,
				TargetType = typeof(HomePage)
			});
            
			// Exactly one courses entry is added: the detailed list when DetailCourse is on,
			// otherwise the full list.
			if (Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse))
			{
				listMenu.Add(new Model.Menu
				{
					Title = ListCoursesPage.TitlePage,
					IconSource = ListCoursesPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListCoursesPage)
				});
			}
			else
			{
				listMenu.Add(new Model.Menu
				{
					Title = ListCoursesAllPage.TitlePage,
					IconSource = ListCoursesAllPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListCoursesAllPage)
				});
			}

			// Needs both the Track functionality and the track access result.
			if (Functionality.ValidateFunctionality(TypeFunctionality.Track) && HasTrackAccess)
			{
				listMenu.Add(new Model.Menu
				{
					Title = ListTrackPage.TitlePage,
					IconSource = ListTrackPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListTrackPage)
				});
			}

			if (Functionality.ValidateFunctionality(TypeFunctionality.AssessmentList))
			{
				// Badge count comes from userMobile.AssessmentPending, or 0 when the user has not
				// been loaded yet.
				listMenu.Add(new Model.Menu
				{
					Title = ListAssessmentPage.TitlePage,
					IconSource = ListAssessmentPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = true,
					NotificationQuantity = userMobile == null ? 0 : userMobile.AssessmentPending,
					TargetType = typeof(ListAssessmentPage)
				});
			}

            // Exactly one library entry: the category page when the functionality and permission
            // both hold, otherwise the flat library list.
            if (Functionality.ValidateFunctionality(TypeFunctionality.LibraryCategory) && HasLibraryCategoryPage)
            {
                listMenu.Add(new Model.Menu
                {
                    Title = ListCategoryLibraryPage.TitlePage,
                    IconSource = ListCategoryLibraryPage.IconNameMenu,
                    MenuAction = TypeMenuAction.openScreen,
                    ShowNotificationQuantity = false,
                    TargetType = typeof(ListCategoryLibraryPage)
                });
            }
            else
            {
                listMenu.Add(new Model.Menu
                {
                    Title = ListLibraryPage.TitlePage,
                    IconSource = ListLibraryPage.IconNameMenu,
                    MenuAction = TypeMenuAction.openScreen,
                    ShowNotificationQuantity = false,
                    TargetType = typeof(ListLibraryPage)
                });
            }
                        
			if (Functionality.ValidateFunctionality(TypeFunctionality.News))
			{
				listMenu.Add(new Model.Menu
				{
					Title = ListNewsPage.TitlePage,
					IconSource = ListNewsPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListNewsPage)
				});
			}

            // Depends only on the API permission, with no functionality check.
            if (HasUserPublishVideo)
            {
                listMenu.Add(new Model.Menu
                {
                    Title = PublishVideoPage.TitlePage,
                    IconSource = PublishVideoPage.IconNameMenu,
                    MenuAction = TypeMenuAction.openScreen,
                    ShowNotificationQuantity = false,
                    TargetType = typeof(PublishVideoPage)
                });
            }

			if (Functionality.ValidateFunctionality(TypeFunctionality.Gamefication))
			{
			    listMenu.Add(new Model.Menu
				{
					Title = ListGameficationPage.TitlePage,
					IconSource = ListGameficationPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListGameficationPage)
				});
			}

			if (Functionality.ValidateFunctionality(TypeFunctionality.QrCode))
			{
				listMenu.Add(new Model.Menu
				{
					Title = QRCodePage.TitlePage,
					IconSource = QRCodePage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(QRCodePage)
				});                
			}

			// Needs both the Miles functionality and a true HasMilesScore.
			if (Functionality.ValidateFunctionality(TypeFunctionality.Miles) && HasMilesScore)
			{
				listMenu.Add(new Model.Menu
				{
					Title = ListMilesPage.TitlePage,
					IconSource = ListMilesPage.IconNameMenu,
					MenuAction = TypeMenuAction.openScreen,
					ShowNotificationQuantity = false,
					TargetType = typeof(ListMilesPage)
				});
			}

			// Notifications, About and Exit are always present, so the list has between 6 and 13
			// entries.
			listMenu.Add(new Model.Menu
			{
				Title = ListNotificationAppPage.TitlePage,
				IconSource = ListNotificationAppPage.IconNameMenu,
				MenuAction = TypeMenuAction.openScreen,
				ShowNotificationQuantity = true,
				NotificationQuantity = userMobile == null ? 0 : userMobile.NotificationQuantity,
				TargetType = typeof(ListNotificationAppPage)
			});

            listMenu.Add(new Model.Menu
			{
				Title = AboutPage.TitlePage,
				IconSource = AboutPage.IconNameMenu,
				MenuAction = TypeMenuAction.openScreen,
				ShowNotificationQuantity = false,
				TargetType = typeof(AboutPage)                    
			});

			// Exit has no target type; its exit action makes NavigationMenu start Unregistration
			// instead of navigating.
			listMenu.Add(new Model.Menu
			{
				Title = AppResource.Exit,
				IconSource = "ic_exit_light.png",
				MenuAction = TypeMenuAction.exit,
				ShowNotificationQuantity = false,
				TargetType = null
			});

			// Assigned once the list is complete, so the view never shows a partly built menu.
			lstMenu.ItemsSource = listMenu;
		}

		/// <summary>
		/// Navigation Menu
		/// </summary>
		/// <param name="menu">Model Menu</param>
		protected async void NavigationMenu(Model.Menu menu)
		{
			// Every path, including early returns, passes through finally, which clears IsLoading
			// and hides the menu.
			IsLoading = true;

			try
			{
				if (menu != null)
				{
					if (menu.MenuAction == TypeMenuAction.exit)
					{
						// Clears the highlight on the exit row before the confirmation dialog.
						lstMenu.SelectedItem = null;

						// Unregistration is async void and not awaited, so HideMenu in finally
						// runs while the confirmation dialog is still open.
						Unregistration();
					}
					else
					{
						// Both navigating and custom actions require a valid access period; when
						// it fails, nothing happens except hiding the menu.
						if (!await UserBase.GetInstance().IsAccessPeriodValid())
							return;
                        
						// Only openScreen and custom act here; any other action value does
						// nothing.
						if (menu.MenuAction == TypeMenuAction.openScreen)
							_delegateMenu.NavigateTo(menu);
						else if (menu.MenuAction == TypeMenuAction.custom)
						{
							var customAction = menu.CustomAction;
							// A custom entry without an action is ignored.
							if (customAction == null)
								return;

							customAction.ExecuteCustomAction(menu);
						}
					}
				}
			}
			finally
			{
				IsLoading = false;

				_delegateMenu.HideMenu();
            }
		}

		/// <summary>
		/// Refresh Quantity 
		/// </summary>
		/// <param name="dicQuantity">Dic Type Quantity</param>
		protected void RefreshNotification(Dictionary<Type, int> dicQuantity)
		{
			// Updates badge counts in place on listMenu. Example: {ListNotificationAppPage: 3}
			// finds the first entry with a badge and that target type and sets its count to 3; a
			// key with no matching badged entry is skipped.
			try
			{
				lstMenu.BeginRefresh();

				foreach (var type in dicQuantity.Keys)
				{
					if (listMenu.Exists(m => m.ShowNotificationQuantity && m.TargetType == type))
					{
						listMenu.Find(m => m.ShowNotificationQuantity && m.TargetType == type).NotificationQuantity = dicQuantity[type];
					}
				}

				// The list is a plain List with no change notifications, so ItemsSource is cleared
				// and set again to make the cells rebind and show new counts.
				lstMenu.ItemsSource = null;
				lstMenu.ItemsSource = listMenu;
			}
			finally
			{
				// EndRefresh runs even if an update throws, so the refresh state is not left on.
				lstMenu.EndRefresh();
			}

			if (listMenu != null && listMenu.Count > 0)
			{
				// Returns to the top without animation after rebinding.
				lstMenu.ScrollTo(listMenu[0], ScrollToPosition.Start, false);
			}
		}

		/// <summary>
		/// Unregistration
		/// </summary>
		public virtual async void Unregistration()
		{
			// Nothing is changed unless the user confirms; answering No simply returns.
			try
			{
				if (await DisplayAlert(AppResource.Exit, AppResource.ExitConfirmation, AppResource.Yes, AppResource.No))
				{
					IsLoading = true;

					// The tracking id is cleared before the unregister call, so it stays cleared
					// even if that call fails.
					ApiMobile.TrackingId = null;

					// Uses this.server as stored by LoadData.
					await UnregistrationUser.GetInstance().TaskUnregistration(this.server);

					// Logout is reached only after unregistration completes without an exception;
					// on failure an alert is shown and the user stays signed in.
					_delegateMenu.Logout();
				}
			}
			catch (ExceptionBase e)
			{
				await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
			}
			catch (System.Net.WebException)
			{
				await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
			}
			catch (Exception)
			{
				await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
			}
			finally
			{
				IsLoading = false;
			}
		}
		#endregion

		#region Task

		/// <summary>
		/// Task API: UserMobile 
		/// </summary>
		protected async Task<UserMobile> GetTaskUserMobile()
		{
			// Each API call below is synchronous, so it runs through Task.Factory.StartNew to keep
			// the wait off the calling thread; each call passes the ticket from the stored
			// authentication.
			return await Task.Factory.StartNew(() =>
			{
				// Unlike the other tasks, this uses this.server, so it relies on LoadData having
				// set it first.
				ApiUser ws = new ApiUser(this.server);
				return ws.GetUserMobile(new DataAuthentication().GetAuthentication().Ticket);
			});
		}

        protected async Task<bool> GetTaskUserPublishVideo()
        {
            return await Task.Factory.StartNew(() =>
            {
                // The remaining tasks read the server from DataServer on every call instead of the
                // page field.
                ApiPublishVideo ws = new ApiPublishVideo(new DataServer().GetServer());
                return ws.UserPublishVideo(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

		protected async Task<bool> GetTaskHasTaskMilesScore()
		{
            return await Task.Factory.StartNew(() =>
			{
				ApiMiles ws = new ApiMiles(new DataServer().GetServer());
				return ws.HasTaskMilesScore(new DataAuthentication().GetAuthentication().Ticket);
			});
		}

        protected async Task<bool> GetTaskLibraryCategoryPage()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary ws = new ApiDocumentsLibrary(new DataServer().GetServer());
                return ws.LibraryCategoryPage(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

		protected async Task<bool> GetTaskHasTrackAccess()
		{
			return await Task.Factory.StartNew(() =>
			{
				ApiTrack ws = new ApiTrack(new DataServer().GetServer());
				return ws.TrackAccess(new DataAuthentication().GetAuthentication().Ticket);
			});
		}
		#endregion

		#region Method Home

		/// <summary>
		/// Interface IHomePage
		/// </summary>
		/// <param name="targetType">Type of screen</param>
		public async void OpenPage(Type targetType)
		{
			// Same access period gate as menu taps, then navigation is handed to the delegate by
			// page type.
			if (!await Base.UserBase.GetInstance().IsAccessPeriodValid())
				return;

			_delegateMenu.NavigateTo(targetType);
		}

		/// <summary>
		/// Interface IHomePage
		/// </summary>
		/// <param name="targetType">Type of screen</param>
		/// <param name="parameters">Screen parameters</param>
		public async void OpenPage(Type targetType, string parameters)
		{
			if (!await Base.UserBase.GetInstance().IsAccessPeriodValid())
				return;

			// Parameters are passed on to the delegate as given.
			_delegateMenu.NavigateTo(targetType, parameters);
		}
		#endregion

		/// <summary>
		/// Implemented by the host of the page: navigation by menu entry or by page type, hiding
		/// the menu after each tap, and ending the session after confirmed unregistration.
		/// </summary>
		public interface IMenu
		{
			void NavigateTo(Model.Menu menu);

			void NavigateTo(Type targetType);

			void NavigateTo(Type targetType, string parameters);

			void HideMenu();

			void Logout();

		}

		/// <summary>
		/// Called by NavigationMenu for entries whose action is custom, receiving the tapped entry.
		/// </summary>
		public interface IMenuCustomAction
		{
			void ExecuteCustomAction(Model.Menu item);
		}
	}
}
