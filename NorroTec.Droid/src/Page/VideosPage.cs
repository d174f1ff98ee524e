/*
 * Defines two pages. VideosPage fills its content asynchronously from a library list filtered by a
 * server-configured tag. ListCoursesCustomPage is a course list whose PreInit sets its own title,
 * icon and back-home behaviour. The VideosPage constructor sets its appearance, starts LoadData
 * without awaiting it and records the page view. LoadData fetches the server, resolves the tag on
 * a background task and then swaps in the ListLibraryPage content. Failures surface as alerts
 * chosen by exception type, and IsLoading is cleared in every case.
 */
using Android.Content;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Page;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Page
{
    public class VideosPage : ContentPageBase
    {
        private ListLibraryPage listLibraryPage;

        public static String TitlePage
        {
            get { return Core.Resource.AppResource.Videos; }
        }

        public static String IconNamePage
        {
            get { return Core.Base.Utility.GetResourceNavigationBar("ic_video_light.png", "ic_video_dark.png"); }
        }

        public static string IconNameMenu
        {
            get { return "ic_video_light.png"; }
        }

        public static string IconNameHome
        {
            get { return Core.Base.Utility.GetResourceHome("ic_video_light.png", "ic_video_dark.png"); }

        }

        /// <summary>
        /// Copied into the library page only when LoadData reaches that assignment, so it takes
        /// effect only if set before then.
        /// </summary>
        public int OpenLibraryId { get; set; }

        #region Construtores

        public static VideosPage GetInstance()
        {
            return new VideosPage();
        }

        public VideosPage()
        {
            PreInit();
            // LoadData is async void, so the constructor can return before loading finishes, and
            // Content stays unset until it does.
            Initialize();

            TrackAppPage("Videos");
        }

        #endregion



        private void PreInit()
        {
            this.BackHome = true;
            this.Title = TitlePage;
            this.Icon = IconNamePage;
            this.BackgroundColor = Xamarin.Forms.Color.White;
        }

        private void Initialize()
        {
            LoadData();
        }

        #region Load Data

        /// <summary>
        /// Every exception is caught here because an async void method gives callers no task
        /// through which to observe failures.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                IsLoading = true;

                // getTaskTagMobileVideos reads server, so this await must complete before the tag
                // is requested.
                server = await getServerAsync();

                string tagMobileVideos = await getTaskTagMobileVideos();

                listLibraryPage = ListLibraryPage.GetInstanceWithCategoriesAndTags(null, tagMobileVideos, this);
                listLibraryPage.OpenLibraryId = OpenLibraryId;

                // Only the list page's Content view is used; it is shown inside this page.
                var oContent = listLibraryPage.Content;


                Content = oContent;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase shows its own message, WebException shows the generic connection
                // text, and any other exception shows the generic error message.
                await DisplayAlert(Core.Resource.AppResource.Connection, ex.Message, Core.Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(Core.Resource.AppResource.Connection, Core.Resource.AppResource.ConnectionError, Core.Resource.AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(Core.Resource.AppResource.Error, Core.Resource.AppResource.ErrorGenericMessage, Core.Resource.AppResource.OK);
            }
            finally { IsLoading = false; }
        }

        protected async Task<string> getTaskTagMobileVideos()
        {
            // The blocking GetParam call runs on a thread-pool task so the awaiting UI code is not
            // held up.
            return await Task.Factory.StartNew<string>(() =>
            {
                ApiSysInfo sysInfoService = new ApiSysInfo(server);
                string taskTagMobileVideos = sysInfoService.GetParam(new DataAuthentication().GetAuthentication().Ticket, "Custom.Mobile.LibraryTag.MobileVideos");

                // A null or empty parameter falls back to the default; for example, a server reply
                // of "" yields the tag "MobileVideos".
                if (!String.IsNullOrEmpty(taskTagMobileVideos))
                {
                    return taskTagMobileVideos;
                }
                else
                {
                    return "MobileVideos";
                }
            });
        }

        #endregion
    }

    /// <summary>
    /// Its constructors only forward to ListCoursesPage; the only change is the page setup in
    /// PreInit.
    /// </summary>
    public class ListCoursesCustomPage : NorroTec.Core.Page.ListCoursesPage
    {
        #region Propriedade(s)

        public static String TitlePage
        {
            get { return "Catálogo de Cursos"; }
        }

        #endregion

        public ListCoursesCustomPage()
        {
        }

        public ListCoursesCustomPage(string courseType)
            : base(courseType)
        {
        }

        public ListCoursesCustomPage(FilterCoursesPage.FilterCourse filter, ContentPageBase currentPage)
            : base(filter, currentPage)
        { }

        /// <summary>
        /// Overrides the base setup: the title comes from this class's fixed TitlePage, while Icon
        /// uses the inherited IconNamePage.
        /// </summary>
        public override void PreInit()
        {
            this.BackHome = true;
            this.Title = TitlePage;
            this.Icon = IconNamePage;
            this.BackgroundColor = Xamarin.Forms.Color.White;
        }
    }
}
