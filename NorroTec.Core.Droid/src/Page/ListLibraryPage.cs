/*
 * Shows a searchable list of library documents grouped by library. Documents are fetched from the
 * server through ApiDocumentsLibrary and drawn with CellViewLibraryHeader group headers and
 * CellViewLibrary cells. Each constructor runs PreInit and then Initialize, which builds the
 * search bar, list and sort button and starts the first LoadData; each appearance then calls
 * Refresh, which resets paging and loads again. When the InfinityListLibrary functionality is on,
 * the server searches and sorts and pages are appended as the last row scrolls into view;
 * otherwise one fetch is sorted and filtered locally on every keystroke. The fields pageIndex,
 * pageOldId, isAppearing and searchText are the shared state that ties these handlers to LoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;

using Xamarin.Forms;

namespace NorroTec.Core.Page
{
   /// <summary>
   /// The page is its own callback target: each cell gets it from CellViewLibrary.GetInstance(this)
   /// and the sort page gets it from OpenSort.
   /// </summary>
   public  class ListLibraryPage : ContentPageBase, ContentPageBase.ILayBackground, CellViewLibrary.ICellViewLibrary, SortLibraryPage.ISortLibrary
    {

        #region Properties

        /// <summary>
        /// Static, so they can be read without an instance; PreInit applies TitlePage and
        /// IconNamePage to the page.
        /// </summary>
        public static String TitlePage { get { return AppResource.ListLibrary; } }

        /// <summary>
        /// Picks the light or dark icon file through Utility.GetResourceNavigationBar; IconNameHome
        /// does the same through GetResourceHome, while IconNameMenu always returns the light file.
        /// </summary>
        public static String IconNamePage { get { return NorroTec.Core.Base.Utility.GetResourceNavigationBar("ic_library_light.png", "ic_library_dark.png"); } }

        public static String IconNameMenu { get { return "ic_library_light.png"; } }

        public static String IconNameHome { get { return Base.Utility.GetResourceHome("ic_library_light.png", "ic_library_dark.png"); } }

        /// <summary>
        /// True while the overlay built by Details is shown; OnBackButtonPressed uses it to close
        /// the overlay instead of leaving the page.
        /// </summary>
        protected bool IsDetailVisible;

        /// <summary>
        /// Every document loaded so far. In paged mode it grows as pages are appended and is
        /// deduplicated by DocumentID; in local mode it is the source the text filter runs over.
        /// </summary>
        protected List<DocumentLibrary> list;

        /// <summary>
        /// Set by the local text filter just before BeginRefresh so the RefreshCommand skips the
        /// server reload; the command clears it again.
        /// </summary>
        protected bool searchText;

        protected Frame frmDetail;

        protected SearchBar searchBar;

        public ListView lstLibrary;

        protected Label lblDataNotFound;

        /// <summary>
        /// Sent to the server with every request and applied by SortList in local mode; its start
        /// value depends on the SortByPublishDate functionality and SortLibrary replaces it.
        /// </summary>
        protected SortLibraryPage.SortLibraryField sortField;

        /// <summary>
        /// While true, the next ItemAppearing event in paged mode is not allowed to request a page,
        /// and that event clears it. It is set after each reset so the rows of a freshly bound list
        /// do not at once ask for page 1.
        /// </summary>
        protected bool isAppearing;

        /// <summary>
        /// Zero-based page number passed to the API; reset to 0 by Refresh, search, sort and
        /// pull-to-refresh, and raised by lstLibrary_ItemAppearing.
        /// </summary>
        protected int pageIndex;

        /// <summary>
        /// DocumentID of the row that last triggered a page load, so the same last row appearing
        /// again does not request another page; 0 means none yet.
        /// </summary>
        protected int pageOldId;

        /// <summary>
        /// A nonzero value asks that, after the next LoadData, the document with this DocumentID be
        /// opened; OpenLibrary sets it back to 0 so this happens once.
        /// </summary>
        public int OpenLibraryId { get; set; }

        /// <summary>
        /// When set, OpenWebPage and Details pass their work to this handler instead of opening the
        /// document or showing the overlay.
        /// </summary>
        public EventHandler<DocumentLibrary> onOpenDocument;

        /// <summary>
        /// When set, a tapped document goes to this handler; otherwise the tap only clears the
        /// selection.
        /// </summary>
        public EventHandler<DocumentLibrary> onSelectDocument;

        #endregion

        #region Controller

        /// <summary>
        /// Shared by all GetInstance methods: when HasCustom reports a custom registration,
        /// GetInstance(index, args) supplies the page for the constructor tagged with that
        /// IoCConstructor index; otherwise the matching constructor is called directly.
        /// </summary>
        protected static InstancesController<ListLibraryPage> ictrl = new InstancesController<ListLibraryPage>();

        public static ListLibraryPage GetInstance()
        {
            // Index 0 matches the parameterless constructor, so no argument array is passed.
            return ictrl.HasCustom() ? ictrl.GetInstance(0, null) : new ListLibraryPage();
        }

        /// <summary>
        /// Page size sent to the API and the least list length at which reaching the end asks for
        /// another page. The field initializer runs before the constructor body, so the first
        /// LoadData already sees 20.
        /// </summary>
        protected int pageCount = 20;

        /// <summary>
        /// call GetInstance exclusively
        /// </summary>

        [IoCConstructor(0)]
        protected ListLibraryPage()
        {
            // currentPage is the page handed to LibraryBusiness.GetInstance whenever a document is
            // opened; here it is this page.
            currentPage = this;
            // PreInit sets title and icon before Initialize builds the content and starts loading;
            // tracking is reported after both.
            PreInit();
            Initialize();
            TrackAppPage("ListLibraryPage", null, null, false, false);
        }

        /// <summary>
        /// Category and tag filters forwarded to the API by getTaskData; both stay null with the
        /// parameterless constructor.
        /// </summary>
        private string categoriesId = null, tags = null;

        private ContentPageBase currentPage;

        /// <summary>
        /// Builds a page filtered by categories and tags whose documents open through the given
        /// page rather than this one.
        /// </summary>
        public static ListLibraryPage GetInstanceWithCategoriesAndTags(string categoriesId, string tags, ContentPageBase page)
        {

            return ictrl.HasCustom() ? ictrl.GetInstance(1, new object[] { categoriesId, tags, page }) :
                                        new ListLibraryPage(categoriesId, tags, page);

        }

        /// <summary>
        /// call GetInstanceWithCategoriesAndTags exclusively
        /// </summary>

        [IoCConstructor(1)]
        protected ListLibraryPage(string categoriesId, string tags, ContentPageBase page)
        {
            this.categoriesId = categoriesId;
            this.tags = tags;
            // Documents opened from this instance are handed to LibraryBusiness with the caller's
            // page.
            currentPage = page;
            PreInit();
            Initialize();
            TrackAppPage("ListLibraryPage", null, null, false, false);
        }

        public static ListLibraryPage GetInstanceWithLibraryId(string categoriesId, string tags, int Id)
        {

            // This passes IoC index 2 with an int as the third argument, matching the int
            // constructor tagged with index 2.
            return ictrl.HasCustom() ? ictrl.GetInstance(2, new object[] { categoriesId, tags, Id }) :
                 new ListLibraryPage(categoriesId, tags, Id);

        }

        /// <summary>
        /// call GetInstanceWithLibraryId exclusively
        /// </summary>

        [IoCConstructor(2)]
        protected ListLibraryPage(string categoriesId, string tags, int Id)
        {
            this.categoriesId = categoriesId;
            this.tags = tags;
            // Stored before Initialize, so the first LoadData opens this document once it
            // finishes.
            OpenLibraryId = Id;
            currentPage = this;
            PreInit();
            Initialize();
            TrackAppPage("ListLibraryPage", null, null, false, false);
        }

        #endregion

        #region HierarchyMethods

        /// <summary>
        /// Virtual and run before Initialize in every constructor, so an override can replace
        /// title, icon and colour before the content is built.
        /// </summary>
        public virtual void PreInit()
        {
            this.BackHome = true;
            this.Title = TitlePage;
            this.Icon = IconNamePage;

            this.BackgroundColor = Color.White;
        }

        public virtual void Initialize()
        {
            this.searchText = false;
            // Both search events are wired here: SearchButtonPressed starts a server search in
            // paged mode, and TextChanged either reloads when the text is cleared or filters
            // locally.
            this.searchBar = new SearchBar { Placeholder = NorroTec.Core.Resource.AppResource.Search, BackgroundColor = Color.Transparent, HeightRequest = 45 };
            this.searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            this.searchBar.TextChanged += searchBar_TextChanged;

            // The default sort is by publish date when that functionality is on, otherwise by
            // document type.
            this.sortField = Functionality.ValidateFunctionality(TypeFunctionality.SortByPublishDate) ? SortLibraryPage.SortLibraryField.SortByPublishDate : SortLibraryPage.SortLibraryField.SortByDocumentType;

            // Grouping is on because ItemsSource receives the List<Library> from SetupList, where
            // each Library is a group of DocumentLibrary rows.
            this.lstLibrary = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return new CellViewLibraryHeader();
                }),

                ItemTemplate = new DataTemplate(() =>
                {
                    // Each cell is given this page as its callback target.
                    return CellViewLibrary.GetInstance(this);
                }),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = true,
                 BackgroundColor = Color.Transparent

            };

            if (Client.theme == "dark" || Client.theme == "transparent")
            {
                lstLibrary.BackgroundColor = Color.Transparent;
            }

            // Pull-to-refresh reloads page 0 unless searchText shows the refresh came from the
            // local filter's BeginRefresh; then nothing is fetched and only the flag is cleared.
            this.lstLibrary.RefreshCommand = new Command(() =>
            {
                if (!this.searchText)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    LoadData(null, false);
                    this.lstLibrary.IsRefreshing = false;
                }

                this.searchText = false;
            });
            // ItemAppearing drives paging and ItemTapped forwards tapped documents.
            this.lstLibrary.ItemAppearing += lstLibrary_ItemAppearing;
            this.lstLibrary.ItemTapped += LstLibrary_ItemTapped;
            this.lstLibrary.BackgroundColor = Color.Transparent;

            // Shown in place of the list when the bound group list is empty; LoadData and the
            // local filter always switch both visibilities together.
            this.lblDataNotFound = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            // Search bar, list and empty label are stacked with no spacing; this stack is passed
            // to createLayout as the page content.
            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                Children = { searchBar, lstLibrary, lblDataNotFound }
            };

            // add sort
            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = Base.CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_sort_light.png" : "ic_sort_dark.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => OpenSort())
            });

            // Set before the first load so the first ItemAppearing from the initial rows cannot
            // request page 1.
            this.isAppearing = true;

            createLayout(content);

            // Starts the first load; OnAppearing later calls Refresh, so the list is fetched again
            // when the page is shown.
            LoadData(null,false);
        }

        /// <summary>
        /// Invoked when the sort is clicked.
        /// </summary>
        protected void OpenSort() {

            //prevent filter open when not all the list is loaded
            if (IsLoading)
                return;

            // The sort page is pushed on the content's navigation stack and given this page and
            // the current sortField.
            this.Content.Navigation.PushAsync(SortLibraryPage.GetInstance(this, this.sortField));
        }

        /// <summary>
        /// Turns the flat list into groups, one Library per LibraryId, each keeping the order its
        /// documents had after sorting, and then orders the groups by LibraryDescription. Example:
        /// A (library 2), B (library 1), C (library 2) become groups [B] and [A, C] when library
        /// 1's description sorts first.
        /// </summary>
        protected List<Library> SetupList(List<DocumentLibrary> listDocumentLibrary)
        {
            var lib = new List<Library>();

            // In paged mode sortField is sent to the server with each request, so local sorting
            // happens only when that functionality is off.
            if (!Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                listDocumentLibrary = SortList(this.sortField, listDocumentLibrary);
            }

            for (var i = 0; i < listDocumentLibrary.Count; i ++)
            {
                var itemDocumentLibrary = listDocumentLibrary[i];
                // Find scans the groups built so far; the first document of a LibraryId creates
                // its group and lends it its LibraryDescription as the group title.
                var library = lib.Find(L => L.LibraryId == itemDocumentLibrary.LibraryId);
                if (library == null)
                {
                    library = new Library
                    {
                        LibraryId = itemDocumentLibrary.LibraryId,
                        LibraryDescription = itemDocumentLibrary.LibraryDescription,
                    };

                    library.Add(itemDocumentLibrary);
                    lib.Add(library);
                }
                else
                {
                    library.Add(itemDocumentLibrary);
                }
            }

            return lib.OrderBy(s => s.LibraryDescription).ToList();
        }

        /// <summary>
        /// Returns a new ordered list for the three known fields: publish date newest first, or
        /// type then extension then title, or title alone. A null or empty list, or any other field
        /// value, comes back unchanged.
        /// </summary>
        protected List<DocumentLibrary> SortList(SortLibraryPage.SortLibraryField field, List<DocumentLibrary> listDocumentLibrary)
        {
            if (listDocumentLibrary != null && listDocumentLibrary.Count > 0)
            {
                switch (field)
                {
                    case SortLibraryPage.SortLibraryField.SortByPublishDate: return listDocumentLibrary.OrderByDescending(s => s.PublishDate).ToList();
                    case SortLibraryPage.SortLibraryField.SortByDocumentType: return listDocumentLibrary.OrderBy(s => s.Type).ThenBy(s => s.DocExt).ThenBy(s => s.Title).ToList();
                    case SortLibraryPage.SortLibraryField.SortByName: return listDocumentLibrary.OrderBy(s => s.Title).ToList();
                }
            }

            return listDocumentLibrary;
        }

        /// <summary>
        /// async void, so callers cannot await it; every failure is caught and shown as an alert,
        /// and the finally resets both busy indicators. A full load (increment false) shows
        /// IsLoading, while a page append shows the list's refresh spinner.
        /// </summary>
        protected virtual async void LoadData(string searchText, bool increment)
        {
            try
            {
                if (!increment)
                {
                    IsLoading = true;
                }
                else
                {
                    this.lstLibrary.IsRefreshing = true;
                }
                // Assigning Text raises the search bar's TextChanged when the value differs, so
                // searchBar_TextChanged can run from here.
                this.searchBar.Text = searchText;

                // The server is resolved once and kept in the shared server field for all API
                // calls below.
                if (server == null) {
                  server = await getServerAsync ();
                }

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
                {
                    // The task is started before deciding between merging and replacing; pageIndex
                    // and the other fields are read when the background delegate runs.
                    var tskGetData = getTaskData(searchText);

                    // Appending puts old rows first and the new page after them; GroupBy then
                    // keeps the first copy of each DocumentID, so a document sent again keeps its
                    // old place. Example: 20 loaded rows plus a page of 20 with 2 already loaded
                    // give 38 rows.
                    if (increment && list != null)
                    {
                        var oldList = list;

                        var newList = await tskGetData;

                        list = new List<DocumentLibrary>();

                        list.AddRange(oldList);
                        list.AddRange(newList.ToList());

                        list = list.GroupBy(d => d.DocumentID).Select(s => s.First()).ToList();
                   }
                    else
                    {
                        list = await tskGetData;
                    }
                }
                else
                {
                    // Local mode always fetches without search text and clears the bar, because
                    // filtering is done in searchBar_TextChanged.
                    searchBar.Text = string.Empty;
                    list = await getTaskData(null);
                }

                // Both paths end here: the flat list is regrouped by SetupList and the group count
                // decides whether the list or the empty label is shown.
                lstLibrary.ItemsSource = null;
                List<Library> objLibrary = SetupList(list);
                lstLibrary.ItemsSource = objLibrary;
                lblDataNotFound.IsVisible = objLibrary.Count == 0;
                lstLibrary.IsVisible = objLibrary.Count != 0;
            }
            catch (ExceptionBase ex)
            {
                // Clauses run from most specific: ExceptionBase shows its own message,
                // WebException a connection error and anything else a generic error.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
                this.lstLibrary.IsRefreshing = false;
            }

            // Runs after the finally, so the requested document opens once the loading state is
            // cleared, and it runs even after a failed load.
            if (OpenLibraryId != 0)
            {
                this.OpenLibrary(this.OpenLibraryId);
            }
        }

        public void Refresh()
        {
            pageIndex = 0;
            pageOldId = 0;
            LoadData(null, false);
        }

        /// <summary>
        /// Opens the document whose DocumentID equals libraryId, looking first in the loaded list;
        /// in paged mode a miss falls back to one unfiltered request of up to 9999 documents.
        /// Nothing opens when the loaded list is null or empty, and OpenLibraryId is cleared
        /// afterwards whether or not a document was found.
        /// </summary>
        protected async void OpenLibrary(int libraryId)
        {
            try
            {
                IsLoading = true;

                if (list != null && list.Count != 0)
                {
                    DocumentLibrary doc = list.Where(n => n.DocumentID == libraryId).FirstOrDefault();
                    if (doc != null)
                    {
                        LibraryBusiness.GetInstance(currentPage).Open(doc);
                    }
                    else
                    {
                        if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
                        {
                            var listT = await getTaskDataFull();
                            doc = listT.Where(n => n.DocumentID == libraryId).FirstOrDefault();
                            if (doc != null)
                            {
                                LibraryBusiness.GetInstance(currentPage).Open(doc);
                            }
                        }
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }

            this.OpenLibraryId = 0;
        }

        /// <summary>
        /// Runs the blocking API call on a background task with the current filters, sort, page and
        /// search text; the authentication ticket is read again for each request.
        /// </summary>
        protected async System.Threading.Tasks.Task<List<DocumentLibrary>> getTaskData(string searchText)
        {
            return await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
               var api = new ApiDocumentsLibrary(server);
               return api.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, categoriesId, tags, sortField, pageIndex, pageCount, searchText, 0);
            });
        }

        /// <summary>
        /// The same request without category, tag or search filters, from page 0 with page size
        /// 9999, used by OpenLibrary to find a document outside the loaded pages.
        /// </summary>
        protected async System.Threading.Tasks.Task<List<DocumentLibrary>> getTaskDataFull()
        {
            return await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
               var api = new ApiDocumentsLibrary(server);
               return api.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, null, null, sortField, 0, 9999, null, 0);
            });
        }

        /// <summary>
        /// Asks the server about the given media server id; OpenWebPage opens a broadcast only when
        /// this returns true and shows BroadcastNotExecute otherwise.
        /// </summary>
        protected async System.Threading.Tasks.Task<bool> getTaskValidateExecutionBroadcastApp(int mediaServerId)
        {
            return await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
               var api = new ApiDocumentsLibrary(server);

               return api.ValidateExecutionBroadcastApp(new DataAuthentication().GetAuthentication().Ticket, mediaServerId);
            });
        }

        /// <summary>
        /// Sends a hit for a document on a background task, with its broadcast flag and a
        /// percentage.
        /// </summary>
        protected async System.Threading.Tasks.Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
               var api = new ApiDocumentsLibrary(server);
               api.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        #endregion

        #region Controls


        /// <summary>
        /// Only DocumentLibrary items are handled; any other tapped item is ignored.
        /// </summary>
        private void LstLibrary_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var documentLibrary = e.Item as DocumentLibrary;

            if (documentLibrary == null)
                return;

            if (onSelectDocument != null)
            {
                onSelectDocument(this, documentLibrary);
            }
            else
            {
                // Deselect item
                lstLibrary.SelectedItem = null;
            }
        }

        /// <summary>
        /// Asks for the next page when the last loaded document scrolls into view. Example with
        /// pageCount 20: after page 0 returns 20 rows, the 20th row, say DocumentID 57, appearing
        /// sets pageIndex 1 and pageOldId 57 and appends; had page 0 returned 15 rows, Count &lt;
        /// 20 stops paging.
        /// </summary>
        public void lstLibrary_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                if (!isAppearing && e.Item is DocumentLibrary)
                {
                    var item = (DocumentLibrary)e.Item;
                    if (list != null && item.DocumentID == list[list.Count - 1].DocumentID && item.DocumentID != pageOldId && list.Count >= pageCount)
                    {
                        pageIndex++;
                        pageOldId = item.DocumentID;
                        LoadData(this.searchBar.Text, true);
                    }
                }
                // Cleared after any row event in paged mode, so only the first event after a reset
                // is skipped.
                isAppearing = false;
            }
        }

        /// <summary>
        /// Invoked when the search is clicked.
        /// </summary>
        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // In local mode the button does nothing, because filtering already happened as the
            // text changed; in paged mode it resets paging and requests page 0 with the bar's
            // text.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                this.pageIndex = 0;
                this.pageOldId = 0;
                this.isAppearing = true;
                this.LoadData(this.searchBar.Text, false);
            }
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This checks the library paging flag. Under that flag, clearing a
            // non-empty search reloads page 0 from the server. Otherwise the loaded list is
            // filtered locally on every keystroke.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                // Reloads only when the text goes from non-empty to empty.
                if (e.NewTextValue == string.Empty && !string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length >= 1)
                {
                    this.pageIndex = 0;
                    this.pageOldId = 0;
                    this.isAppearing = true;
                    this.LoadData(null, false);
                }
            }
            else
            {
                if (list != null)
                {
                    List<Library> listLibrary = new List<Library>();

                    // Set before BeginRefresh so the RefreshCommand run with the spinner fetches
                    // nothing; EndRefresh in the finally stops the spinner even if filtering
                    // throws.
                    this.searchText = true;

                    try
                    {
                        this.lstLibrary.BeginRefresh();

                        // Blank or whitespace text shows the whole loaded list again.
                        if (string.IsNullOrWhiteSpace(e.NewTextValue))
                        {
                            listLibrary = SetupList(this.list);
                        }
                        else
                        {
                            var textSearch = e.NewTextValue.ToUpper();
                            // The match is a case-insensitive substring test over several text
                            // fields. A null field is treated as empty text.
                            listLibrary = SetupList(this.list.FindAll(s => (s.Title ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.DocumentDescription ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.Keywords ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.LibraryDescription ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.CategoryDescription ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.Author ?? string.Empty).ToUpper().Contains(textSearch)
                            || (s.DocExt ?? string.Empty).ToUpper().Contains(textSearch)));
                        }

                        this.lstLibrary.ItemsSource = null;
                        this.lstLibrary.ItemsSource = listLibrary;
                        this.lblDataNotFound.IsVisible = listLibrary.Count == 0;
                        this.lstLibrary.IsVisible = listLibrary.Count != 0;
                    }
                    finally
                    {
                        this.lstLibrary.EndRefresh();
                    }

                    // Scrolls to the first document of the first group; each group holds at least
                    // one document because SetupList creates a group only when adding its first
                    // item.
                    if (listLibrary != null && listLibrary.Count > 0)
                    {
                        this.lstLibrary.ScrollTo(listLibrary[0][0], ScrollToPosition.Start, false);
                    }
                }
            }
        }

        #endregion

        #region Events

        protected override void OnAppearing()
        {
            // Runs on every appearance, including the first, so paging resets and page 0 is
            // reloaded without search text on top of the load started in Initialize.
            this.Refresh();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press while the overlay is open.
            if (IsDetailVisible)
            {
                CloseDetail();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Closes the detail overlay when the layer behind it is clicked.
        /// </summary>
        public void OnLayBackgroundClick()
        {
            CloseDetail();
        }

        /// <summary>
        /// Decides how a document opens: an onOpenDocument handler comes first; otherwise
        /// incompatible documents get an alert, broadcasts are checked with the server first, and
        /// all others go straight to LibraryBusiness with currentPage.
        /// </summary>
        public async void OpenWebPage(DocumentLibrary item)
        {
            if (onOpenDocument != null)
            {
                onOpenDocument(this, item);
            }
            else if (item.Compatible)
            {
                if (item.Type == TypeDocument.broadcast)
                {
                    // IsLoading covers only the server check and the open call.
                    this.IsLoading = true;

                    try
                    {
                        if (await getTaskValidateExecutionBroadcastApp(item.MediaServerId))
                        {
                            LibraryBusiness.GetInstance(currentPage).Open(item);
                        }
                        else
                        {
                            await DisplayAlert(item.Title, AppResource.BroadcastNotExecute, AppResource.OK);
                        }
                    }
                    catch (ExceptionBase ex)
                    {
                        await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
                    }
                    catch (System.Net.WebException)
                    {
                        await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                    }
                    catch (Exception)
                    {
                        await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                    }
                    finally
                    {
                        this.IsLoading = false;
                    }
                }
                else
                {
                    LibraryBusiness.GetInstance(currentPage).Open(item);
                }
            }
            else
            {
              await DisplayAlert(item.Title, AppResource.LibraryExtensionNotCompatible, AppResource.OK);
            }
        }

        /// <summary>
        /// Shows header and details in a frame that starts transparent and fades in over 500 ms,
        /// then is added through base.AddView with this page; CloseDetail removes it. With
        /// onOpenDocument set, the handler is called with a null document instead.
        /// </summary>
        public void Details(Xamarin.Forms.View header, Xamarin.Forms.View details)
        {
            if (onOpenDocument != null)
            {
                onOpenDocument(this, null);
            }
            else
            {
                IsDetailVisible = true;

                var frmDevice = new StackLayout();

                frmDevice.Children.Add(header);

                var lytHeader = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                lytHeader.Children.Add(details);

                this.frmDetail = new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, (double)0.3),
                    Padding = new Thickness(5, 5),
                    Opacity = 0,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 280,
                        Children = { header, details }
                    }
                };

                this.frmDetail.FadeTo(1, 500);

                base.AddView(this.frmDetail, this);
            }
        }

        /// <summary>
        /// The flag and frame reference are cleared after removing the view, so the next back press
        /// leaves the page.
        /// </summary>
        public void CloseDetail()
        {
            base.RemoveView();
            this.IsDetailVisible = false;
            this.frmDetail = null;
        }

        /// <summary>
        /// Applies a new sort: resets paging and isAppearing, then reloads with the current search
        /// text; in local mode LoadData ignores that text and clears the bar.
        /// </summary>
        public void SortLibrary(SortLibraryPage.SortLibraryField field)
        {

            this.sortField = field;
            this.pageIndex = 0;
            this.pageOldId = 0;
            this.isAppearing = true;
            this.LoadData(this.searchBar.Text, false);

        }

        #endregion

    }
}
