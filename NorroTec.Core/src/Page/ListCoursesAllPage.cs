/*
 * Lists all of the user's course enrollments grouped by course type, with text search and a
 * separate filter page, and the type is marked obsolete. LoadData fetches the full list into the
 * list field. Each view update runs that stored list through Filter and then SetupList, so search
 * and filter changes never refetch. FilterCoursesPage returns its choice through ApplyFilter,
 * cells report taps through SelectedCourse, and a static refresh flag causes a reload when the
 * page reappears. The searchText flag links the search handler to the pull-to-refresh command,
 * which BeginRefresh would otherwise make reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorroTec.Core.Page
{
    [Obsolete("Utilize ListCourses a partir do Performa 3.6.2")]
    public class ListCoursesAllPage : ContentPageBase, CellView.CellViewCourseAll.ICellViewCourseAll, FilterCoursesPage.IFilterCoursesPage
    {
        #region Propriedades da Classe
        /// <summary>
        /// Unfiltered result of the last load; it stays null until the first load completes.
        /// </summary>
        private List<Course> list;
        /// <summary>
        /// Null means no filter, and then Filter returns its input unchanged.
        /// </summary>
        private FilterCoursesPage.FilterCourse filter;
        /// <summary>
        /// Set by search_TextChanged before it calls BeginRefresh, which runs RefreshCommand; the
        /// command then skips its reload and clears the flag.
        /// </summary>
        private bool searchText;

        private SearchBar search;
        private ListView lstCourses;
        protected Label lblDataNotFound;

        /// <summary>
        /// Shared by every call to GetInstance to decide whether a registered custom subclass is
        /// built instead.
        /// </summary>
        static InstancesController<ListCoursesAllPage> ictrl = new InstancesController<ListCoursesAllPage>();
        #endregion

        #region Propriedades do Page
        public static string TitlePage {
            get {
                return AppResource.CoursesEnroll;
            }
        }
        /// <summary>
        /// Static so menus and the home screen can show this page's title and icons without
        /// creating it; the navigation and home icons choose a light or dark variant.
        /// </summary>
        public static string IconNamePage {
            get {
                return Utility.GetResourceNavigationBar("ic_course_light.png", "ic_course_dark.png");
            }
        }
        public static string IconNameMenu {
            get {
                return "ic_course_light.png";
            }
        }
        public static string IconNameHome {
            get {
                return Utility.GetResourceHome("ic_course_light.png", "ic_course_dark.png");
            }
        }

        #endregion

        #region Methods Create Instance
        public static ListCoursesAllPage GetInstance()
        {
            // Without a custom registration the page is constructed directly; otherwise the
            // controller builds it, with 0 as the argument.
            if (!ictrl.HasCustom())
            {
                return new ListCoursesAllPage();
            }
            else
            {
                return ictrl.GetInstance(0);
            }
        }
        #endregion

        #region Methods Constructor
        [IoCConstructor]
        protected ListCoursesAllPage()
            : base()
        {
            this.PreInit();
            // Initialize builds the view and also starts the first load, so no separate LoadData
            // call follows.
            this.Initialize();

            TrackAppPage(nameof(ListCoursesAllPage));
        }
        #endregion

        #region Methods Preset
        public virtual void PreInit()
        {
            this.BackHome = true;

            Title = TitlePage;
            Icon = IconNamePage;

            this.BackgroundColor = Color.White;
        }
        public virtual void Initialize()
        {
            this.searchText = false;
            //CAMPO DE BUSCA COM O NOME DO CURSO
            this.search = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent
            };

            this.search.TextChanged += search_TextChanged;

            this.lstCourses = new ListView()
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() => { return new CellViewCourseHeader(); }),
                ItemTemplate = new DataTemplate(() => { return new CellViewCourseAll(this); }),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };

            // Pull-to-refresh reloads from the server, but a refresh started by the search handler
            // only redraws the filtered list.
            this.lstCourses.RefreshCommand = new Command(() => {
                if (!this.searchText)
                {
                    this.LoadData();
                    lstCourses.IsRefreshing = false;
                }
                this.searchText = false;
            });

            this.lblDataNotFound = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };


            //MONTA A TELA ONDE BUSCA E ONDE LISTA OS CURSOS
            var tela = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =  {
                    this.search,
                    this.lstCourses,
                    this.lblDataNotFound
                }
            };

            // This is the only toolbar item the page adds, and ApplyFilter relies on that when it
            // reads ToolbarItems[0].
            this.ToolbarItems.Add(new ToolbarItem()
            {
                Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_light.png" : "ic_action_filter_dark.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => { this.OpenFilter(); })
            });

            this.createLayout(tela);

            //PRIMEIRO ENTRA E CARREGA A LISTA COMPLETA DE CURSOS
            this.LoadData();
        }
        
        #endregion

        #region Events Methods
        /// <summary>
        /// Search narrows the currently filtered list, not the raw list, and does nothing until a
        /// first load has stored one.
        /// </summary>
        void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (list != null)
            {
                var listLocal = new List<CourseType>();
                this.searchText = true;

                try
                {
                    this.lstCourses.BeginRefresh();
                    if(string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        //Voltó a lista completa
                        listLocal = this.SetupList(this.Filter(list));
                    } else
                    {
                        // Matching ignores case by upper-casing both sides. A course matches when
                        // the text occurs in its short name, description, subcategory or type
                        // description; for "math", a subcategory "Applied Mathematics" matches.
                        string s = e.NewTextValue.ToUpper();
                        listLocal = this.SetupList(this.Filter(list).FindAll(delegate (Course c) { return (c.CourseShortName.ToUpper().Contains(s) || c.Description.ToUpper().Contains(s) || c.SubCategoryDescription.ToUpper().Contains(s) || c.CourseTypeDescription.ToUpper().Contains(s)); }));
                    }
                    this.lstCourses.ItemsSource = listLocal;
                    this.lblDataNotFound.IsVisible = listLocal.Count == 0;
                    this.lstCourses.IsVisible = listLocal.Count != 0;
                }
                finally
                {
                    this.lstCourses.EndRefresh();
                }

                // Each group from SetupList holds at least one course, so listLocal[0][0] exists
                // whenever the list is non-empty; scrolling there shows the top of the new
                // results.
                if (listLocal != null && listLocal.Count > 0)
                {
                    this.lstCourses.ScrollTo(listLocal[0][0], ScrollToPosition.Start, false);
                }

            }
        }

        protected override void OnAppearing()
        {
            // CourseCommom.Refresh is a static flag; when it is set, the page reloads and clears
            // it so the reload happens once.
            if (CourseCommom.Refresh)
            {
                this.LoadData();
                CourseCommom.Refresh = false;
            }
        }

        //PASSA BUSCANDO A LISTA DE CURSOS
        async void LoadData()
        {
            try
            {
                this.IsLoading = true;
                // The search text is cleared first so a stale query can't narrow the new data; if
                // a list is already loaded, this fires search_TextChanged against it.
                this.search.Text = string.Empty;
                // The server is resolved before the fetch because getTaskData builds its API
                // client from this field.
                this.server = await this.getServerAsync();
                this.list = await this.getTaskData();

                var listLocal = this.SetupList(this.Filter(list));

                this.lstCourses.ItemsSource = listLocal;
                this.lblDataNotFound.IsVisible = listLocal.Count == 0;
                this.lstCourses.IsVisible = listLocal.Count != 0;
            }
            catch (ExceptionBase ex)
            {
                // Alerts are not awaited, so IsLoading is reset right away. ExceptionBase messages
                // are shown as they are, a WebException gets the connection text, and anything
                // else gets the generic error.
                DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException)
            {
                DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        //MONTA A LISTA SEPARANDO POR CATEGORIA DE CURSO
        List<CourseType> SetupList(List<Course> listCourses)
        {
            // Groups appear in order of each type's first course, and courses keep their input
            // order within a group. For types A, B, A the result is [A: first, third], [B:
            // second]; an empty input gives an empty list.
            List<CourseType> list = new List<CourseType>();
            for (int i = 0; i < listCourses.Count; i++)
            {
                Course itemCourse = listCourses[i];

                // A linear search over the groups built so far, so each type code gets exactly one
                // group.
                CourseType courseType = list.Find(delegate (CourseType D) { return D.CourseTypeCode == itemCourse.CourseType; });

                if (courseType == null)
                {
                    courseType = new CourseType() { CourseTypeCode = itemCourse.CourseType, CourseTypeDescription = itemCourse.CourseTypeDescription };
                    courseType.Add(itemCourse);
                    list.Add(courseType);
                }
                else
                {
                    courseType.Add(itemCourse);
                }
            }

            return list;
        }

        //PEGA A LISTA COMPLETA DE CURSOS DA ALUNO
        private async Task<List<Course>> getTaskData() 
        {
            // The synchronous API call runs on a thread-pool task with fixed arguments, which
            // keeps the UI thread free.
            return await Task.Factory.StartNew( () => {
                var api = new Api.ApiCourse(this.server);
                return api.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, null, null, null, null, 0, 999, null, false, 0, 0);
            });
        }
        #endregion

        #region Methods
        void OpenFilter()
        {
            // The filter page doesn't open during a load; it receives the current filter and this
            // page as the target for its ApplyFilter callback.
            if (!this.IsLoading)
            {
                this.Navigation.PushAsync(FilterCoursesPage.GetInstance(this.filter, this));
            }
        }
        #endregion

        /// <summary>
        /// The type filter runs first, then the status filter. A type of All keeps every course;
        /// otherwise CourseTypeDescription must equal the chosen type. Status Available compares
        /// StatusDescription. Any status other than All keeps only courses with at least one
        /// enrolled class whose status code equals it, and courses with no class list are dropped.
        /// </summary>
        List<Course> Filter(List<Course> listCourses)
        {
            if (this.filter != null)
            {
                List<Course> newList = new List<Course>();

                //ATUALIZA A LISTA PRIMEIRO DO TIPO DOS CURSOS
                if (this.filter.CourseType != AppResource.All)
                {
                    newList = listCourses.FindAll(delegate (Course c) { return c.CourseTypeDescription == this.filter.CourseType; });
                }
                else
                {
                    newList = listCourses;
                }

                //ATUALIZA A LISTA POR DATA DOS CURSOS
                if (this.filter.StatusType == AppResource.Available)
                {
                    newList = newList.FindAll(delegate (Course c) { return c.StatusDescription == AppResource.Available; });
                }
                else if (this.filter.StatusType != AppResource.All)
                {
                    newList = newList.FindAll(
                            delegate (Course c) {
                                return c.ListEnrollClass != null && c.ListEnrollClass.Exists(
                                    delegate (EnrollClass E) {
                                        return (E.EnrollmentStatusCode == this.filter.StatusType);
                                    }
                                ); ;
                            }
                        );
                }

                return newList;
            }
            return listCourses;
        }

        /// <summary>
        /// Called from a course cell; it opens that course's class list titled with the course's
        /// short name.
        /// </summary>
        public void SelectedCourse(Course item)
        {
            var page = ListCoursesClassPage.GetInstance(item, item.CourseShortName, false, false);
            this.Navigation.PushAsync(page, true);
        }

        public void ApplyFilter(FilterCoursesPage.FilterCourse filter)
        {
            // Called by the filter page, where a null filter clears filtering; the first toolbar
            // icon switches to its selected variant while a filter is active.
            var icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_light.png" : "ic_action_filter_dark.png";
            var iconSelected = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_selected_light.png" : "ic_action_filter_selected_dark.png";
            var tb = this.ToolbarItems[0];
            tb.Icon = filter == null ? icon : iconSelected;

            // Stored before the redraw because Filter reads this field.
            this.filter = filter;

            try
            {
                lstCourses.BeginRefresh();
                // The search text is cleared so the redrawn list reflects only the new filter.
                search.Text = string.Empty;
                // Falls back to an empty list when nothing has loaded yet, so the view shows the
                // empty-state label.
                var list = this.SetupList(this.Filter(this.list ?? new List<Course>()));

                this.lstCourses.ItemsSource = list;
                this.lblDataNotFound.IsVisible = list.Count == 0;
                this.lstCourses.IsVisible = list.Count != 0;
            } 
            finally
            {
                lstCourses.EndRefresh();
            }

            
        }

    }

}
