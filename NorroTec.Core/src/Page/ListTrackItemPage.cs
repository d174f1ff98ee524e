/*
 * Shows the elements of one enrollment in a learning track as a grouped, searchable list and opens
 * whatever element the user taps. Each time the page appears, LoadData fetches the track's
 * structure tree on a background task, walks down to the level named by structIndex with
 * FilterList, and turns that level into header-and-items groups with SetupList. Those groups are
 * kept in the list field: the search bar builds filtered copies from it, and the pull-to-refresh
 * command reloads it. A tapped item goes through OpenTrackItem, which picks the course, document,
 * track or sub-track path. Tapping a header with sub-structures pushes a new instance of this same
 * page for that deeper level.
 */
namespace NorroTec.Core.Page {
    using NorroTec.Core.Api;
    using NorroTec.Core.Base;
    using NorroTec.Core.Business;
    using NorroTec.Core.CellView;
    using NorroTec.Core.Data;
    using NorroTec.Core.Enum;
    using NorroTec.Core.Model;
    using NorroTec.Core.Resource;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class ListTrackItemPage : ContentPageBase {
        /// <summary>
        /// Decides in GetInstance whether pages are built directly or through a registered custom
        /// type.
        /// </summary>
        private static InstancesController<ListTrackItemPage> ictrl = new InstancesController<ListTrackItemPage>();
        public static new string TitlePage { get { return AppResource.Track; } }
        /// <summary>
        /// Icon for the navigation bar, chosen by Utility from a light and a dark variant. The menu
        /// icon below always uses the light one.
        /// </summary>
        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_track_light.png", "ic_track_dark.png"); } }
        public static string IconNameMenu { get { return "ic_track_light.png"; } }
        public static string IconNameHome { get { return Utility.GetResourceHome("ic_track_light.png", "ic_track_dark.png"); } }

        /// <summary>
        /// Factory for the top level of a track. When a custom type is registered, constructor
        /// index 0 is used, which matches the order value on the (track, trackName) constructor.
        /// </summary>
        public static ListTrackItemPage GetInstance(Track track, string trackName) {
            if (!ictrl.HasCustom()) { return new ListTrackItemPage(track, trackName); }
            else { return ictrl.GetInstance(0, track, trackName); }
        }
        /// <summary>
        /// Factory for a nested level, used by the header and sub-track taps. Index 1 matches the
        /// order value on the three-argument constructor.
        /// </summary>
        public static ListTrackItemPage GetInstance(Track track, string structIndex, string structName) {
            if (!ictrl.HasCustom()) { return new ListTrackItemPage(track, structIndex, structName); }
            else { return ictrl.GetInstance(1, track, structIndex, structName); }
        }
        #region Constructor
        /// <summary>
        /// Top-level constructor. It leaves structIndex null, so FilterList returns the whole
        /// fetched tree.
        /// </summary>
        [IoCConstructor(order: 0)]
        protected ListTrackItemPage(Track track, string trackName)
            : base() {
            // The title is set before Initialize so the base page has it when createLayout runs.
            Title = trackName;
            this.track = track;
            //
            PreInit();
            // Initialize must run before OnAppearing calls LoadData, because LoadData writes to
            // searchBar and lstTrack.
            Initialize();
            //
            TrackAppPage("ListTrackItemPage", string.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");
        }

        /// <summary>
        /// Constructor for a nested level. The stored structIndex tells FilterList which branch of
        /// the freshly fetched tree to show.
        /// </summary>
        [IoCConstructor(order: 1)]
        protected ListTrackItemPage(Track track, string structIndex, string structName)
            : base() {
            // The page title is the structure name passed in by the caller.
            Title = structName;
            this.track = track;
            this.structIndex = structIndex;
            //
            PreInit();
            Initialize();
            //
            TrackAppPage("ListTrackItemPage", track.TrackId, "TrackId");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set by the search handler. The next run of the pull-to-refresh command then skips its
        /// reload and clears the flag.
        /// </summary>
        protected bool searchText = false;
        /// <summary>
        /// Enrollment whose elements are listed. Its TrackId and EnrollDate key every track API
        /// call on this page.
        /// </summary>
        protected Track track;
        /// <summary>
        /// Path such as "T:1;I:0;T:2" read by FilterList. It is null or empty for the top level.
        /// </summary>
        protected string structIndex;
        /// <summary>
        /// Raw structure tree from the last successful fetch, before filtering and grouping.
        /// </summary>
        protected List<TrackStruct> listTrackStruct;
        /// <summary>
        /// Unfiltered groups for the current level. The search handler always filters from this,
        /// never from what is on screen, so deleting characters brings items back.
        /// </summary>
        private List<TrackStructGroup> list = new List<TrackStructGroup>();
        protected SearchBar searchBar;
        protected ListView lstTrack;
        #endregion

        #region Methods
        /// <summary>
        /// Page settings applied before the layout is built.
        /// </summary>
        protected void PreInit() {
            BackHome = false;
            Icon = IconNamePage;
            BackgroundColor = Color.White;
        }
        /// <summary>
        /// Builds the search bar above a grouped list and hands the grid to the base class through
        /// createLayout.
        /// </summary>
        protected void Initialize() {
            searchBar = new SearchBar() {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HeightRequest = 45,
            };
            // Filtering runs on every keystroke; there is no debounce.
            searchBar.TextChanged += searchBar_TextChanged;
            //
            lstTrack = new ListView() {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() => { return GetCellViewTrackStruct(); }),
                ItemTemplate = new DataTemplate(() => { return GetCellViewTrackItem(); }),
                Footer = new BoxView() { HeightRequest = 90 },
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true,
            };
            // Item taps go to OpenTrackItem. Taps on the group header cell are raised by that
            // cell's own event instead.
            lstTrack.ItemTapped += lstTrack_ItemTapped;
            // With no search in progress this reloads the data. LoadData's finally also clears
            // IsRefreshing, so the spinner stops whether or not the fetch succeeds.
            lstTrack.RefreshCommand = new Command(() => {
                // When the flag is set, this run only clears the flag and does not reload.
                if (!this.searchText) {
                    this.LoadData();
                    this.lstTrack.IsRefreshing = false;
                }
                // Cleared in both branches, so at most one refresh run is skipped per search
                // change.
                this.searchText = false;
            });

            var content = new StackLayout() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { searchBar, lstTrack },
            };
            var layout = new Grid() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { content },
            };
            //
            createLayout(layout);
        }

