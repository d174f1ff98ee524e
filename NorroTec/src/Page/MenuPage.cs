/*
 * Builds the app's side menu on top of the core menu page: the delegate constructor restyles the
 * inherited controls, and LoadMenu fills lstMenu once permissions are known. LoadMenu first awaits
 * the inherited LoadPermission and then LoadCustomPermission. LoadCustomPermission sets three
 * flags from separate ApiHistoricCategory calls, each run on a background task with the stored
 * server and authentication ticket. Only after both loads finish is the fixed-order list of
 * entries built and bound, with the tracking and assessment entries added only when their checks
 * pass.
 */
using NorroTec.Api;
using NorroTec.Base;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Page
{
    public class MenuPage : NorroTec.Core.Page.MenuPage
    {
        /// <summary>
        /// Both flags start false and keep that value if LoadCustomPermission fails before setting
        /// them; they are protected so subclasses can read them.
        /// </summary>
        protected bool HasHistoricCategoryAdmin = false;
        protected bool HasHistoricCategoryConsult = false;

        /// <summary>
        /// Other code can read whether the user is a manager, but only this class sets it, in
        /// LoadCustomPermission.
        /// </summary>
        public bool IsManager { get; private set; } = false;

        /// <summary>
        /// This constructor leaves the base styling untouched; only the delegate constructor below
        /// applies the custom colors.
        /// </summary>
        public MenuPage() : base()
        {

            
        }

        public MenuPage(NorroTec.Core.Page.MenuPage.IMenu delegateMenu) : base(delegateMenu)
        {
            // #eeeeef at 80% alpha gives a slightly translucent light background. The list,
            // separators and title are made transparent so that background shows through.
            BackgroundColor = Color.FromHex("#eeeeef").MultiplyAlpha(0.8);

            lstMenu.BackgroundColor = Color.Transparent;
            lstMenu.SeparatorColor = Color.Transparent;

            pageTitle.BackgroundColor = Color.Transparent;

            lblUserName.TextColor = Color.FromHex("#000000");

            imgAvatar.BorderColor = Color.FromHex("#000000");
        }

        #region Métodos

        /// <summary>
        /// Preenchendo menu
        /// </summary>
        protected override async void LoadMenu()
        {
            // The two loads run in sequence and both finish before listMenu is built, so
            // permission state such as HasTrackAccess is read only after loading. Because this
            // method is async void, callers cannot await it, and the menu is bound only once the
            // loads complete.
            await LoadPermission();
            await LoadCustomPermission();

            // A new list is created on every call, so a reload replaces the menu rather than
            // appending to it; entries are shown in the order they are added.
            listMenu = new List<Core.Model.Menu>();
            listMenu.Add(new Core.Model.Menu { Title = HomePage.TitlePage, IconSource = "ic_home.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(HomePage) });
            
            // Tracking requires both the Tracking functionality to be enabled and HasTrackAccess
            // to be true.
            if (Functionality.ValidateFunctionality(TypeFunctionality.Tracking) && HasTrackAccess)
            {
                listMenu.Add(new Core.Model.Menu { Title = ListTrackPage.TitlePage, IconSource = "ic_track.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(ListTrackPage) });
            }

            listMenu.Add(new NorroTec.Core.Model.Menu { Title = ListCoursesCustomPage.TitleCustomPage, IconSource = "ic_course.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(ListCoursesCustomPage) });
            listMenu.Add(new NorroTec.Core.Model.Menu { Title = VideosPage.TitlePage, IconSource = VideosPage.IconNameMenu, MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(VideosPage) });
            
            if (Functionality.ValidateFunctionality(TypeFunctionality.Evaluation))
            {
                // The pending assessment count comes from userMobile and falls back to 0 when
                // userMobile is null; the notification entry below uses the same fallback.
                listMenu.Add(new Core.Model.Menu { Title = ListAssessmentPage.TitlePage, IconSource = "ic_assessment.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = true, NotificationQuantity = (userMobile == null) ? 0 : userMobile.AssessmentPending, TargetType = typeof(ListAssessmentPage) });
            }

            listMenu.Add(new Core.Model.Menu { Title = ListCoursesCertificateCustomPage.TitlePage, IconSource = ListCoursesCertificateCustomPage.IconNameMenu, MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(ListCoursesCertificateCustomPage) });
            listMenu.Add(new Core.Model.Menu { Title = ListNotificationAppPage.TitlePage, IconSource = "ic_notification.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = true, NotificationQuantity = (userMobile == null) ? 0 : userMobile.NotificationQuantity, TargetType = typeof(ListNotificationAppPage) });
            listMenu.Add(new Core.Model.Menu { Title = AboutPage.TitlePage, IconSource = "ic_help.png", MenuAction = TypeMenuAction.Scroll, ShowNotificationQuantity = false, TargetType = typeof(AboutPage) });
            // TargetType is null for this entry; it is told apart from the others by
            // TypeMenuAction.Logout instead.
            listMenu.Add(new Core.Model.Menu { Title = AppResource.Exit, IconSource = "ic_exit.png", MenuAction = TypeMenuAction.Logout, ShowNotificationQuantity = false, TargetType = null });

            lstMenu.ItemsSource = listMenu;


        }

        /// <summary>
        /// Recupera as permissões do utilizador.
        /// </summary>
        protected virtual async Task LoadCustomPermission()
        {
            try
            {
                // The three calls run one after another; if one throws, the later flags are not
                // updated and keep their previous values. ExceptionBase shows its own message,
                // WebException shows the connection error, and anything else shows the generic
                // error. finally always clears IsLoading.
                IsLoading = true;

                HasHistoricCategoryAdmin = await GetTaskHasHistoricCategoryAdmin();
                HasHistoricCategoryConsult = await GetTaskHasHistoricCategoryConsult();
                IsManager = await GetIsManager();
            }
            catch (ExceptionBase ex)
            {
                await this.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        protected async Task<bool> GetTaskHasHistoricCategoryAdmin()
        {
            return await Task.Factory.StartNew(() => {
                // Each helper below builds a new ApiHistoricCategory from DataServer's server and
                // sends the stored ticket. The synchronous call runs inside Task.Factory.StartNew,
                // so awaiting it does not block the UI thread.
                var api = new ApiHistoricCategory(new DataServer().GetServer());

                return api.HasTaskHasHistoricCategoryAdmin(
                    new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected async Task<bool> GetTaskHasHistoricCategoryConsult()
        {
            return await Task.Factory.StartNew(() => {
                var api = new ApiHistoricCategory(new DataServer().GetServer());

                return api.HasTaskHistoricCategoryConsult(
                    new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected async Task<bool> GetIsManager()
        {
            return await Task.Factory.StartNew(() => {
                var api = new ApiHistoricCategory(new DataServer().GetServer());

                return api.IsManager(
                    new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected async Task<bool> GetHasAccess()
        {
            return await Task.Factory.StartNew(() => {
                var api = new ApiHistoricCategory(new DataServer().GetServer());

                return api.HasAccess(
                    new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        #endregion
    }
}
