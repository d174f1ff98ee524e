/*
 * Shows the classes of one course in a searchable, pull-to-refresh list and lets the user enroll
 * in a class, request approval for it, or open its detail. Data comes from ApiCourse through
 * getTaskData, and LoadData is the single path that writes the list, the item source and the "not
 * found" label. When the InfinityListCourseClass functionality is on, search and paging run on the
 * server: pageIndex, pageOldId and isAppearing hold the paging state shared by the list and search
 * bar handlers. Otherwise one request fills the list and typing filters it locally. Tapped cells
 * call back into the page, which can show a faded overlay frame that the background click or back
 * button closes.
 */
using NorroTec.Core.CellView;
using NorroTec.Core.Base;
using System;
using System.Collections.Generic;
using System.Net;
using NorroTec.Core.Model;
using NorroTec.Core.Business;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Implements ICellViewClass so each CellViewClass built by the item template gets this page
    /// and can report selections and detail requests to it.
    /// </summary>
    public class ListCoursesClassPage : ContentPageBase, ContentPageBase.ILayBackground, CellViewClass.ICellViewClass
    {
        #region "Attibutes"
        private Course course = null;
        /// <summary>
        /// True while a local filter is being applied, so the RefreshCommand that BeginRefresh
        /// fires knows not to reload from the server.
        /// </summary>
        private bool searchText;
        private List<Class> list = null;
        /// <summary>
        /// True while an overlay frame from NotEnrollDetail or Detail is shown; OnBackButtonPressed
        /// reads it.
        /// </summary>
        private bool IsDetailVisible;
        private bool closeAfterEnrollment;
        private bool isTrackOrGamification;
        private Frame frmDetail;
        private SearchBar searchBar;
        private ListView lstClass;
        private Label lblNotFound;

        /// <summary>
        /// Zero-based page sent to the API; reset to 0 on every fresh load and raised by one per
        /// infinite-scroll request.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Page size sent to the API, and also the minimum list count needed before scrolling asks
        /// for another page.
        /// </summary>
        private int pageCount = 20;
        /// <summary>
        /// ClassID of the last item that already triggered a page request, so the same item
        /// appearing again does not request the same page twice.
        /// </summary>
        private int pageOldId = 0;
        /// <summary>
        /// Set before each fresh load so the next ItemAppearing event only clears it and does not
        /// request a page.
        /// </summary>
        private bool isAppearing = false;
        #endregion


        #region "Invert Control"

        /// <summary>
        /// Instance class.
        /// </summary>
        /// <returns></returns>
        public static ListCoursesClassPage GetInstance(Course course, string title, bool closeAfterEnrollment, bool isTrackOrGamification)
        {
            // With a registered custom type the controller builds it through the IoCConstructor(0)
            // constructor, passing the arguments in constructor order.
            if (ictrl.HasCustom())
                return ictrl.GetInstance(0, new object[] { course, title, closeAfterEnrollment, isTrackOrGamification });
            else
                return new ListCoursesClassPage(course, title, closeAfterEnrollment, isTrackOrGamification);
        }

        /// <summary>
        /// Index 0 matches the index GetInstance passes to the instances controller.
        /// </summary>
        [IoCConstructor(0)]
        protected ListCoursesClassPage(Course course, string title, bool closeAfterEnrollment, bool isTrackOrGamification)
        {
            // Title and background are set first, then the layout and first load, then the page
            // view is tracked.
            this.PreInit(title);

            this.Initialize(course, title, closeAfterEnrollment, isTrackOrGamification);

            this.TrackAppPage("ListClassPage");
        }
        #endregion
        /// <summary>
        /// Virtual so a custom page type can change the title or background before the layout is
        /// built.
        /// </summary>
        public virtual void PreInit(string title)
        {
            this.Title = title;
            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Builds the search bar, list and empty label, stacks them in one column, and starts the
        /// first unfiltered load of page 0.
        /// </summary>
        public virtual void Initialize(Course course, string title, bool closeAfterEnrollment, bool isTrackOrGamification)
        {
            this.closeAfterEnrollment = closeAfterEnrollment;
            this.searchText = false;

            this.course = course;
            this.isTrackOrGamification = isTrackOrGamification;

            #region "SearchBar"
            searchBar = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45
            };
            searchBar.TextChanged += searchBar_TextChanged;
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            #endregion

            lstClass = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true, //Possibilita linhas com tamanhos diferentes.
                IsGroupingEnabled = false,
                Header = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    Children = {
                        new Label {
                            FontAttributes = FontAttributes.Bold,
                            FontFamily = NorroTec.Core.Base.Skin.FontNameDefault,
                            TextColor = NorroTec.Core.Base.Skin.labelBlackColor,
                            FontSize = 16,
                            Text = NorroTec.Core.Resource.AppResource.ClassSelect
                        }
                    }
                },
                ItemTemplate = new DataTemplate(() => { return new CellViewClass(this); }),
                SeparatorColor = NorroTec.Core.Base.Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };

            // Pull-to-refresh reloads page 0 with no search text, but only when the refresh was
            // not started by the local filter in searchBar_TextChanged.
            lstClass.RefreshCommand = new Command(() =>
            {
                if (!this.searchText)
                {
                    this.pageIndex = 0;
                    this.pageOldId = 0;
                    this.LoadData(null, false);
                    lstClass.IsRefreshing = false;
                }

                // Cleared on every run, so after a filter-driven refresh the next pull reloads
                // again.
                this.searchText = false;
            });
            // ItemAppearing drives infinite scrolling; ItemTapped only clears the selection.
            lstClass.ItemAppearing += lstClass_ItemAppearing;
            lstClass.ItemTapped += lstClass_ItemTapped;

            lblNotFound = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                TextColor = Skin.labelBlackColor,
                FontSize = 16,
                IsVisible = false,
                Text = NorroTec.Core.Resource.AppResource.ClassNotFound
            };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    searchBar,
                    lstClass,
                    lblNotFound
                }
            };

            // Set before the first load so the first row that appears does not trigger a second
            // page.
            this.isAppearing = true;

            createLayout(layout);

            LoadData(null, false);
        }

        /// <summary>
        /// Requests the next page when the last loaded item scrolls into view and the server-side
        /// paging functionality is on.
        /// </summary>
        private void lstClass_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourseClass))
            {
                if (!this.isAppearing)
                {
                    Class item = (Class)e.Item;

                    // Example: with 20 classes loaded and the last ClassID 57, the appearance of
                    // 57 asks for page 1 and stores 57; if 57 appears again it is skipped. Fewer
                    // than pageCount items means there was only one short page and no more are
                    // asked for.
                    if (list != null && item.ClassID == list[list.Count - 1].ClassID && item.ClassID != this.pageOldId && list.Count >= this.pageCount)
                    {
                        this.pageIndex++;
                        this.pageOldId = item.ClassID;

                        // Paging keeps the current search text so further pages follow the same
                        // server filter.
                        this.LoadData(this.searchBar.Text?.Trim(), true);
                    }
                }

                // Cleared on every appearance, so only the first row after a fresh load is
                // ignored.
                this.isAppearing = false;
            }
        }

        /// <summary>
        /// Clearing the selection stops a tapped row from staying highlighted.
        /// </summary>
        private void lstClass_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            lstClass.SelectedItem = null;
        }

        /// <summary>
        /// With server-side search, a search press restarts paging at page 0 with the trimmed text;
        /// without it, filtering happens in searchBar_TextChanged instead.
        /// </summary>
        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourseClass))
            {
                this.pageIndex = 0;
                this.pageOldId = 0;
                this.isAppearing = true;

                LoadData(this.searchBar.Text?.Trim(), false);
            }
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourseClass))
            {
                // Only the change from non-empty text to empty reloads the unfiltered first page;
                // other edits wait for the search button.
                if (e.NewTextValue == string.Empty && !string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length >= 1)
                {
                    this.pageIndex = 0;
                    this.pageOldId = 0;
                    this.isAppearing = true;

                    LoadData(null, false);
                }
            }
            else
            {

                // Local filtering needs a loaded list; before the first load finishes, typing does
                // nothing.
                if (list != null)
                {
                    List<Class> listAux = new List<Class>();

                    // Must be set before BeginRefresh, because BeginRefresh runs RefreshCommand,
                    // which would otherwise reload from the server.
                    searchText = true;

                    try
                    {

                        lstClass.BeginRefresh();

                        if (string.IsNullOrWhiteSpace(e.NewTextValue))
                        {
                            // Blank or whitespace text shows the whole loaded list again.
                            listAux = list;
                        }
                        else
                        {
                            // Upper-casing both sides makes the match case-insensitive over
                            // description, external code and full description; for example "mat"
                            // matches a description "Math 101".
                            string text = e.NewTextValue.ToUpper();
                            listAux = list.FindAll(s => s.Description.ToUpper().Contains(text) ||
                                                      s.ExternalCode.ToUpper().Contains(text) ||
                                                      s.FullDescription.ToUpper().Contains(text));

                        }

                        this.lstClass.ItemsSource = listAux;
                    }
                    finally
                    {
                        // Runs even if filtering throws, so the refresh indicator never stays on.
                        lstClass.EndRefresh();
                    }
                    // Scrolls to the first match so results are in view after the list changes.
                    if (listAux != null && listAux.Count > 0)
                    {
                        this.lstClass.ScrollTo(listAux[0], ScrollToPosition.MakeVisible, false);
                    }
                }
            }
        }

        /// <summary>
        /// While an overlay is shown, back closes it and the page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsDetailVisible)
            {
                this.CloseDetail();

                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Reloads when another flow has set the shared CourseCommom.Refresh flag, for example
        /// after an approval request.
        /// </summary>
        protected override void OnAppearing()
        {
            if (CourseCommom.Refresh)
                this.Refresh();
        }

        /// <summary>
        /// Loads data and rebinds the list; increment true appends the next page, false replaces
        /// the list. Errors become alerts, and the loading and refreshing indicators are cleared in
        /// finally.
        /// </summary>
        private async void LoadData(string searchText, bool increment)
        {
            try
            {
                if (!increment)
                    this.IsLoading = true;
                else
                    this.IsLoading = true;

                // Keeps the search bar showing the text the data was loaded with; null clears it.
                this.searchBar.Text = searchText;

                // The server is fetched once and reused by later loads.
                if (server == null)
                    server = await getServerAsync();

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListCourseClass))
                {
                    Task<List<Class>> task = this.getTaskData(searchText);

                    // Appending needs a previous list; without one the result is treated as a
                    // fresh load.
                    if (increment && list != null)
                    {
                        List<Class> oldList = this.list;

                        List<Class> incrementData = await task;

                        // Old and new items are combined, then duplicates by ClassID are dropped
                        // keeping the first and the result sorted by ClassID; for example old IDs
                        // 1–20 plus new 20–39 give 1–39 once each.
                        this.list = new List<Class>();
                        this.list.AddRange(oldList);
                        this.list.AddRange(incrementData);

                        //Distinct
                        this.list = list.GroupBy(d => d.ClassID).Select(s => s.First()).OrderBy(o => o.ClassID).ToList();
                    }
                    else
                    {
                        // A fresh load replaces the list, sorted by ClassID so later merges keep
                        // the same order.
                        this.list = (await task).OrderBy(o => o.ClassID).ToList();
                    }
                }
                else
                {
                    // Without paging, one request with no search text fills the list and local
                    // filtering works on it.
                    this.list = await this.getTaskData();
                }

                // An empty result hides the list and shows the "not found" label instead.
                this.lstClass.ItemsSource = this.list;
                this.lstClass.IsVisible = this.list.Count != 0;
                this.lblNotFound.IsVisible = !this.lstClass.IsVisible;
            }
            catch (ExceptionBase ex)
            {
                // Business exceptions show their own message; web errors get the connection
                // message; anything else gets the generic error.
                this.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException)
            {
                base.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
                this.lstClass.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Restarts paging at page 0 with no search text.
        /// </summary>
        public void Refresh()
        {
            this.pageIndex = 0;
            this.pageOldId = 0;
            this.LoadData(null, false);
        }

        /// <summary>
        /// Removes the overlay added by NotEnrollDetail or Detail and clears the state
        /// OnBackButtonPressed checks.
        /// </summary>
        private void CloseDetail()
        {
            this.RemoveView();

            IsDetailVisible = false;
            frmDetail = null;
        }

        /// <summary>
        /// Runs the blocking API call on a background task; the lambda reads pageIndex, pageCount
        /// and the course when it runs, so those fields must be set before LoadData calls this.
        /// </summary>
        private async Task<List<Class>> getTaskData(string searchText = null)
        {
            return await Task.Factory.StartNew<List<Class>>(() =>
            {
                ApiCourse api = new ApiCourse(this.server);

                // The authentication ticket is read fresh on each call; searchText null asks for
                // no server filter.
                return api.GetListClasses(new DataAuthentication().GetAuthentication().Ticket, course.CourseID, this.pageIndex, this.pageCount, searchText, isTrackOrGamification);
            });
        }

        /// <summary>
        /// Evento onde o click na camada de fundo fica oculta.
        /// </summary>
        public void OnLayBackgroundClick()
        {
            this.CloseDetail();
        }


        /// <summary>
        /// Called by a cell when a class is chosen; acts by class state: confirm and enroll,
        /// confirm and request approval, or open an existing enrollment.
        /// </summary>
        public async void ClassSelected(Class item)
        {
            // Stops here when the user's access period is no longer valid.
            if (!await UserBase.GetInstance().IsAccessPeriodValid())
                return;

            // Classes flagged for enrollment need a yes before the enrollment is created and
            // opened.
            if (item.ShowMessageEnrollment)
            {
                //Alerta para confirmar inscrição.
                if (await base.DisplayAlert(AppResource.Confirm, string.Format(AppResource.ClassConfirm, item.Description), AppResource.Yes, AppResource.No))
                {
                    CourseBusiness courseBusiness = CourseBusiness.GetInstance(this);

                    // The enrollment is opened only after creation succeeds, using the EnrollID
                    // stored on the business object.
                    if ((await courseBusiness.CreateEnrollment(course, item.ClassID)) == CourseBusiness.CourseBusinessAction.CreateEnrollmentSuccess)
                    {
                        ListCoursesClassPage afterPage = this;
                        // Any result other than OpenEnrollmentFail counts as opened; only then,
                        // and only if requested, is this page removed from the stack.
                        if ((await courseBusiness.OpenEnrollment(course, courseBusiness.enroll.EnrollID)) != CourseBusiness.CourseBusinessAction.OpenEnrollmentFail)
                        {
                            if (closeAfterEnrollment)
                                this.Navigation.RemovePage(afterPage);
                        }
                    }
                }
            }
            else if (item.CourseAvaliabilityStatus == TypeCourseAvaliabilityStatus.AvaliableForApproval)
            {
                // Classes that need approval get a confirmation, then an approval request for that
                // class.
                if (await base.DisplayAlert(AppResource.Approval, AppResource.ClassApprovalConfirm, AppResource.Yes, AppResource.No))
                {
                    CourseBusiness courseBusiness = CourseBusiness.GetInstance(this);
                    if (await courseBusiness.CreateApprovalRequest(item.ClassID) == CourseBusiness.CourseBusinessAction.CreateApprovalRequestSuccess)
                    {
                        await base.DisplayAlert(AppResource.Approval, courseBusiness.message, AppResource.OK);

                        // Sets the shared flag so pages that check it in OnAppearing reload, then
                        // leaves this page.
                        CourseCommom.Refresh = true;
                        this.Navigation.RemovePage(this);
                    }
                    else
                    {
                        await base.DisplayAlert(AppResource.Approval, AppResource.ApprovalRequestFail, AppResource.OK);
                    }
                }
            }
            else
            {
                // Classes already enrolled open the course detail when that functionality is on,
                // otherwise the enrollment itself.
                var courseBusiness = CourseBusiness.GetInstance(this);
                if (Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse))
                    courseBusiness.OpenDetail(course, item.EnrollmentID);
                else
                    await courseBusiness.OpenEnrollment(course, item.EnrollmentID);
            }
        }

        /// <summary>
        /// Holds an optional custom subtype that GetInstance builds instead of this class.
        /// </summary>
        private static InstancesController<ListCoursesClassPage> ictrl = new InstancesController<ListCoursesClassPage>();

        /// <summary>
        /// Exibe o detalhe do curso ou, sem inscrição, uma janela com a descrição da turma.
        /// </summary>
        /// <param name="detail">Detail.</param>
        /// <param name="enrollmentId">Enrollment id.</param>
        public void NotEnrollDetail(string detail, int enrollmentId)
        {
            // Course detail needs both the DetailCourse functionality and a non-zero enrollment;
            // otherwise a text overlay is shown.
            if (Functionality.ValidateFunctionality(TypeFunctionality.DetailCourse) && enrollmentId != 0)
                CourseBusiness.GetInstance(this).OpenDetail(course, enrollmentId);
            else
                #region "Detalhes"
            {
                // Set before the overlay is added so back presses close it.
                IsDetailVisible = true;

                //Detalhar.

                Label lblDetail = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = Skin.FontNameDefault,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    TextColor = Color.White,
                    Text = AppResource.Detail
                };

                StackLayout stkTitle = new StackLayout
                {
                    Padding = new Thickness(5),
                    Children = { lblDetail }
                };

                // Text is the tag-stripped detail, a period, a blank line and the MoreDetail text;
                // literal backslash-n sequences become real line breaks and stray backslashes are
                // removed. Example: "Intro." first becomes "Intro.." plus breaks plus MoreDetail,
                // then ".." collapses to one period. Empty or null detail shows only MoreDetail.
                LabelCustom txtDetail = new LabelCustom
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    MaxLines = 10,
                    Text = string.IsNullOrEmpty(detail) ? AppResource.MoreDetail : String.Format("{1}.{0}{0}{2}", Environment.NewLine, Utility.StripTagsRegexCompiled(detail.Trim()), AppResource.MoreDetail)
                                                                                    .Replace(@"\n\n", "." + Environment.NewLine + Environment.NewLine)
                                                                                    .Replace(@"\n", Environment.NewLine)
                                                                                    .Replace("..", ".")
                                                                                    .Replace(@"\ :", ": ")
                                                                                    .Replace("\\", "")
                                                                                    ,
                    TextColor = Color.Black
                };

                StackLayout stkDetail = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(8, 10),
                    Children = { txtDetail }
                };

                //Frame.

                frmDetail = new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.FromRgba(0f, 0f, 0f, 0.5),
                    Padding = new Thickness(5, 5),
                    Opacity = 0,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 275,
                        Children = { stkTitle, stkDetail }
                    }
                };

                // Starts at opacity 0 and fades in over 500 ms; the fade is not awaited, so the
                // view is added at once.
                frmDetail.FadeTo(1, 500, null);
                this.AddView(frmDetail, this);
            }
            #endregion
        }

        /// <summary>
        /// Detalhar um módulo.
        /// </summary>
        /// <param name="details">Details.</param>
        public void Detail(Xamarin.Forms.View details)
        {
            // Shows any caller-supplied view in the same fading overlay, closed the same way
            // through CloseDetail.
            IsDetailVisible = true;

            //Detalhar.

            Label lblDetail = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = "HelveticaNeue-Medium",
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.White,
                Text = AppResource.Detail
            };

            StackLayout stkDetail = new StackLayout
            {
                Padding = new Thickness(5),
                Children = { lblDetail }
            };

            StackLayout stkContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                Children = {
                    details
                }
            };

            //Frame.

            frmDetail = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgba(0f, 0f, 0f, 0.3),
                Padding = new Thickness(5, 5),
                Opacity = 0,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 280,
                    Children = { stkDetail, details }
                }
            };

            // Fades in over 500 ms without awaiting, as in NotEnrollDetail.
            frmDetail.FadeTo(1, 500, null);
            this.AddView(frmDetail, this);
        }
    }
}
