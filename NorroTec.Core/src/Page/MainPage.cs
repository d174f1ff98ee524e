/*
 * Acts as the app's master-detail shell: a menu page sits in Master and a custom navigation page
 * in Detail holds the screens the user moves through. The constructor stores any notification
 * text, sets the title, builds the menu and opens a first page picked from that text, so the text
 * must be stored before Initialize runs. Menu items and other callers reach screens through the
 * NavigateTo overloads, which call each page type's static GetInstance by reflection and hand the
 * result to OpenPage. OpenPage either replaces the Detail stack and restyles its bar, or pushes
 * onto it.
 */
using System;
using System.Linq;
using System.Reflection;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.PushNotificationApp;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
	public class MainPage : MasterDetailPage, MenuPage.IMenu
	{
		#region Ioc
		static private InstancesController<MainPage> ictrl = new InstancesController<MainPage>();

		public static MainPage GetInstance(string notificationContent)
		{
			// With no custom registration the page is built directly; otherwise the controller's
			// GetInstance is called with index 0 and the notification text.
			if (!ictrl.HasCustom())
				return new MainPage(notificationContent);

			return ictrl.GetInstance(0, notificationContent);
		}

		[IoCConstructor()]
		protected MainPage(string notificationContent)
		{
			this.notificationContent = notificationContent;

			PreInit();
			Initialize();
		}
		#endregion

		public virtual void PreInit()
		{
			Title = AppResource.AppName;
		}

		public virtual void Initialize()
		{
			// Master must be assigned before DefinePageInitial, since every path to HomePage casts
			// Master to HomePage.IHomePage.
			Master = MenuPage.GetInstance(this);
			OpenPage(DefinePageInitial());
			IsPresentedChanged += MainPage_IsPresentedChanged;

			MasterBehavior = MasterBehavior.SplitOnPortrait;
		}
		/// <summary>
		/// Read by DefinePageInitial; OpenPageByNotificationTag overwrites it before choosing a
		/// page again.
		/// </summary>
		private string notificationContent;
		public void MainPage_IsPresentedChanged(object sender, EventArgs e)
		{
			// The menu reloads its data each time it is shown, not once at start.
			if (IsPresented)
			{
				((MenuPage)Master).LoadData();
			}
		}
		protected override bool OnBackButtonPressed()
		{
			var currentPage = ((NavigationPageCustom)this.Detail).CurrentPage;

			// Pages marked BackHome send the back button to a fresh Home page instead of popping;
			// returning true stops the platform from handling it as well.
			if (currentPage is ContentPageBase && ((ContentPageBase)currentPage).BackHome)
			{
				OpenPage(HomePage.GetInstance((HomePage.IHomePage)this.Master));
				return true;
			}

			return base.OnBackButtonPressed();
		}

		public virtual void OpenPage(Xamarin.Forms.Page page)
		{
			var customization = CustomizationApp.GetCustomization();

			// Home, the first page, or any page when openMainPagesInDetail is set, replaces the
			// whole Detail stack; other pages are pushed onto the current one.
			if (page is HomePage || this.Detail == null || Client.GetInstance().openMainPagesInDetail)
			{
				// The bar colours are set through an implicit style for NavigationPageCustom,
				// rebuilt from the current customization on each replacement.
				this.Detail = new NavigationPageCustom(page);

				var style = new Style(typeof(NavigationPageCustom))
				{
					Setters =
						  {
							   new Setter
							   {
									 Property = NavigationPage.BarBackgroundColorProperty,
									 Value = customization.NavigationBarBackgroundColor
							   },
							   new Setter
							   {
									Property = NavigationPage.BarTextColorProperty,
									Value = customization.NavigationBarTextColor
							   }
						  }
				};

				// Adding a Style keys it by its target type's full name, so a second Add would
				// clash; later calls overwrite the existing entry.
				if (!Application.Current.Resources.ContainsKey(typeof(NavigationPageCustom).FullName))
					Application.Current.Resources.Add(style);
				else
					Application.Current.Resources[typeof(NavigationPageCustom).FullName] = style;
			}
			else
			{
				// The push is not awaited, so OpenPage returns before the animation ends.
				Detail.Navigation.PushAsync(page, true);
			}
		}

		/// <summary>
		/// Maps notification text to a starting page, falling back to Home when the text is empty,
		/// unrecognised, malformed or yields no page.
		/// </summary>
		private Xamarin.Forms.Page DefinePageInitial()
		{
			if (!String.IsNullOrEmpty(notificationContent))
			{
				switch (Utility.GetNotificationType(this.notificationContent))
				{
					case NotificationType.Announcement:
						// The id follows the first colon, e.g. "x:42" opens the notification list
						// with OpenNotificationId 42; a non-numeric id breaks out to Home.
						if (this.notificationContent.Contains(":"))
						{
							try
							{
								var id1 = 0;

								if (Int32.TryParse(this.notificationContent.Split(':')[1], out id1))
								{
									var page = ListNotificationAppPage.GetInstance();
									page.OpenNotificationId = id1;

									return page;
								}
							} catch { }
						}

						break;
					case NotificationType.Content:
						// Expects two colon pairs split by a semicolon, e.g. "a:12;b:7" gives
						// course 12 and module 7; the catch turns a missing segment into the Home
						// fallback.
						if (this.notificationContent.Contains(";") && this.notificationContent.Contains(":"))
						{
							try
							{
								var courseID = 0;
								var moduleID = 0;

								if (Int32.TryParse(this.notificationContent.Split(';')[0].Split(':')[1], out courseID) && Int32.TryParse(this.notificationContent.Split(';')[1].Split(':')[1], out moduleID))
								{
									var page = LibraryBusiness.GetInstance().GetPageByCategory(moduleID, courseID);

									if (page != null)
										return page;
								}
							} catch { }
						}
						break;
					case NotificationType.Tag:
						if (this.notificationContent.Contains(";") && this.notificationContent.Contains(":"))
						{
							try
							{
								var courseID = 0;
								// The tag is the text after the colon of the second segment, e.g.
								// "a:12;b:news" gives course 12 and tag "news".
								var tag = this.notificationContent.Split(';')[1].Split(':')[1];

								if (Int32.TryParse(this.notificationContent.Split(';')[0].Split(':')[1], out courseID) && !String.IsNullOrEmpty(tag))
								{
									var page = LibraryBusiness.GetInstance().GetPageByTag(tag, courseID);

									if (page != null)
										return page;
								}
							}
							catch { }
						}

						break;
					case NotificationType.Assessment:
						return ListAssessmentPage.GetInstance();
					case NotificationType.CustomNotification:
						var homePage = HomePage.GetInstance((HomePage.IHomePage)this.Master);

						// The result of GetPage is discarded; Home is returned either way.
						DefineCustomPage.GetInstance(homePage).GetPage(this.notificationContent);

						return homePage;
				}
			}

			return HomePage.GetInstance((HomePage.IHomePage)this.Master);
		}

		public virtual void OpenPageByNotificationTag(string notificationContent)
		{
			this.notificationContent = notificationContent;

			var page = DefinePageInitial();

			OpenPage(page);
		}

		public void NavigateTo(NorroTec.Core.Model.Menu menu)
		{
			if (menu == null)
				return;

			if (menu.MenuAction == TypeMenuAction.openScreen)
			{
				// Home pages need the Master as IHomePage, so they cannot go through the
				// parameterless reflective call.
				if (menu.TargetType == typeof(HomePage) || menu.TargetType.IsSubclassOf(typeof(HomePage)))
				{
					var page = HomePage.GetInstance((HomePage.IHomePage)this.Master);
					OpenPage(page);
				}
				else
				{
					// FlattenHierarchy lets an inherited public static GetInstance() be found; a
					// target type lacking one leaves GetMethod null and Invoke throws. Actions
					// other than openScreen and exit do nothing.
					var page = (Xamarin.Forms.Page)menu.TargetType.GetMethod("GetInstance", BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, new Type[0], null).Invoke(this, null);
					OpenPage(page);
				}
			}
			else if (menu.MenuAction == TypeMenuAction.exit)
			{
				Logout();
			}
		}

		public void NavigateTo(Type targetType)
		{
			var page = (Xamarin.Forms.Page)targetType.GetMethod("GetInstance", BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, new Type[0], null).Invoke(this, null);
			OpenPage(page);
		}

		public void NavigateTo(Type targetType, string parameters)
		{
			// Only a GetInstance overload taking exactly one string matches here.
			var page = (Xamarin.Forms.Page)targetType.GetMethod("GetInstance", BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null).Invoke(this, new object[] { parameters });
			OpenPage(page);
		}

		public void HideMenu()
		{
			this.IsPresented = false;
		}

		public void Logout()
		{
			App.Instance.Logout();
		}
	}
}
