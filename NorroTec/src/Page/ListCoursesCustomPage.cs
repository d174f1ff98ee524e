/*
 * Shows the free-course list by reusing ListCoursesPage, replacing only its page settings and its
 * data fetch. The base page calls getTaskData with search text and an optional course type. This
 * class turns the inherited filter, paging fields and server into one ApiCourseCustom enrollment
 * query, run off the UI thread.
 */
using NorroTec.Api;
using NorroTec.Base;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Page
{
    public class ListCoursesCustomPage : ListCoursesPage
    {
        #region Atributos

        private ListCoursesPage listCoursesPage;

        #endregion

        #region Propriedades

        public static string TitleCustomPage
        {
            get
            {
                return "Cursos Livres";
            }
        }

        /// <summary>
        /// Passes a light and a dark icon name to Utility.GetResourceNavigationBar and returns the
        /// string it gives back. IconNameCustomHome does the same through Utility.GetResourceHome.
        /// </summary>
        public static string IconNameCustomPage
        {
            get
            {
                return Utility.GetResourceNavigationBar("ic_course_light.png", "ic_course_dark.png");
            }
        }

        public static string IconNameCustomMenu
        {
            get
            {
                return "ic_course_light.png";
            }
        }


        public static string IconNameCustomHome
        {
            get
            {
                return Utility.GetResourceHome("ic_course_light.png", "ic_course_dark.png");
            }
        }

        #endregion

        #region Construtores

        public ListCoursesCustomPage() : base()
        {
            
        }

        public ListCoursesCustomPage(string courseType) : base(courseType)
        {

        }

        public ListCoursesCustomPage(ContentPageBase currentPage) : base(currentPage)
        {
            
        }

        public ListCoursesCustomPage(Core.Page.FilterCoursesPage.FilterCourse filter, ContentPageBase currentPage) : base(filter, currentPage)
        {
            
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Pré-inicialização de componentes.
        /// </summary>
        public override void PreInit()
        {
            // base.PreInit is not called here, so the page's navigation-back flag, title, icon and
            // background come only from these assignments.
            BackHome = true;
            Title = TitleCustomPage;
            Icon = IconNameCustomPage;
            BackgroundColor = Color.White;
        }

        protected override async Task<List<Course>> getTaskData(string searchText, string courseType = null)
        {
            // The API call is synchronous, so it runs inside a thread-pool task and the caller can
            // await it without blocking the UI thread.
            return await Task.Factory.StartNew(() => {
                var api = new ApiCourseCustom(server);

                // Course type: an explicit courseType wins; otherwise the filter's type is sent,
                // and the All label or a missing filter gives null. Status: the localized
                // Available and WaitingApproval labels map to the fixed strings "Available" and
                // "WaitingApproval", All or no filter gives null, and any other label passes
                // through unchanged. Category and subcategory send each tuple's Item1, or 0
                // without a filter. Example: courseType null, filter.CourseType = AppResource.All
                // and filter.StatusType = AppResource.Available send null and "Available".
                return api.GetListAllEnrollments(
                    new DataAuthentication().GetAuthentication().Ticket,
                    null,
                    null,
                    courseType == null ? filter == null ? null : filter.CourseType == AppResource.All ? null : filter.CourseType : courseType,
                    filter == null ? null : filter.StatusType == AppResource.All ? null : filter.StatusType == AppResource.Available ? "Available" : filter.StatusType == AppResource.WaitingApproval ? "WaitingApproval" : filter.StatusType,
                    pageIndex, pageCount,
                    searchText,
                        false,
                    filter == null ? 0 : filter.Category.Item1,
                    filter == null ? 0 : filter.SubCategory.Item1,
                    "CURSOSLIVRESAPP"
                );
            });
        }

        #endregion
    }
}
