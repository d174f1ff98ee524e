/*
 * Hosts the app's master/detail shell. The constructor stores an optional push-notification
 * payload, installs the menu as the master page and picks the first detail page from that payload.
 * Later navigation from the menu, by type or by the back button goes through OpenPage. OpenPage
 * either replaces the detail with a freshly styled navigation page or pushes onto the existing
 * one. Target pages are created by reflection through their public static GetInstance method, and
 * opening the menu makes the menu page reload its data.
 */
using System;
using System.Linq;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Message;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.Custom;
using System.Reflection;
using NorroTec.Core.Valid;
using NorroTec.Core.Library;
using NorroTec.Core.Component;
using NorroTec.Core.Base;
using NorroTec.Core.PushNotificationApp;
using NorroTec.Core.Business;

namespace NorroTec.Core.Page
{
    public class MainPage : Xamarin.Forms.MasterDetailPage, MenuPage.IMenu
    {
		private static InstancesController<MainPage> ictrl = new InstancesController<MainPage>();

		/// <summary>
		/// Builds a plain MainPage unless ictrl reports a custom registration. In that case
		/// creation is delegated to ictrl with constructor index 0 and the same payload.
		/// </summary>
		public static MainPage GetInstance(string notificationContent)
		{
			if (!ictrl.HasCustom())
				return new MainPage(notificationContent);
			else
				return ictrl.GetInstance(0, notificationContent);
		}

		private string notificationContent;

		[IoCConstructorAttribute(0)]
		protected MainPage(string notificationContent)
		{
			// Must be stored before Initialize runs, because DefinePageInitial reads it to choose
			// the first detail page.
			this.notificationContent = notificationContent;

			// PreInit sets the title before Initialize builds the master and detail, and
			// subclasses can override either step.
			PreInit();
			Initialize();
		}

		public virtual void PreInit()
		{
			this.Title = AppResource.AppName;
		}

		public virtual void Initialize()
		{		
			// Master must be assigned first, because DefinePageInitial and the home-page paths
			// cast it to HomePage.IHomePage.
			this.Master = MenuPage.GetInstance(this);
            
			var page = DefinePageInitial();
			// Detail is still null at this point, so OpenPage takes its replace branch and creates
			// the navigation stack.
			this.OpenPage(page);

            this.IsPresentedChanged += MainPage_IsPresentedChanged;

            this.MasterBehavior = Xamarin.Forms.MasterBehavior.SplitOnPortrait;
		}

        public void MainPage_IsPresentedChanged(object sender, System.EventArgs e)
        {
            // Menu data reloads only when the menu is shown, not when it is hidden.
            if (IsPresented)
            {
                ((MenuPage)this.Master).LoadData();
            }
        }

		protected override bool OnBackButtonPressed()
		{
			// Detail is cast to NavigationPageCustom, the type OpenPage assigns to it.
			var page = ((NorroTec.Core.Custom.NavigationPageCustom)this.Detail).CurrentPage;
			
			// A page flagged BackHome returns to the home page instead of popping. Returning true
			// tells the platform the press was handled.
			if (page is ContentPageBase && ((ContentPageBase)page).BackHome)
			{
				this.OpenPage(HomePage.GetInstance((HomePage.IHomePage)this.Master));
				return true;
			} 
			else
				return base.OnBackButtonPressed();
		}

		public virtual void OpenPage(Xamarin.Forms.Page page)
		{
			// The customization supplies the bar colours applied to the new navigation style
			// below.
			var customization = CustomizationApp.GetCustomization();

            // The home page, the first page, or every page when the client opens main pages in
            // detail, replaces the whole navigation stack; other pages are pushed onto the current one.
            if (page is HomePage || Detail == null || Client.GetInstance().openMainPagesInDetail)
			{
				Detail = new NorroTec.Core.Custom.NavigationPageCustom(page);

				// The style targets NavigationPageCustom, so every replaced detail picks up the
				// current bar background and text colours.
				var navigationStyle = new Xamarin.Forms.Style(typeof(NavigationPageCustom));
				navigationStyle.Setters.Add(new Xamarin.Forms.Setter() { Property = Xamarin.Forms.NavigationPage.BarBackgroundColorProperty, Value = customization.NavigationBarBackgroundColor });
				navigationStyle.Setters.Add(new Xamarin.Forms.Setter() { Property = Xamarin.Forms.NavigationPage.BarTextColorProperty, Value = customization.NavigationBarTextColor });

				// ResourceDictionary.Add throws on a duplicate key. The style is therefore added
				// on first use and overwritten afterwards, so changed customization colours take
				// effect.
				if (!Xamarin.Forms.Application.Current.Resources.ContainsKey(typeof(NavigationPageCustom).FullName))
					Xamarin.Forms.Application.Current.Resources.Add(navigationStyle);
				else
					Xamarin.Forms.Application.Current.Resources[typeof(NavigationPageCustom).FullName] = navigationStyle;
			}
			else
			{
				// Pushes with animation onto the current detail stack, keeping back history. The
				// call is not awaited.
				Detail.Navigation.PushAsync(page, true);
		    }
        }