        /// <summary>
        /// Builds each group header cell and subscribes the page to its click, so every header
        /// created by the template reaches CellViewTrackStruct_OnTrackStructClick.
        /// </summary>
        public CellViewTrackStruct GetCellViewTrackStruct() {
            CellViewTrackStruct cell = new CellViewTrackStruct();
            cell.OnTrackStructClick += CellViewTrackStruct_OnTrackStructClick;
            return cell;
        }
        /// <summary>
        /// Builds each item cell and wires its change-enrollment and sub-elements taps to this
        /// page.
        /// </summary>
        public CellViewTrackItem GetCellViewTrackItem() {
            CellViewTrackItem cell = new CellViewTrackItem();
            cell.OnChangeEnrollTapped += CellViewTrackItem_OnChangeEnrollTapped;
            cell.OnSubElementsTapped += CellViewTrackItem_OnSubElementsTapped;
            return cell;
        }

        /// <summary>
        /// Fetches, narrows and groups the data, then binds it. Any failure becomes an alert: an
        /// ExceptionBase shows its own message, a WebException shows the connection error, and
        /// anything else shows the generic error, including a FormatException from a bad
        /// structIndex.
        /// </summary>
        protected virtual async void LoadData() {
            IsLoading = true;
            // Clearing the text first means the rebound list is not shown under an old search
            // term.
            searchBar.Text = string.Empty;
            // A fresh empty list during the fetch means a search typed meanwhile filters nothing
            // rather than stale groups.
            list = new List<TrackStructGroup>();
            try {
                listTrackStruct = await getTaskData();
                list.Clear();
                list = SetupList(FilterList(listTrackStruct, structIndex));
                // On failure ItemsSource keeps its previous value, but list has already been
                // replaced.
                lstTrack.ItemsSource = list;
            } catch (ExceptionBase ex) {
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            } catch (WebException) {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            } catch (Exception) {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            } finally {
                // Runs on success and failure alike, so the loading indicator and the refresh
                // spinner never stay on.
                IsLoading = false;
                this.lstTrack.IsRefreshing = false;
            }
        }
        /// <summary>
        /// Rebinds the current groups without fetching again.
        /// </summary>
        protected virtual void LoadSubTrackData() {
            lstTrack.ItemsSource = list;
        }
        protected virtual List<TrackStruct> FilterList(List<TrackStruct> listStruct, string structIndex) {
            if (string.IsNullOrEmpty(structIndex)) { return listStruct; }
            //
            object obj = null;
            // A segment without ':' or with a non-numeric index throws here. The exception is
            // caught by LoadData's generic handler.
            string[] idLevels = structIndex.Split(';');
            for (int i = 0; i < idLevels.Length; i++) {
                string[] id = idLevels[i].Split(':');
                var idType = id[0];
                var idValue = int.Parse(id[1]);
                switch (idType) {
                    // The first T segment always indexes the root list, whatever obj holds.
                    case "T":
                        if (i == 0) { obj = listStruct[idValue]; }
                        else { obj = obj is TrackStruct ? (obj as TrackStruct).TrackSubStructs[idValue] : obj is List<TrackStruct> ? (obj as List<TrackStruct>)[idValue] : null; }
                        continue;
                    case "I":
                        obj = ((obj as TrackStruct).Items[idValue].SubTrack.TrackStruct);
                        continue;
                    // Segments of any other type leave obj unchanged.
                    default:
                        continue;
                }
            }
            //
            return obj is TrackStruct ? (obj as TrackStruct).TrackSubStructs : obj is List<TrackStruct> ? (obj as List<TrackStruct>) : null;
        }
        /// <summary>
        /// Converts each structure into a group whose header data comes from the structure and
        /// whose entries are its items. Sub-structures are converted recursively, so the whole
        /// subtree below each group is grouped as well.
        /// </summary>
        protected virtual List<TrackStructGroup> SetupList(List<TrackStruct> listStruct) {
            List<TrackStructGroup> list = new List<TrackStructGroup>();
            foreach (TrackStruct trackStruct in listStruct) {
                // An empty structure name is shown as the generic track label.
                TrackStructGroup group = new TrackStructGroup() {
                    TrackId = trackStruct.TrackId,
                    StructId = trackStruct.StructId,
                    StructName = string.IsNullOrEmpty(trackStruct.StructName) ? AppResource.Track : trackStruct.StructName,
                    TrackSubStructs = trackStruct.TrackSubStructs != null ? SetupList(trackStruct.TrackSubStructs) : null,
                    Enabled = trackStruct.Enabled,
                    StructIndex = trackStruct.StructIndex,
                };
                // Stamps every item with this page's track before adding it. OpenTrackItem later
                // reads item.Track.Status to decide read-only mode. The items are changed in place
                // inside listTrackStruct too.
                group.AddRange(trackStruct.Items.Select(trackItem => { trackItem.Track = this.track; return trackItem; }).ToList());
                list.Add(group);
            }
            return list;
        }

