/*
 * Shows the user's course enrollments in a searchable ListView, grouped by course type, with a
 * filter button in the toolbar and pull-to-refresh. Courses are fetched by getTaskData on a
 * background task and grouped by SetupList before being bound to the list. When the
 * InfinityListCourse functionality is on, results come from the server one page at a time, driven
 * by pageIndex, pageCount and ItemAppearing, and search text goes to the server. Otherwise
 * everything is fetched once, and sorting, filtering and search run locally on the cached list.
 * Cell callbacks open details, certificates or courses, or show downloaded SCORM content through a
 * local web server.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Serves as the delegate of every CellViewCourse created by the item template, and is passed
    /// to FilterCoursesPage in OpenFilter.
    /// </summary>
    public class ListCoursesPage: ContentPageBase, CellViewCourse.ICellViewCourse, FilterCoursesPage.IFilterCoursesPage
    {
        /// <summary>
        /// Passed to CourseBusiness.GetInstance in GetCourseBusiness; constructors 0 and 1 set it
        /// to this page, and a null value also falls back to this page.
        /// </summary>
        protected ContentPageBase currentPage;
        /// <summary>
        /// The flat, ungrouped courses from the last load. In paged mode it gathers every page
        /// loaded so far; in the other mode, local search and ApplyFilter rebuild the view from it
        /// without calling the server.
        /// </summary>
        protected List<Course> list;
        /// <summary>
        /// Null means no filter. getTaskData and Filter also treat a value equal to AppResource.All
        /// as no restriction for that field.
        /// </summary>
        protected FilterCoursesPage.FilterCourse filter;
        
        /// <summary>
        /// While true, the RefreshCommand skips the reload and only clears the flag. The local
        /// search sets it just before calling BeginRefresh on the list.
        /// </summary>
        protected bool searchText;
        /// <summary>
        /// Passed to getTaskData, where a non-null value takes precedence over filter.CourseType;
        /// the string constructor stores its argument in filter, not here.
        /// </summary>
        public string courseType;

        public SearchBar searchBar;
        public ListView lstCourses;
        protected Label lblDataNotFound;
        /// <summary>
        /// When true, the next ItemAppearing event is ignored and no next page is requested. Every
        /// fresh load from page 0 sets it, and ItemAppearing clears it on the first event it
        /// handles.
        /// </summary>
        protected bool isAppearing;
        /// <summary>
        /// Zero-based page number sent to the server. Every fresh load resets it to 0, and
        /// ItemAppearing increments it when the end of the list is reached.
        /// </summary>
        protected int pageIndex;
        /// <summary>
        /// Page size sent to the server. The list must also hold at least this many courses before
        /// another page is requested.
        /// </summary>
        protected int pageCount = 20;
        /// <summary>
        /// CourseID of the item that last triggered a page load, so the same item appearing again
        /// does not ask for the next page twice; 0 means none yet.
        /// </summary>
        protected int pageOldId;

        /// <summary>
        /// When a handler is attached, ShowDetailCourse raises it instead of opening the detail
        /// through CourseBusiness.
        /// </summary>
        public EventHandler<Course> OnOpenDetail;

        /// <summary>
        /// Static, so the title and icons can be read without an instance; PreInit uses TitlePage
        /// and IconNamePage for this page.
        /// </summary>
        public static string TitlePage
        {
            get
            {
                return AppResource.CoursesEnroll;
            }
        }

        public static string IconNamePage
        {
            get
            {
                return Utility.GetResourceNavigationBar("ic_course_light.png","ic_course_dark.png");
            }
        }

        public static string IconNameMenu
        {
            get
            {
                return "ic_course_light.png";
            }
        }

        public static string IconNameHome
        {
            get
            {
                return Utility.GetResourceHome("ic_course_light.png", "ic_course_dark.png");
            }
        }

        /// <summary>
        /// Each GetInstance overload passes the IoCConstructor index of the matching constructor (0
        /// to 3) and its arguments to ictrl when a custom type is registered; otherwise it builds
        /// this class directly.
        /// </summary>
        public static ListCoursesPage GetInstance()
        {
            return (ictrl.HasCustom() ?
                        ictrl.GetInstance(0, null)
                        : new ListCoursesPage()); ;
        }

        public static ListCoursesPage GetInstance(string courseType)
        {
            return (ictrl.HasCustom() ?
                        ictrl.GetInstance(1, new object[] { courseType })
                        : new ListCoursesPage(courseType)); ;
        }

        public static ListCoursesPage GetInstance(ContentPageBase currentPage)
        {
            return (ictrl.HasCustom() ?
                        ictrl.GetInstance(2, new object[] { currentPage })
                        : new ListCoursesPage(currentPage)); ;
        }

        public static ListCoursesPage GetInstance(FilterCoursesPage.FilterCourse filter, ContentPageBase currentPage)
        {
             return (ictrl.HasCustom() ?
                        ictrl.GetInstance(3, new object[] { filter, currentPage })
                        : new ListCoursesPage(filter, currentPage)); 
        }

        /// <summary>
        /// Static, so all GetInstance overloads share one controller.
        /// </summary>
        protected static InstancesController<ListCoursesPage> ictrl = new InstancesController<ListCoursesPage>();

        [IoCConstructor(0)]
        protected ListCoursesPage()
        {
            // PreInit runs first in every constructor, so title and icon are set before Initialize
            // builds the content and starts loading.
            this.PreInit();

            this.currentPage = this;

            this.Initialize();

            TrackAppPage("ListCoursesPage");
        }

        [IoCConstructor(1)]
        protected ListCoursesPage(string courseType)
        {
            this.PreInit();

            this.currentPage = this;
            // The filter has to exist before Initialize, because Initialize starts the first
            // LoadData and getTaskData reads filter.
            this.filter = new FilterCoursesPage.FilterCourse();
            // The type goes into the filter rather than the courseType field, so FilterCoursesPage
            // receives it with the filter and Filter applies it locally.
            this.filter.CourseType = courseType;
            
            this.Initialize();

            TrackAppPage("ListCoursesPage");
        }

        [IoCConstructor(2)]
        protected ListCoursesPage(ContentPageBase currentPage)
        {
            this.PreInit();

            // The caller's page becomes the page CourseBusiness works with, in place of this list
            // page.
            this.currentPage = currentPage;

            this.Initialize();

            TrackAppPage("ListCoursesPage");
        }

        [IoCConstructor(3)]
        public ListCoursesPage(FilterCoursesPage.FilterCourse filter, ContentPageBase currentPage)
        {
            this.PreInit();

            this.currentPage = currentPage;
            this.filter = filter;
            
            this.Initialize();

            TrackAppPage("ListCoursesPage");
        }

        /// <summary>
        /// Virtual, so a subclass supplied through ictrl can change the page's chrome before
        /// Initialize runs.
        /// </summary>
        public virtual void PreInit()
        {
            this.BackHome = true;
            this.Title = ListCoursesPage.TitlePage;
            this.Icon = (FileImageSource)IconNamePage;
            this.BackgroundColor = Color.White;
            
        }

        /// <summary>
        /// Builds the search bar, the grouped list, the not-found label and the filter toolbar
        /// item, then starts the first load. Subclasses that override it take over that first load
        /// as well.
        /// </summary>
        public virtual void Initialize()
        {
            this.searchText = false;
            this.searchBar = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45
            };

            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;

            searchBar.TextChanged += searchBar_TextChanged;

            // Grouping is on because ItemsSource always holds the CourseType groups from
            // SetupList, each a collection of Course items under a CellViewCourseHeader.
            this.lstCourses = new ListView()
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return new CellViewCourseHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each cell gets this page as its delegate, so taps come back to
                    // ShowDetailCourse, CourseClick, CourseAskDownload or CourseCertificate.
                    return new CellViewCourse()
                    {
                        delegateCellViewCourse = this
                    };
                }),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };

            // Dark and transparent themes hide the row separators.
            if (Client.theme == "dark" || Client.theme == "transparent")
            {
                lstCourses.SeparatorVisibility = SeparatorVisibility.None;
                
            }

            if (Client.theme == "dark" || Client.theme == "transparent")
            {
                lstCourses.BackgroundColor = Color.Transparent;
            }

            // Pull-to-refresh reloads from page 0 with no search text unless a local search has
            // just set searchText.
            this.lstCourses.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    LoadData(null, false);
                    // LoadData is async void and returns at its first await, so this clears the
                    // spinner right away; LoadData's finally block clears it again when loading
                    // ends.
                    lstCourses.IsRefreshing = false;
                }
                searchText = false;
            });

            // In paged mode, ItemAppearing requests the next page.
            lstCourses.ItemAppearing += lstCourses_ItemAppearing;

            this.lblDataNotFound = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            StackLayout mlyPage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Children = {
                    searchBar,
                    lstCourses,
                    lblDataNotFound
                }
            };

            // This item must stay first in ToolbarItems, because ApplyFilter swaps the icon at
            // ToolbarItems[0].
            this.ToolbarItems.Add(new ToolbarItem()
            {
                Icon = (FileImageSource)(CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_light.png"
                                            : "ic_action_filter_dark.png"),
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    this.OpenFilter();
                })
            });

            // Set before the first load, so the first ItemAppearing event after it does not
            // request page 1 right away.
            isAppearing = true;

            this.createLayout(mlyPage);

            LoadData(null, false);
        }


        /// <summary>
        /// Groups courses by CourseType code, with groups in order of first appearance and courses
        /// in input order. For example, types A, B, A for c1, c2, c3 give [A: c1, c3] and [B: c2].
        /// Each group's description is taken from its first course. Empty input gives an empty
        /// list, which callers turn into the not-found label.
        /// </summary>
        protected List<CourseType> SetupList(List<Course> listCourses)
        {
            var list = new List<CourseType>();
            for (int x = 0; x < listCourses.Count; x++)
            {
                Course itemCourse = listCourses[x];
                CourseType group = list.Find(D => D.CourseTypeCode == itemCourse.CourseType);
                if (group == null)
                {
                    group = new CourseType()
                    {
                        CourseTypeCode = itemCourse.CourseType,
                        CourseTypeDescription = itemCourse.CourseTypeDescription
                    };
                    group.Add(itemCourse);
                    list.Add(group);
                }
                else
                {
                    group.Add(itemCourse);
                }
            }

            return list;
        }

        /// <summary>
        /// Async void, so callers cannot await it, and every error ends here as an alert. When
        /// increment is true the fetched page is appended to list; otherwise list is replaced.
        /// </summary>
        protected virtual async void LoadData(string searchText, bool increment)
        {
            try
            {
                if (!increment)
                {
                    this.IsLoading = true;
                }
                else
                {
                    this.IsLoading = true;
                }

                // Echoes the search text into the search bar; a null argument clears it.
                this.searchBar.Text = searchText;

                // The server is fetched once and cached, and getTaskData and GetTaskUserMobile
                // build their API clients from this.server.
                this.server = this.server ?? await this.getServerAsync();

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourse))
                {
                    var taskListCourse = getTaskData(searchText, courseType);
                    if (increment && list != null)
                    {
                        var oldList = list;
                        var listCoursesIncrement = await taskListCourse;
                        list = new List<Course>();
                        list.AddRange(oldList);
                        list.AddRange(listCoursesIncrement);

                        // Removes duplicates by CourseID, keeping the first occurrence in order.
                        // For example, an old list [1,2,3] plus a new page [3,4] gives [1,2,3,4].
                        list = list.GroupBy(d => d.CourseID).Select(s => s.First()).ToList();
                    }
                    else
                    {
                        list = await taskListCourse;
                    }

                    var listCourseTypeAux = SetupList(list);
                    lstCourses.ItemsSource = listCourseTypeAux;
                    lblDataNotFound.IsVisible = listCourseTypeAux.Count == 0;
                    lstCourses.IsVisible = listCourseTypeAux.Count != 0;
                }
                else
                {
                    // In this mode the search text is never sent, and search runs locally in
                    // searchBar_TextChanged. The result is sorted by OrderCourseType, then
                    // EnrollmentStatusPriority, then CourseShortName, before Filter and grouping,
                    // so group order follows the first sorted course of each type.
                    list = await getTaskData(null, courseType);
                    var listCourseTypeAux = this.SetupList(
                        this.Filter(list.OrderBy(O=>O.OrderCourseType).ThenBy(O => O.EnrollmentStatusPriority).ThenBy(O => O.CourseShortName).ToList()));
                    lstCourses.ItemsSource = listCourseTypeAux;
                    lblDataNotFound.IsVisible = listCourseTypeAux.Count == 0;
                    lstCourses.IsVisible = listCourseTypeAux.Count != 0;
                }
            }
            catch (ExceptionBase e)
            {
                // An ExceptionBase message is shown as it is; web failures and all other errors
                // get fixed localized texts.
                DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
            }
            catch (WebException)
            {
                DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Runs on success and on error, so the loading state and the pull-to-refresh
                // spinner never stay on.
                this.IsLoading = false;
                lstCourses.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Starts again from page 0. OnAppearing calls it, and CourseClick calls it after a
        /// successful enrollment or approval request.
        /// </summary>
        public void Refresh()
        {
            this.pageIndex = 0;
            this.pageOldId = 0;
            this.LoadData(null, false);
        }

        public void OpenFilter()
        {
            // Ignored while a load is running; the filter page gets the current filter and this
            // page.
            if (!this.IsLoading)
            {
                this.Content.Navigation.PushAsync(FilterCoursesPage.GetInstance(this.filter, this));
            }
        }

        /// <summary>
        /// Runs the blocking API call on a thread-pool task. It reads the server from DataServer
        /// rather than from this.server, and the ticket comes from the stored authentication.
        /// </summary>
        protected async Task<byte[]> GetTaskScormFile(int courseID)
        {
            var taskResult = await Task.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                var server = dataServer.GetServer();
                var apiCourse = new ApiCourse(server);

                DataAuthentication dataAuthentication = new DataAuthentication();
                var Ticket = dataAuthentication.GetAuthentication().Ticket;

                return apiCourse.GetScormFile(Ticket, courseID);
            });

            return taskResult;
        }

        /// <summary>
        /// Builds the enrollment query on a thread-pool task. The lambda reads filter, pageIndex
        /// and pageCount when the task runs, not when this method is called.
        /// </summary>
        protected virtual async Task<List<Course>> getTaskData(string searchText, string courseType = null)
        {
            var taskResult = await Task.Factory.StartNew(() =>
            {
                var apiCourse = new ApiCourse(this.server);
                DataAuthentication dataAuthentication = new DataAuthentication();
                // Course type is the courseType argument if non-null, otherwise filter.CourseType
                // unless it equals All. Status maps All to null, the localized Available and
                // WaitingApproval texts to "Available" and "WaitingApproval", and passes any other
                // value unchanged. Category and subcategory use Item1 of the filter's tuples, or 0
                // when there is no filter.
                return apiCourse.GetListAllEnrollments(dataAuthentication.GetAuthentication().Ticket, null, null,
                            courseType ?? (this.filter == null ? null : (this.filter.CourseType == AppResource.All ? null : this.filter.CourseType)),
                             this.filter == null ? null : this.filter.StatusType == AppResource.All ? null :
                            this.filter.StatusType == AppResource.Available ? "Available" :
                             this.filter.StatusType == AppResource.WaitingApproval ? "WaitingApproval" : this.filter.StatusType,
                                 pageIndex, pageCount, searchText, false, this.filter == null ? 0 : this.filter.Category.Item1, this.filter == null ? 0 : this.filter.SubCategory.Item1);
            });

            return taskResult;
        }

        /// <summary>
        /// Filters locally. The filter's CourseType is compared with CourseTypeDescription. The
        /// Available status is matched on StatusDescription, and any other non-All status on
        /// LastEnroll.EnrollmentStatusCode, which drops courses without a LastEnroll. With a null
        /// filter the input list itself is returned.
        /// </summary>
        protected List<Course> Filter(List<Course> listCourses)
        {
            if (this.filter != null)
            {
                List<Course> list = new List<Course>();
                if (this.filter.CourseType != AppResource.All)
                {
                    list = listCourses.FindAll(c => c.CourseTypeDescription == this.filter.CourseType);
                }
                else
                {
                    // Aliases the input, but FindAll below returns new lists, so the input is not
                    // modified.
                    list = listCourses;
                }

                if (this.filter.StatusType == AppResource.Available)
                {
                    list = list.FindAll(c => c.StatusDescription == AppResource.Available);
                }
                else if (this.filter.StatusType != AppResource.All)
                {
                    list = list.FindAll(c => c.LastEnroll != null && c.LastEnroll.EnrollmentStatusCode == this.filter.StatusType);
                }

                return list;
            }

            return listCourses;
        }

        protected virtual CourseBusiness GetCourseBusiness()
        {
            // Virtual, so a subclass can supply another CourseBusiness.
            return CourseBusiness.GetInstance((this.currentPage ?? this));
        }

        public void lstCourses_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Paging happens only in InfinityListCourse mode; the other mode loads everything at
            // once.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourse))
            {
                // Skips the first event after a reset, and also skips group-header items, which
                // are not Course.
                if (!isAppearing && e.Item is Course)
                {
                    var item = (Course)e.Item;
                    // Requests the next page only when the appearing item is the last loaded
                    // course, was not already used as a trigger, and the list holds at least
                    // pageCount courses. With pageCount 20, a first page of 20 lets course 20
                    // request page 1, while a first page of 12 stops paging. Because later pages
                    // only make the list longer, the count test matters only for the first page.
                    if (list != null && item.CourseID == list[list.Count - 1].CourseID && item.CourseID != pageOldId
                        && list.Count >= pageCount)
                    {
                        pageIndex++;
                        pageOldId = item.CourseID;
                        // Keeps the current trimmed search text, so further pages match the same
                        // server-side search.
                        LoadData(searchBar.Text?.Trim(), true);
                    }
                }
                // Cleared on every event in paged mode, so only one event is skipped after each
                // reset.
                isAppearing = false;
            }
        }

        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Only paged mode sends the search to the server here; the other mode filters as the
            // user types.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourse))
            {
                pageIndex = 0;
                pageOldId = 0;
                isAppearing = true;
                LoadData(searchBar.Text?.Trim(), false);
            }
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourse))
            {
                // In paged mode, typing does not search. Only clearing non-empty text reloads the
                // unsearched first page.
                if (e.NewTextValue == string.Empty && !string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length >= 1)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    isAppearing = true;
                    LoadData(null, false);
                }
            }
            else
            {
                // Local search over the cached list, which does nothing before the first load has
                // filled list.
                if (list != null)
                {
                    var listCourseTypeAux = new List<CourseType>();
                    this.searchText = true;
                    try
                    {
                        lstCourses.BeginRefresh();
                        if (string.IsNullOrWhiteSpace(e.NewTextValue))
                        {
                            listCourseTypeAux = this.SetupList(this.Filter(list));
                        }
                        else
                        {
                            // Upper-casing both sides makes the match case-insensitive. A course
                            // matches when the text appears in its short name, description,
                            // subcategory description or course type description, and Filter then
                            // applies on top.
                            string textSearch = e.NewTextValue.ToUpper();
                            listCourseTypeAux = this.SetupList(this.Filter(list.FindAll(s =>
                                              s.CourseShortName.ToUpper().Contains(textSearch) || s.Description.ToUpper().Contains(textSearch) ||
                                                s.SubCategoryDescription.ToUpper().Contains(textSearch) || s.CourseTypeDescription.ToUpper().Contains(textSearch))));
                        }

                        lstCourses.ItemsSource = listCourseTypeAux;
                        lblDataNotFound.IsVisible = listCourseTypeAux.Count == 0;
                        lstCourses.IsVisible = listCourseTypeAux.Count != 0;
                    }
                    finally
                    {
                        lstCourses.EndRefresh();
                    }

                    // Every group built by SetupList holds at least one course, so [0][0] exists
                    // whenever the count is above zero; this scrolls back to the first match.
                    if (listCourseTypeAux != null && listCourseTypeAux.Count > 0)
                    {
                        lstCourses.ScrollTo(listCourseTypeAux[0][0], ScrollToPosition.Start, false);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            // CourseCommom.Refresh is a shared static flag; it is cleared after one reload, so the
            // list refreshes once per request.
            if (CourseCommom.Refresh)
            {
                this.Refresh();
                CourseCommom.Refresh = false;
            }
        }

        /// <summary>
        /// Shows the selected filter icon when a filter is given. In paged mode it reloads from
        /// page 0, keeping the search text only when a filter is set. In the other mode it clears
        /// the search bar, re-sorts the cached list the same way LoadData does, and filters locally
        /// without calling the server.
        /// </summary>
        public void ApplyFilter(FilterCoursesPage.FilterCourse filter)
        {
            var unselectedIcon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_light.png"
                                            : "ic_action_filter_dark.png";
            var selectedIcon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_filter_selected_light.png"
                                            : "ic_action_filter_selected_dark.png";
            this.ToolbarItems[0].Icon = (FileImageSource)(filter == null ? unselectedIcon : selectedIcon);
            this.filter = filter;

            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourse))
            {
                pageIndex = 0;
                pageOldId = 0;
                isAppearing = true;
                LoadData(filter == null ? null : searchBar.Text, false);
            }
            else
            {
                var listCourseTypeAux = new List<CourseType>();
                try
                {
                    lstCourses.BeginRefresh();
                    searchBar.Text = string.Empty;
                    listCourseTypeAux = this.SetupList(
                        this.Filter(
                            (this.list ?? new List<Course>()).OrderBy(O => O.OrderCourseType).ThenBy(O => O.EnrollmentStatusPriority).ThenBy(O => O.CourseShortName).ToList())
                        );
                    lstCourses.ItemsSource = listCourseTypeAux;
                    lblDataNotFound.IsVisible = listCourseTypeAux.Count == 0;
                    lstCourses.IsVisible = listCourseTypeAux.Count != 0;
                }
                finally
                {
                    lstCourses.EndRefresh();
                }
            }
        }

        public void ShowDetailCourse(Course course)
        {
            // An attached OnOpenDetail handler replaces the default detail navigation entirely.
            if (OnOpenDetail != null)
            {
                OnOpenDetail(this, course);
            }
            else
            {
                var bourseBusiness = GetCourseBusiness();
                bourseBusiness.OpenDetail(course, course.LastEnroll, true);
            }
        }

        /// <summary>
        /// Handles three cases: no enrollment gives an alert, and a NotEnrollMessage with any
        /// status code other than the six listed shows that message. Otherwise an existing
        /// enrollment state is shown through the local web server, and without one the course
        /// package is downloaded and unpacked and a starting state is saved.
        /// </summary>
        public async void CourseAskDownload(Course course, EnrollClass enrollClass)
        {
            var bourseBusiness = GetCourseBusiness();
            if (enrollClass == null)
            {
                await DisplayAlert(AppResource.Restriction, AppResource.NeedEnrollment, AppResource.OK);
            }
            else if (enrollClass != null && !string.IsNullOrEmpty(enrollClass.NotEnrollMessage) && !enrollClass.EnrollmentStatusCode.Equals("AP") && !enrollClass.EnrollmentStatusCode.Equals("RP") && !enrollClass.EnrollmentStatusCode.Equals("EX") && !enrollClass.EnrollmentStatusCode.Equals("NV") && !enrollClass.EnrollmentStatusCode.Equals("BL") && !enrollClass.EnrollmentStatusCode.Equals("X"))
            {
                // Collapses a doubled period when the message already ends with one. For example,
                // "Closed." becomes "Closed.. " plus the detail text, and then "Closed. " plus the
                // detail text.
                await DisplayAlert(AppResource.Restriction,
                        string.Format("{0}. {1}", enrollClass.NotEnrollMessage.Trim(), AppResource.MoreDetail)
                        .Replace("..", "."), AppResource.OK);
            }
            else
            {
                try
                {
                    var enrollStateResult = bourseBusiness.GetEnrollState(new EnrollState
                    {
                        EnrollID = enrollClass.EnrollmentID
                    });

                    // A non-null state means the content is served from the local folder; null
                    // takes the download branch.
                    if (enrollStateResult != null)
                    {

                        // The folder name and enroll are set on the business object before the web
                        // server is created, since its SendResponse handler answers the requests.
                        bourseBusiness.courseFolderName = course.PublishedBaseDir;
                        bourseBusiness.enroll = new Enroll
                        {
                            EnrollID = enrollClass.EnrollmentID
                        };

                        // Any earlier server is stopped and replaced, so only one instance listens
                        // on the port and it always uses the current CourseBusiness.
                        if (ws == null)
                        {
                            ws = new WebServer(bourseBusiness.SendResponse, "http://127.0.0.1:8080/");
                        }
                        else
                        {
                            if (ws.IsRunning())
                            {
                                ws.Stop();
                            }
                            ws = new WebServer(bourseBusiness.SendResponse, "http://127.0.0.1:8080/");
                        }
                        ws.Run();

                        var webPage = WebPage.GetInstance("http://127.0.0.1:8080/index.html","",course.CourseShortName,true,true,null);
                        await Content.Navigation.PushAsync(webPage);
                    }
                    else
                    {
                        // The download goes through the mobile login page, with the SCORM download
                        // handler for this CourseID URL-encoded as its u parameter. The stored
                        // ticket is sent in the Authorization header.
                        CookieAwareWebClient wc = new CookieAwareWebClient();
                        var dataServer = new DataServer();
                        var serverInstance = Utility.GetServerInstance(dataServer.GetServer(), false, true);
                        Uri newUri = new Uri(string.Format("{0}/Web/Portal/Main/LoginMobile.aspx?u={1}", serverInstance, HttpUtility.UrlEncode(string.Format("{0}/{1}", serverInstance, string.Format("Web/Cds/Handlers/DownloadScormFile.ashx?id={0}", course.CourseID)))));

                        wc.Encoding = Encoding.UTF8;

                        var dataAuthentication = new DataAuthentication();
                        var token = dataAuthentication.GetAuthentication().Ticket;
                        var authenticationHeaderValue = new AuthenticationHeaderValue("ValberioToken", token).ToString();
                        wc.Headers["Authorization"] = authenticationHeaderValue;

                        // Both names are checked before any file operation, so a PublishedBaseDir
                        // that resolves outside Courses throws before anything is deleted,
                        // downloaded or extracted. The exception reaches the generic catch.
                        var coursesFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses";
                        EnsureInsideFolder(coursesFolder, course.PublishedBaseDir + ".zip");
                        EnsureInsideFolder(coursesFolder, course.PublishedBaseDir);

                        // On the first download the Courses folder is created, and then the zip is
                        // downloaded and extracted.
                        if (!System.IO.Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses"))
                        {
                            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/");
                            System.IO.File.Delete(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip");

                            wc.DownloadFile(newUri, Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip");
                            var zipPath =  Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip";
                            var extractPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir ;
                            var FastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
                            FastZip.ExtractZip(zipPath,
                               extractPath, null);
                        }
                        else
                        {
                            // When Courses exists, an old zip is replaced, but extraction is
                            // skipped if the course folder already exists, so earlier extracted
                            // content is kept.
                            if (System.IO.File.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip"))
                                System.IO.File.Delete(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip");



                            wc.DownloadFile(newUri, Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip");

                            if (!System.IO.Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir))
                            {
                                var zipPath =  Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir + ".zip";
                                var extractPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Courses/" + course.PublishedBaseDir ;
                                var FastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
                                FastZip.ExtractZip(zipPath,
                                   extractPath, null);
                            }
                        }

                        // LastEnrollID must have a value; .Value on an empty nullable throws
                        // InvalidOperationException, which ends in the generic error alert.
                        var userMobile = await GetTaskUserMobile();
                        var enrollUrl = await getTaskEnrollUrl(course.LastEnrollID.Value);

                        // Saves the starting state for the enrollment: status incomplete, score 0,
                        // entry resume, exit suspend. _children lists the element names that are
                        // supported.
                        bourseBusiness.SaveEnrollState(new EnrollState
                        {
                            EnrollID = course.LastEnrollID.Value,
                            _children= "student_id,student_name,lesson_location,credit,lesson_status,entry,score,total_time,lesson_mode,exit,session_time",
                            score_children = "raw,min,max",
                            student_id = course.LastEnrollID.ToString(),
                            student_name = userMobile.Name,
                            lesson_status = "incomplete",
                            score_raw = "0",
                            lesson_location = "",
                            suspend_data = "",
                            session_time ="",
                            credit ="",
                            entry ="resume",
                            lesson_mode = "normal",
                            exit = "suspend",
                            finish = "false"
                        });

                        // Reloads the list without incrementing, so the course shows its new
                        // state.
                        LoadData(null, false);
                    }
                }
                catch (ExceptionBase e)
                {
                    await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception)
                {
                    await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
        }

        /// <summary>
        /// Throws unless folder/name resolves to the folder itself or to a path below it. For
        /// example, folder "/docs/Courses" and name "../x.zip" resolve to "/docs/x.zip", which does
        /// not start with "/docs/Courses/", so it throws. Trailing separators are trimmed so that
        /// "/docs/Courses/" compares equal to the base.
        /// </summary>
        private static void EnsureInsideFolder(string folder, string name)
        {
            var basePath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var fullPath = System.IO.Path.GetFullPath(folder + "/" + name).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (!string.Equals(fullPath, basePath, StringComparison.Ordinal)
                && !fullPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Invalid course folder name.");
            }
        }

        public void CourseCertificate(Course course, EnrollClass enrollClass)
        {
            var bourseBusiness = GetCourseBusiness();
            bourseBusiness.OpenCertificate(course, enrollClass);
        }

        /// <summary>
        /// Stops the local web server first, so content from an earlier CourseAskDownload stops
        /// being served. The restriction check matches CourseAskDownload, but a null enrollClass is
        /// passed on to OpenCourse rather than refused.
        /// </summary>
        public async void CourseClick(Course course, EnrollClass enrollClass)
        {
            var courseBusiness = GetCourseBusiness();
            if (ws != null && ws.IsRunning())
            {
                ws.Stop();
            }
            if (enrollClass != null && !string.IsNullOrEmpty(enrollClass.NotEnrollMessage) && !enrollClass.EnrollmentStatusCode.Equals("AP") && !enrollClass.EnrollmentStatusCode.Equals("RP") && !enrollClass.EnrollmentStatusCode.Equals("EX") && !enrollClass.EnrollmentStatusCode.Equals("NV") && !enrollClass.EnrollmentStatusCode.Equals("BL") && !enrollClass.EnrollmentStatusCode.Equals("X"))
            {
                await this.DisplayAlert(AppResource.Restriction, string.Format("{0}. {1}", enrollClass.NotEnrollMessage.Trim(), AppResource.MoreDetail)
                        .Replace("..","."), AppResource.OK);
            }
            else
            {
                try
                {
                    var result = await courseBusiness.OpenCourse(course, enrollClass);
                    if (result == CourseBusiness.CourseBusinessAction.CreateEnrollmentSuccess)
                    {
                        // Reads the EnrollID from courseBusiness.enroll, so it relies on
                        // OpenCourse having set that field when creating the enrollment.
                        var enrollResult = await courseBusiness.OpenEnrollment(course, courseBusiness.enroll.EnrollID);
                        if (enrollResult == CourseBusiness.CourseBusinessAction.OpenEnrollmentSuccess)
                        {
                            this.Refresh();
                        }
                    }
                    else if (result == CourseBusiness.CourseBusinessAction.CreateApprovalRequestSuccess)
                    {
                        this.Refresh();
                    }
                }
                catch (ExceptionBase e)
                {
                    await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception)
                {
                    await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
        }

        /// <summary>
        /// Unlike the other task helpers, this one builds its client from this.server, so it needs
        /// LoadData to have cached the server first.
        /// </summary>
        protected async Task<UserMobile> GetTaskUserMobile()
        {
            var taskResult = await Task.Factory.StartNew(() =>
            {
                var apiUser = new ApiUser(this.server);

                DataAuthentication dataAuthentication = new DataAuthentication();
                var Ticket = dataAuthentication.GetAuthentication().Ticket;

                return apiUser.GetUserMobile(Ticket);
            });

            return taskResult;
        }

        /// <summary>
        /// Runs on a thread-pool task and reads the server from DataServer and the ticket from the
        /// stored authentication, so it does not depend on this.server.
        /// </summary>
        protected virtual async Task<EnrollUrl> getTaskEnrollUrl(int enrollmentID)
        {
            var taskResult = await Task.Factory.StartNew(() =>
            {
                DataServer dataServer = new DataServer();
                var server = dataServer.GetServer();
                var apiCourse = new ApiCourse(server);

                DataAuthentication dataAuthentication = new DataAuthentication();
                var Ticket = dataAuthentication.GetAuthentication().Ticket;

                return apiCourse.GetEnrollUrl(Ticket, enrollmentID);
            });

            return taskResult;
        }
    }
}
