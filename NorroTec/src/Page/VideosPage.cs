/*
 * Shows the video library as its own page by borrowing the content of a ListLibraryPage filtered
 * by one library tag. The constructor sets the title and icon, starts LoadData without waiting for
 * it, and records the page view. LoadData fetches the server and reads the tag from a system
 * parameter, with a fixed fallback. It then builds the library page and replaces this page's
 * content with that page's content.
 */
using NorroTec.Api;
using NorroTec.Base;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Page
{
    public class VideosPage : ContentPageBase
    {
        #region Atributos

        private ListLibraryPage listLibraryPage;

        #endregion

        #region Propriedades

        public static string TitlePage
        {
            get
            {
                return "Videoteca";
            }
        }

        public static string IconNamePage
        {
            get
            {
                return Utility.GetResourceNavigationBar("ic_videos_light.png", "ic_videos_dark.png");
            }
        }

        public static string IconNameMenu
        {
            get
            {
                return "ic_videos.png";
            }
        }

        public static string IconNameHome
        {
            get
            {
                return "ic_videos_home.png";
            }
        }

        /// <summary>
        /// Copied to the library page only when LoadData reaches that step, after its awaits;
        /// changes made later are not passed on.
        /// </summary>
        public int OpenLibraryId { get; set; } = 0;

        #endregion

        #region Construtores
        /// <summary>
        /// Hides the base GetInstance with new. Each call returns a fresh page, which starts
        /// loading at once.
        /// </summary>
        public static new VideosPage GetInstance()
        {
            return new VideosPage();
        }

        public VideosPage() : base()
        {
            PreInit();
            Initialize();
            // Runs as soon as Initialize returns, which can be before LoadData finishes, since
            // LoadData is async void.
            TrackAppPage("Videos", null, null, false, false);
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Pré-inicialização de componentes.
        /// </summary>
        private void PreInit()
        {
            BackHome = true;
            Title = VideosPage.TitlePage;
            Icon = VideosPage.IconNamePage;
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Inicialização dos componentes.
        /// </summary>
        private void Initialize()
        {
            LoadData();
        }

        /// <summary>
        /// Carrega as informações.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                IsLoading = true;

                // server must be set before getTaskTagMobileVideos runs, because that method reads
                // the field inside its task.
                server = await getServerAsync();
                var _tag = await getTaskTagMobileVideos();
                // Only the tag is supplied; categories are passed as null. Only the library page's
                // Content is shown here, while the ListLibraryPage object stays referenced by the
                // field.
                listLibraryPage = ListLibraryPage.GetInstanceWithCategoriesAndTags(null, _tag, this);
                listLibraryPage.OpenLibraryId = OpenLibraryId;
                Content = listLibraryPage.Content;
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
        protected async Task<string> getTaskTagMobileVideos()
        {
            return await Task.Factory.StartNew(()=> {
                var TagMobileVideos = new Core.Api.ApiSysInfo(server).GetParam(
                    new Core.Data.DataAuthentication().GetAuthentication().Ticket,
                    "Custom.Mobile.LibraryTag.MobileVideos");

                // A null or empty parameter falls back to "MobileVideos"; a configured value such
                // as "Training" is returned unchanged.
                if (!String.IsNullOrEmpty(TagMobileVideos))
                {
                    return TagMobileVideos;
                }

                return "MobileVideos";
            });
        }
        #endregion
    }
}
