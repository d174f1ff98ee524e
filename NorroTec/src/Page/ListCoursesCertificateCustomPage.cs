/*
 * Presents a certificate list by building a ListCoursesPage with a FilterCourse whose StatusType
 * is "AP" and reusing that page's Content as this page's body. Opening a course from that list
 * pushes a DetailCoursePage for the course and its LastEnroll. All setup runs from the private
 * constructor, so instances come only through GetInstance.
 */
using System;
using System.Net;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.CellView;
using NorroTec.Core.Resource;
using static NorroTec.Core.Page.FilterCoursesPage;
using NorroTec.Core.Page;
using NorroTec.Core.Model;

namespace NorroTec.Page
{
    public class ListCoursesCertificateCustomPage : ContentPageBase
    {
        /// <summary>
        /// Static controller that GetInstance consults to choose between direct construction and an
        /// instance it supplies.
        /// </summary>
        private static InstancesController<ListCoursesCertificateCustomPage> ictrl = new InstancesController<ListCoursesCertificateCustomPage>();

        /// <summary>
        /// The embedded list page, whose Content becomes this page's layout and whose OnOpenDetail
        /// event drives navigation.
        /// </summary>
        private ListCoursesPage listCoursesPage;

        public static string TitlePage { get { return "Certificados"; } }
        /// <summary>
        /// Chooses between a light and a dark icon file through Utility.
        /// </summary>
        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_history_light.png", "ic_history_dark.png"); } }
        public static string IconNameMenu { get { return "ic_history.png"; } }
        public static string IconNameHome { get { return "ic_history_home.png"; } }

        public static ListCoursesCertificateCustomPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new ListCoursesCertificateCustomPage();
            else
                return ictrl.GetInstance();
        }

        /// <summary>
        /// Private, so outside code can obtain instances only through GetInstance.
        /// </summary>
        [IoCConstructor(0)]
        private ListCoursesCertificateCustomPage() : base()
        {
            this.PreInit();
            this.Initialize();
            TrackAppPage(TitlePage);
        }

        private void PreInit()
        {
            this.BackHome = true;
            this.Title = ListCoursesCertificateCustomPage.TitlePage;
            this.Icon = ListCoursesCertificateCustomPage.IconNamePage;
            this.BackgroundColor = Color.White;
        }

        private void Initialize()
        {
            this.LoadData();
        }

        /// <summary>
        /// The handler is attached before the content is installed. Any exception raised while
        /// building the list or its layout becomes an alert instead of leaving this async void
        /// method.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                FilterCourse filter = new FilterCourse() 
                {
                    StatusType = "AP"
                };
                this.listCoursesPage = new ListCoursesPage(filter, this);

                // The handler awaits the push itself, so each course that is opened adds its own
                // DetailCoursePage to the navigation stack.
                this.listCoursesPage.OnOpenDetail += async (object v, Course course) => 
                {
                    var page = new DetailCoursePage(course, course.LastEnroll, true, false);
                    await this.Navigation.PushAsync(page, true);
                };

                this.createLayout(listCoursesPage.Content);
                              
            }
            catch (ExceptionBase eB)
            {
                await DisplayAlert(AppResource.Connection, eB.Message, AppResource.OK);
            }
            catch (WebException ex)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Ends the loading state after success or after any of the three alerts.
                this.IsLoading = false;
            }
        }
    }
}