        private Xamarin.Forms.Page DefinePageInitial()
        {
            // A null or empty payload skips straight to the home page.
            if (!String.IsNullOrEmpty(notificationContent))
            {
                switch (PushNotificationService.GetNotificationType(notificationContent))
                {
                    // Bulletin payloads carry an id after the first colon. For example, "x:42"
                    // splits into "x" and "42" and opens the notification list with
                    // OpenNotificationId 42. A non-numeric id falls through to the home page.
                    case (int)NotificationType.bulletin:
                        if (notificationContent.Contains(":"))
                        {
                            try
                            {
                                int notificationId = 0;
                                if (int.TryParse(notificationContent.Split(':')[1], out notificationId))
                                {
                                    var listNotificationAppPage = ListNotificationAppPage.GetInstance();
                                    listNotificationAppPage.OpenNotificationId = notificationId;
                                    return listNotificationAppPage;
                                }
                            }
                            catch { }
                        }
                        break;
                    // Expects two ';'-separated parts, each holding a value after ':'. For
                    // example, "a:3;b:7" gives categoryId 3 and typeInformationId 7. A missing
                    // part throws inside the try, and that case and a null page both end at the
                    // home page.
                    case (int)NotificationType.typeInformation:
                        if (notificationContent.Contains(";") && notificationContent.Contains(":"))
                        {
                            try
                            {
                                int categoryId = 0;
                                int typeInformationId = 0;

                                if (int.TryParse(notificationContent.Split(';')[0].Split(':')[1], out categoryId) && int.TryParse(notificationContent.Split(';')[1].Split(':')[1], out typeInformationId))
                                {
                                    var pageByCategoty = LibraryBusiness.GetInstance().GetPageByCategory(typeInformationId, categoryId);
                                    if (pageByCategoty != null)
                                        return pageByCategoty;
                                }
                            }
                            catch { }
                        }
                        break;
                    // Same layout as above, but the second value is kept as a tag string and must
                    // be non-empty.
                    case (int)NotificationType.tagType:
                        if (notificationContent.Contains(";") && notificationContent.Contains(":"))
                        {
                            try
                            {
                                int categoryId = 0;

                                string tag = notificationContent.Split(';')[1].Split(':')[1];

                                if (int.TryParse(notificationContent.Split(';')[0].Split(':')[1], out categoryId) && !string.IsNullOrEmpty(tag))
                                {

                                    var pageByTag = LibraryBusiness.GetInstance().GetPageByTag(tag, categoryId);
                                    if (pageByTag != null)
                                        return pageByTag;
                                }
                            }
                            catch { }
                        }
                        break;
                    case (int)NotificationType.assessment:
                        // Assessment notifications open the assessment list regardless of the rest
                        // of the payload.
                        return ListAssessmentPage.GetInstance();

                    case (int)NotificationType.customPage:

                        // DefineCustomPage receives the home page and the raw payload, and the
                        // home page is returned as the root detail.
                        var page = HomePage.GetInstance((HomePage.IHomePage)this.Master);
                        DefineCustomPage.GetInstance(page).GetPage(notificationContent);
                        return page;
                }
            }
            // Fallback for unknown types and for any payload that could not be parsed or resolved.
            return HomePage.GetInstance((HomePage.IHomePage)this.Master);
        }

		public void NavigateTo(Model.Menu menu)
		{
			// A null menu entry is ignored.
			if (menu == null)
				return;

			if (menu.MenuAction == Enum.TypeMenuAction.openScreen)
			{
				// HomePage and its subclasses go through HomePage.GetInstance, which needs the
				// master as IHomePage.
				if (menu.TargetType == typeof(HomePage) || menu.TargetType.IsSubclassOf(typeof(HomePage)))
				{
					this.OpenPage(HomePage.GetInstance((HomePage.IHomePage)this.Master));
				}
				else
				{
					// Finds a public static parameterless GetInstance, including inherited ones
					// through FlattenHierarchy. If none exists, GetMethod returns null and the
					// Invoke call throws.
					var page = (Xamarin.Forms.Page)menu.TargetType.GetMethod("GetInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy, null, new Type[0], null).Invoke(this, null);
					this.OpenPage(page);
				}				
			}
			else if (menu.MenuAction == Enum.TypeMenuAction.exit)
			{
				this.Logout();
			}
		}

        public void NavigateTo(Type targetType)
        {
            var page = (Xamarin.Forms.Page)targetType.GetMethod("GetInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy, null, new Type[0], null).Invoke(this, null);
            this.OpenPage(page);
        }

        public void NavigateTo(Type targetType, string parameters)
        {
            // Same lookup, but binds the GetInstance overload taking one string and passes the
            // parameters through.
            var page = (Xamarin.Forms.Page)targetType.GetMethod("GetInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy, Type.DefaultBinder, new Type[] { typeof(string) }, null).Invoke(this, new object[] { parameters });
            this.OpenPage(page);
        }

        public void HideMenu()
		{
			// Collapses the menu without changing the detail page.
			this.IsPresented = false;
		}

		public void Logout()
		{
			// Logout is handled by the application object.
			App.Instance.Logout();
		}
    }
}