        /// <summary>
        /// Opens a course detail for the enrollment tied to this track element. An enrollment id of
        /// 0 is sent as null. The by-id lookup is tried first when that functionality is enabled.
        /// When it returns null, the code falls back to the list query and takes its first entry.
        /// </summary>
        protected virtual async Task OpenCourse(int courseId, TypeTrackElement elementType) {
            try {
                var enrollmentId = await getTaskTrackEnrollId(courseId);
                // When the functionality is off, only the list query below is used.
                if (Functionality.ValidateFunctionality(TypeFunctionality.CourseById)) {
                    var course = await getTaskCoursesById(courseId, enrollmentId != 0 ? enrollmentId : (int?)null);
                    if (course != null) {
                        var enroll = course.LastEnroll;
                        // OpenDetail receives the course's LastEnroll. It is called with the same
                        // two flag values on both paths.
                        CourseBusiness.GetInstance(this).OpenDetail(course, enroll, false, true);
                        return;
                    }
                }
                List<Course> listCourse = await getTaskCourses(courseId, enrollmentId != 0 ? enrollmentId : (int?)null);
                // An empty or null result tells the user the element could not be opened.
                if (listCourse != null && listCourse.Count > 0) {
                    var course = listCourse[0];
                    var enroll = listCourse[0].LastEnroll;
                    CourseBusiness.GetInstance(this).OpenDetail(course, enroll, false, true);
                } else {
                    await DisplayAlert(AppResource.Track, AppResource.TrackElementOpenFail, AppResource.OK);
                }
            } catch (ExceptionBase ex) {
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            } catch (WebException) {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            } catch (Exception) {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
        }

        /// <summary>
        /// Opens a library document, fetched by id or by a list query filtered on the id, depending
        /// on the enabled functionality. Unlike OpenCourse, a null by-id result does not fall back
        /// to the list query; it goes straight to the failure alert.
        /// </summary>
        protected virtual async Task OpenDocument(int documentId) {
            try {
                DocumentLibrary document = null;
                if (Functionality.ValidateFunctionality(TypeFunctionality.DocumentById)) {
                    document = await getTaskDocumentById(documentId);
                } else {
                    List<DocumentLibrary> listDocument = await getTaskDocuments(documentId);
                    if (listDocument != null && listDocument.Count > 0) {
                        document = listDocument[0];
                    }
                }
                if (document != null) {
                    LibraryBusiness.GetInstance(this).Open(document);
                } else {
                    await DisplayAlert(AppResource.Track, AppResource.TrackElementOpenFail, AppResource.OK);
                }
            } catch (ExceptionBase ex) {
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            } catch (WebException) {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            } catch (Exception) {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
        }

        /// <summary>
        /// Opens a linked track. It first searches the user's tracks in the History, Enrolled and
        /// Available states. When found, it fetches the detail and checks expiry before pushing the
        /// detail page. When not found, it fetches the track item directly and pushes its detail
        /// with this page's track as context.
        /// </summary>
        protected virtual async Task OpenTrack(int trackId) {
            try {
                List<Track> listTrack = await getTaskTrack(trackId);
                //
                if (listTrack?.Count > 0) {
                    var trackItem = listTrack[0];
                    // The null enrollment date asks for the detail without tying it to a specific
                    // enrollment.
                    TrackDetail trackDetail = await getTaskTrackDetail(trackItem.TrackId, null);
                    if (trackDetail != null) {
                        // The comparison uses dates only, against the UTC date. An expire date of
                        // yesterday shows the expired warning and stays on this page. An expire
                        // date of today still opens, and a value equal to MinValue is treated as
                        // no expiry.
                        if (trackDetail.ExpireDate != null && trackDetail.ExpireDate.Value.Date < DateTime.UtcNow.Date && trackDetail.ExpireDate.Value.Date > DateTime.MinValue)
                            await DisplayAlert(AppResource.Warning, AppResource.EnrollImpedimentExpired, AppResource.OK);
                        else
                            await Content.Navigation.PushAsync(TrackDetailPage.GetInstance(trackItem, trackDetail), true);
                    } else {
                        // Without detail data the page is opened from the track alone, with the
                        // overload's flag set to false.
                        await Content.Navigation.PushAsync(TrackDetailPage.GetInstance(trackItem, false), true);
                    }
                } else {
                    var trackItem = await getTaskTrackItem(trackId);
                    if (trackItem != null) {
                        await Content.Navigation.PushAsync(TrackDetailPage.GetInstance(track, trackItem), true);
                    } else {
                        await DisplayAlert(AppResource.Warning, AppResource.TrackElementOpenFail, AppResource.OK);
                    }
                }
            } catch (ExceptionBase ex) {
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            } catch (WebException) {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            } catch (Exception) {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
        }

        /// <summary>
        /// Pushes a nested instance of this page for the sub-track, using the caller's title and
        /// the sub-track's StructIndex.
        /// </summary>
        protected virtual async Task OpenSubTrack(string title, TrackSub subTrack) {
            await Content.Navigation.PushAsync(GetInstance(track, subTrack.StructIndex, title), true);
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Every task here creates its API client and reads the authentication ticket inside a
        /// background task. Exceptions surface at the await and reach the caller's catch blocks.
        /// This one returns the full structure tree for this enrollment, keyed by TrackId and
        /// EnrollDate.
        /// </summary>
        protected virtual async Task<List<TrackStruct>> getTaskData() {
            return await Task<List<TrackStruct>>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetListTrackItem((new DataAuthentication()).GetAuthentication().Ticket, track.TrackId, track.EnrollDate);
            });
        }
        /// <summary>
        /// Looks up a track by id across three statuses. OpenTrack only reads the first entry of
        /// the result.
        /// </summary>
        protected virtual async Task<List<Track>> getTaskTrack(int trackId) {
            return await Task<List<Track>>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetListTrack((new DataAuthentication()).GetAuthentication().Ticket, trackId, null, new TrackStatus[] { TrackStatus.History, TrackStatus.Enrolled, TrackStatus.Available }, 0, 1);
            });
        }
        /// <summary>
        /// Fallback lookup used by OpenTrack when the status search finds nothing.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackItem(int trackId) {
            return await Task<Track>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackItem((new DataAuthentication()).GetAuthentication().Ticket, null, trackId);
            });
        }
        protected virtual async Task<TrackDetail> getTaskTrackDetail(int trackId, DateTime? enrollDate) {
            return await Task<TrackDetail>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackDetail((new DataAuthentication()).GetAuthentication().Ticket, trackId, enrollDate);
            });
        }
        /// <summary>
        /// Resolves the enrollment id for a course element within this track enrollment. OpenCourse
        /// treats 0 as no enrollment.
        /// </summary>
        protected virtual async Task<int> getTaskTrackEnrollId(int elementId) {
            return await Task<int>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackEnrollId((new DataAuthentication()).GetAuthentication().Ticket, track.TrackId, track.EnrollDate, elementId);
            });
        }
        protected virtual async Task<List<TrackEnrollForChange>> getTaskTrackEnrollForChange(int elementId, TypeTrackElement elementType) {
            return await Task<List<TrackEnrollForChange>>.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackEnrollForChange((new DataAuthentication()).GetAuthentication().Ticket, track.TrackId, track.EnrollDate, elementId, elementType);
            });
        }
        /// <summary>
        /// Fetches one course by id, passing the optional enrollment id through to the API.
        /// </summary>
        protected virtual async Task<Course> getTaskCoursesById(int courseId, int? enrollmentId) {
            return await Task<Course>.Factory.StartNew(() => {
                ApiCourse api = new ApiCourse(getServer());
                return api.GetCourseAllEnrollments((new DataAuthentication()).GetAuthentication().Ticket, courseId, enrollmentId, true);
            });
        }
        protected virtual async Task<List<Course>> getTaskCourses(int courseId, int? enrollmentId) {
            return await Task<List<Course>>.Factory.StartNew(() => {
                ApiCourse api = new ApiCourse(getServer());
                return api.GetListAllEnrollments((new DataAuthentication()).GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0, 1, null, true, 0, 0);
            });
        }
        /// <summary>
        /// Here the API client is built on the calling thread; only the call runs in the
        /// background.
        /// </summary>
        protected virtual async Task<bool> getTaskIsCourseMobile(int? courseId) {
            ApiCourse api = new ApiCourse(getServer());
            return await Task<bool>.Factory.StartNew(() => {
                return api.IsCourseMobile((new DataAuthentication()).GetAuthentication().Ticket, courseId);
            });
        }
        /// <summary>
        /// Mobile check for documents, used before OpenDocument.
        /// </summary>
        protected virtual async Task<bool> getTaskIsDocumentMobile(int? documentId) {
            ApiDocumentsLibrary api = new ApiDocumentsLibrary(getServer());
            return await Task<bool>.Factory.StartNew(() => {
                return api.IsDocumentMobile((new DataAuthentication()).GetAuthentication().Ticket, documentId);
            });
        }
        protected virtual async Task<List<DocumentLibrary>> getTaskDocuments(int documentId) {
            return await Task<List<DocumentLibrary>>.Factory.StartNew(() => {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(getServer());
                return api.GetListDocumentLibrary((new DataAuthentication()).GetAuthentication().Ticket, null, null, SortLibraryPage.SortLibraryField.SortByPublishDate, 0, 1, null, documentId);
            });
        }
        /// <summary>
        /// Used by OpenDocument only when the DocumentById functionality is enabled.
        /// </summary>
        protected virtual async Task<DocumentLibrary> getTaskDocumentById(int documentId) {
            return await Task<DocumentLibrary>.Factory.StartNew(() => {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(getServer());
                return api.GetDocumentById((new DataAuthentication()).GetAuthentication().Ticket, documentId);
            });
        }
        protected virtual async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage) {
            await Task.Factory.StartNew(() => {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(getServer());
                api.SaveHit((new DataAuthentication()).GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler propertyChanged;
        public void NotifyChange(string propertyName) {
            if (propertyChanged != null) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Rebuilds the groups for the typed text. A blank value restores the unfiltered list.
        /// Otherwise each group keeps only items whose ElementName contains the text, ignoring case
        /// under the current culture, and groups with no match are dropped. For example, typing
        /// "intro" keeps an item named "Introduction" and hides a group whose items are named
        /// "Quiz" and "Exam". Group header fields are copied so the filtered headers look and act
        /// like the originals.
        /// </summary>
        protected virtual void searchBar_TextChanged(object sender, TextChangedEventArgs e) {
            if (list != null) {
                List<TrackStructGroup> listItens = new List<TrackStructGroup>();
                // Marks a search as active for the refresh command.
                searchText = true;
                try {
                    // BeginRefresh and EndRefresh bracket the swap, and EndRefresh sits in finally
                    // so the list leaves refreshing state even if filtering throws.
                    lstTrack.BeginRefresh();
                    if (string.IsNullOrWhiteSpace(e.NewTextValue)) {
                        // The same list instance is bound again, not a copy.
                        listItens = list;
                    } else {
                        var text = e.NewTextValue;
                        for (int i = 0; i < list.Count; i++) {
                            var item = list[i];
                            IEnumerable<TrackItem> newItem = item.Where(i => !string.IsNullOrEmpty(i.ElementName) && i.ElementName.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) != -1);
                            if (newItem != null && newItem.Count() > 0) {
                                TrackStructGroup itemGroup = new TrackStructGroup() {
                                    TrackId = item.TrackId,
                                    StructId = item.StructId,
                                    StructName = item.StructName,
                                    TrackSubStructs = item.TrackSubStructs,
                                    Enabled = item.Enabled,
                                    StructIndex = item.StructIndex,
                                };
                                itemGroup.AddRange(newItem);
                                listItens.Add(itemGroup);
                            }
                        }
                    }
                    lstTrack.ItemsSource = listItens;
                } finally {
                    lstTrack.EndRefresh();
                }
                if (listItens != null && listItens.Count > 0) {
                    // Brings the first remaining group to the top after each change. Nothing is
                    // scrolled when no group matches.
                    lstTrack.ScrollTo(listItens[0], ScrollToPosition.Start, false);
                }
            }
        }

        /// <summary>
        /// Clears the selection first so the same row can be tapped again. Only TrackItem taps are
        /// handled.
        /// </summary>
        protected virtual async void lstTrack_ItemTapped(object sender, ItemTappedEventArgs e) {
            lstTrack.SelectedItem = null;
            if (e.Item is TrackItem item) {
                await OpenTrackItem(item);
            }
        }
        /// <summary>
        /// Opens an item when it is enabled, when it is a sub-track, or when read-only mode
        /// applies. Read-only means the track's status is Approved or Reproved and the item's
        /// StatusCode is nonzero; it shows a warning and then still opens the element. Any other
        /// disabled item is ignored without a message. IsLoading wraps the whole operation and is
        /// reset in finally.
        /// </summary>
        private async Task OpenTrackItem(TrackItem item) {
            this.IsLoading = true;
            try {
                bool readOnly = (item.Track.Status == TrackStatus.Approved || item.Track.Status == TrackStatus.Reproved) && item.StatusCode != 0;
                if ((item.Enabled || item.ElementType == TypeTrackElement.SubTrack) | readOnly) {
                    if (readOnly) {
                        await DisplayAlert(AppResource.Warning, AppResource.TrackWarningReadOnly, AppResource.OK);
                    }
                    switch (item.ElementType) {
                        // Courses and documents are checked for mobile support first. An
                        // unsupported one shows the NotMobile alert instead of opening.
                        case TypeTrackElement.Course:
                            if (await getTaskIsCourseMobile(item.ElementId)) {
                                await OpenCourse(item.ElementId, item.ElementType);
                            } else {
                                await DisplayAlert(AppResource.Track, AppResource.NotMobile, AppResource.OK);
                            }
                            break;
                        case TypeTrackElement.Document:
                            if (await getTaskIsDocumentMobile(item.ElementId)) {
                                await OpenDocument(item.ElementId);
                            } else {
                                await DisplayAlert(AppResource.Track, AppResource.NotMobile, AppResource.OK);
                            }
                            break;
                        case TypeTrackElement.Track:
                            await OpenTrack(item.ElementId);
                            break;
                        case TypeTrackElement.SubTrack:
                            // The item's ElementTypeName becomes the title of the nested page.
                            await OpenSubTrack(item.ElementTypeName, item.SubTrack);
                            break;
                    }
                }
            } catch (ExceptionBase ex) {
                await DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            } catch (WebException) {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            } catch (Exception) {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            } finally {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Header taps open a nested page only when the group has sub-structures. The group's
        /// StructIndex tells the new page's FilterList where to stop.
        /// </summary>
        protected virtual async void CellViewTrackStruct_OnTrackStructClick(object sender, TrackStructGroup e) {
            IsLoading = true;
            try {
                if (e.HasTrackSubStructs) {
                    await Content.Navigation.PushAsync(GetInstance(track, e.StructIndex, e.StructName), true);
                }
            } finally {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Opens the enrollment-change list for an item, but only when the item allows changing.
        /// </summary>
        protected virtual async void CellViewTrackItem_OnChangeEnrollTapped(object sender, TrackItem e) {
            IsLoading = true;
            try {
                if (e.ChangeEnroll) {
                    await Content.Navigation.PushAsync(ListTrackEnrollForChangePage.GetInstance(track, e), true);
                }
            } finally {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Sub-element taps follow the same path as a row tap.
        /// </summary>
        protected virtual async void CellViewTrackItem_OnSubElementsTapped(object sender, TrackItem e) {
            OpenTrackItem(e);
        }
        /// <summary>
        /// Reloads on every appearance, including when the user returns from a pushed page. Any
        /// state changed there is then shown, and the search text is reset.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            //
            LoadData();
        }
        #endregion
    }
}
