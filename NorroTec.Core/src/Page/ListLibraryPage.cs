/*
 * Builds a Xamarin.Forms page that lists library documents grouped by library, with a search bar,
 * a sort toolbar button and a pull-to-refresh list. LoadData fetches documents from
 * ApiDocumentsLibrary on a background task through getTaskData and stores the flat result in list.
 * SetupList groups that list into Library objects ordered by description, and the ListView binds
 * to those groups. When the InfinityListLibrary functionality is on, paging happens on the server:
 * refresh, search, sort and lstLibrary_ItemAppearing reset or advance the shared fields pageIndex,
 * pageOldId and isAppearing before calling LoadData. Otherwise the whole set loads at once and
 * searchBar_TextChanged filters it locally. Every constructor sets categoriesId, tags and
 * currentPage before PreInit and Initialize, because Initialize ends by starting LoadData, which
 * reads them.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Business;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Classe ListLibraryPage Page
    /// </summary>
    public class ListLibraryPage : ContentPageBase, ContentPageBase.ILayBackground, CellViewLibrary.ICellViewLibrary, SortLibraryPage.ISortLibrary
    {
        /// <summary>
        /// True while the frame added by Details is on screen; OnBackButtonPressed uses it to close
        /// that frame instead of navigating back.
        /// </summary>
        protected bool IsDetailVisible = false;
        /// <summary>
        /// Flat documents from the last load, which accumulate across pages in infinite mode; this
        /// is the source for grouping, local filtering and the lookup in OpenLibrary.
        /// </summary>
        protected List<DocumentLibrary> list;
        /// <summary>
        /// Set by the local filter in searchBar_TextChanged so the pull-to-refresh command skips
        /// one reload and clears it; this field is shadowed by the searchText parameters of
        /// LoadData and getTaskData.
        /// </summary>
        protected bool searchText;

        protected Frame frmDetail;
        protected SearchBar searchBar;
        public ListView lstLibrary;
        protected Label lblDataNotFound;
        /// <summary>
        /// Current sort order, sent with every API request and applied by SortList when infinite
        /// mode is off.
        /// </summary>
        protected SortLibraryPage.SortLibraryField sortField;
        /// <summary>
        /// True right after a fresh load starts, so the first ItemAppearing event that follows does
        /// not request a next page; lstLibrary_ItemAppearing clears it.
        /// </summary>
        protected bool isAppearing;

        /// <summary>
        /// Zero-based page number sent to the API, advanced by one for each next-page fetch and
        /// reset to 0 by refresh, search and sort.
        /// </summary>
        protected int pageIndex = 0;
        /// <summary>
        /// Page size per request, and also the threshold below which no next page is requested.
        /// </summary>
        protected int pageCount = 20;
        /// <summary>
        /// DocumentID of the item that last triggered a next-page fetch, so the same item appearing
        /// again does not request the page twice; 0 means none yet.
        /// </summary>
        protected int pageOldId = 0;

        /// <summary>
        /// Document to open automatically after LoadData finishes; 0 means none, and OpenLibrary
        /// sets it back to 0 after its attempt.
        /// </summary>
        public int OpenLibraryId { get; set; }

        /// <summary>
        /// Category and tag filters passed to the API by getTaskData; the parameterless constructor
        /// leaves them null.
        /// </summary>
        private string categoriesId;
        private string tags;
        /// <summary>
        /// Page handed to LibraryBusiness.GetInstance whenever a document is opened.
        /// </summary>
        private ContentPageBase currentPage;

        /// <summary>
        /// When set, OpenWebPage and Details pass the document to this handler instead of opening
        /// it or building the detail frame.
        /// </summary>
        public EventHandler<DocumentLibrary> onOpenDocument;
        /// <summary>
        /// When set, it receives each tapped document; when null, the selection is cleared instead.
        /// </summary>
        public EventHandler<DocumentLibrary> onSelectDocument;

        /// <summary>
        /// Shared by all instances; when a custom type is registered, the GetInstance methods build
        /// through it, using the index given in IoCConstructor.
        /// </summary>
        protected static InstancesController<ListLibraryPage> ictrl = new InstancesController<ListLibraryPage>();

        /// <summary>
        /// Titile descritivo da página
        /// </summary>
        public static string TitlePage
        {
            get
            {
                return Resource.AppResource.ListLibrary;
            }
        }

        /// <summary>
        /// Obter ou o ícone de exibição associado a esta página
        /// </summary>
        public static string IconNamePage
        {
            get
            {
                // The choice between the light and dark icon names is made by
                // Utility.GetResourceNavigationBar.
                return Utility.GetResourceNavigationBar("ic_library_light.png", "ic_library_dark.png");
            }
        }

        /// <summary>
        /// Obter ou o ícone de exibição associado ao menu
        /// </summary>
        public static string IconNameMenu
        {
            get
            {
                // Always returns the light variant, unlike the other icon properties.
                return "ic_library_light.png";
            }
        }

        /// <summary>
        /// Obter ou o ícone de exibição associado a página home
        /// </summary>
        public static string IconNameHome
        {
            get
            {
                return Utility.GetResourceHome("ic_library_light.png", "ic_library_dark.png");
            }
        }

        /// <summary>
        /// Metodo cria uma instance de ListLibraryPage
        /// </summary>
        public static ListLibraryPage GetInstance()
        {
            // Index 0 selects the parameterless constructor marked IoCConstructor(0).
            return ictrl.HasCustom() ? ictrl.GetInstance(0, null) : new ListLibraryPage();
        }

        [IoCConstructor(0)]
        protected ListLibraryPage()
        {
            categoriesId = null;
            tags = null;
            currentPage = this;
            // PreInit sets the title and icon; Initialize then builds the controls and starts the
            // first load.
            PreInit();
            Initialize();
            TrackAppPage(nameof(ListLibraryPage));
        }

        /// <summary>
        /// Metodo cria uma instance de ListLibraryPage pelas categoria e a tag
        /// </summary>
        public static ListLibraryPage GetInstanceWithCategoriesAndTags(string categoriesId, string tags, ContentPageBase page)
        {
            // Index 1 matches the constructor marked IoCConstructor(1), which takes the same three
            // arguments.
            return ictrl.HasCustom() ? ictrl.GetInstance(1, categoriesId, tags, page) : new ListLibraryPage(categoriesId, tags, page);
        }

        /// <summary>
        /// Inicializar uma nova instville da ListLibraryPage
        /// </summary>
        [IoCConstructor(1)]
        protected ListLibraryPage(string categoriesId, string tags, ContentPageBase page)
        {
            this.categoriesId = categoriesId;
            this.tags = tags;
            // Documents opened later go through this given page rather than through the list page
            // itself.
            currentPage = page;
            PreInit();
            Initialize();
            TrackAppPage(nameof(ListLibraryPage));
        }

        /// <summary>
        /// Metodo cria uma instance de ListLibraryPage
        /// </summary>
        public static ListLibraryPage GetInstanceWithLibraryId(string categoriesId, string tags, int Id)
        {

            // Passes constructor index 2, matching the int overload marked IoCConstructor(2).
            return ictrl.HasCustom() ? ictrl.GetInstance(2, categoriesId, tags, Id) : new ListLibraryPage(categoriesId, tags, Id);
        }

        /// <summary>
        ///  Inicializar uma nova instville da ListLibraryPage
        /// </summary>
        [IoCConstructor(2)]
        protected ListLibraryPage(string categoriesId, string tags, int Id)
        {
            this.categoriesId = categoriesId;
            this.tags = tags;
            // Set before Initialize so the first LoadData, once finished, opens this document.
            OpenLibraryId = Id;
            currentPage = this;
            PreInit();
            Initialize();
            TrackAppPage(nameof(ListLibraryPage));
        }

        /// <summary>
        /// Metodo executado antes do Initialize
        /// </summary>
        public virtual void PreInit()
        {
            BackHome = true;
            Title = TitlePage;
            Icon = IconNamePage;
            BackgroundColor = Xamarin.Forms.Color.White;
        }

        /// <summary>
        /// Metodo executado para inicializar os controles da pagina
        /// </summary>
        public virtual void Initialize()
        {
            searchText = false;
            // Defaults to sorting by publish date when that functionality is enabled, otherwise by
            // document type; SortLibrary can change it later.
            sortField = Functionality.ValidateFunctionality(TypeFunctionality.SortByPublishDate) ? SortLibraryPage.SortLibraryField.SortByPublishDate : SortLibraryPage.SortLibraryField.SortByDocumentType;

            searchBar = new SearchBar { Placeholder = Resource.AppResource.Search, BackgroundColor = Color.Transparent, HeightRequest = 45 };
            // Only infinite mode reacts to the search button; in local mode, filtering runs on
            // each text change.
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;

            // Grouping is enabled, so ItemsSource must be a collection of groups; SetupList
            // supplies Library objects, each holding its DocumentLibrary items.
            lstLibrary = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return new CellViewLibraryHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each cell receives this page, which implements
                    // CellViewLibrary.ICellViewLibrary through OpenWebPage and Details.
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

            // Pull-to-refresh restarts paging at page 0 and reloads with no search term, unless a
            // local filter has just set searchText, in which case it only clears the flag.
            lstLibrary.RefreshCommand = new Command(() =>
            {
                if (searchText == false)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    LoadData();
                    // LoadData is async void, so this line runs at its first await; LoadData's
                    // finally block clears IsRefreshing again when the load ends.
                    lstLibrary.IsRefreshing = false;
                }
                searchText = false;
            });

            // ItemAppearing drives the infinite scroll, and ItemTapped handles selection.
            lstLibrary.ItemAppearing += lstLibrary_ItemAppearing;
            lstLibrary.ItemTapped += LstLibrary_ItemTapped;

            lstLibrary.BackgroundColor = Color.Transparent;

            // Shown in place of the list whenever the grouped result is empty.
            lblDataNotFound = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = Resource.AppResource.DataNotFound
            };

            StackLayout body = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                Children = { searchBar, lstLibrary, lblDataNotFound }
            };

            // The sort button opens SortLibraryPage, which reports the chosen field back through
            // SortLibrary.
            ToolbarItems.Add(new ToolbarItem()
            {
                Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_sort_light.png" : "ic_sort_dark.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => OpenSort())
            });

            // Skips a next-page fetch on the first ItemAppearing after the initial load.
            isAppearing = true;

            createLayout(body);

            // Starts the first load; because LoadData is async void, the constructor returns
            // before any data arrive.
            LoadData();
        }

        protected void OpenSort()
        {
            // Ignores the button while a load is running.
            if (!IsLoading)
            {
                // Passes this page as the ISortLibrary callback, together with the current field.
                Content.Navigation.PushAsync(SortLibraryPage.GetInstance(this, sortField));
            }
        }

        /// <summary>
        /// ordenar os conteúdo e agrupar pelas bibliotecas
        /// </summary>
        protected List<Library> SetupList(List<DocumentLibrary> listDocumentLibrary)
        {
            // Groups are created in first-seen order and reordered only at the end, so the sort
            // field affects the order within each library.
            List<Library> list = new List<Library>();

            // In infinite mode, the list keeps the order in which pages arrived, and sortField
            // travels in the request; only local mode sorts here.
            if (!Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                listDocumentLibrary = SortList(sortField, listDocumentLibrary);
            }

            // Example: documents A (library 3), B (library 1) and C (library 3) give groups 3:[A,
            // C] and 1:[B], which are then ordered by LibraryDescription.
            for (int it = 0; it < listDocumentLibrary.Count; it++)
            {
                DocumentLibrary itemDocumentLibrary = listDocumentLibrary[it];

                // Para cada biblioteca
                Library Library = list.Find((Library L) =>
                {
                    //Distingue a biblioteca pelo ID da biblioteca e não mais pela Descrição,
                    //pois é possível que exista em duas bibliotecas diferentes com a mesma Descrição, 
                    //para resolver, estamos agora relacionando com o ID da biblioteca
                    return L.LibraryId == itemDocumentLibrary.LibraryId;
                });

                if (Library == null)
                {
                    Library = new Library
                    {
                        // Encapsula Biblioteca/Item
                        LibraryId = itemDocumentLibrary.LibraryId,
                        LibraryDescription = itemDocumentLibrary.LibraryDescription
                    };
                    Library.Add(itemDocumentLibrary);


                    list.Add(Library);
                }
                else
                {
                    Library.Add(itemDocumentLibrary);
                }
            }

            // Libraries with equal descriptions stay separate groups because they are keyed by
            // LibraryId; OrderBy is stable, so ties keep their first-seen order.
            return list.OrderBy(s => s.LibraryDescription).ToList();
        }

        protected List<DocumentLibrary> SortList(SortLibraryPage.SortLibraryField field, List<DocumentLibrary> listDocumentLibrary)
        {
            // A null or empty list is returned unchanged, and a field with no case here leaves the
            // order as it was.
            if (listDocumentLibrary != null && listDocumentLibrary.Count > 0)
            {
                switch (field)
                {
                    case SortLibraryPage.SortLibraryField.SortByPublishDate:
                        // Newest first.
                        listDocumentLibrary = listDocumentLibrary.OrderByDescending(s => s.PublishDate).ToList();
                        break;
                    case SortLibraryPage.SortLibraryField.SortByDocumentType:
                        // Within one type, ties are broken by extension and then by title.
                        listDocumentLibrary = listDocumentLibrary.OrderBy(s => s.Type).ThenBy(s => s.DocExt).ThenBy(s => s.Title).ToList();
                        break;
                    case SortLibraryPage.SortLibraryField.SortByName:
                        listDocumentLibrary = listDocumentLibrary.OrderBy(s => s.Title).ToList();
                        break;
                }
            }

            return listDocumentLibrary;
        }

        /// <summary>
        /// When increment is true, the fetched page is appended to list; otherwise list is
        /// replaced. The searchText parameter is the term sent to the server.
        /// </summary>
        protected virtual async void LoadData(string searchText = null, bool increment = false)
        {
            try
            {
                if (!increment)
                {
                    IsLoading = true;
                }
                else
                {
                    IsLoading = true;
                }

                // Mirrors the term in the search bar, so a reload without a term empties the box.
                searchBar.Text = searchText;

                // The server is resolved once, then reused by every later API call.
                if (server == null)
                {
                    server = await getServerAsync();
                }

                List<DocumentLibrary> listDocumentLibraryTemp = new List<DocumentLibrary>();

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
                {
                    // Reads pageIndex, so callers must set it before calling LoadData.
                    Task<List<DocumentLibrary>> taskDocumentLibrary = getTaskData(searchText);

                    if (increment && list != null)
                    {
                        List<DocumentLibrary> oldList = list;
                        List<DocumentLibrary> IncrementList = await taskDocumentLibrary;

                        list = new List<DocumentLibrary>();

                        list.AddRange(oldList);
                        list.AddRange(IncrementList);

                        // Deduplicates by DocumentID and keeps the first occurrence; for example,
                        // old [1,2,3] plus page [3,4] gives [1,2,3,4].
                        list = list.GroupBy(d => d.DocumentID).Select(s => s.First()).ToList();
                    }
                    else
                    {
                        list = listDocumentLibraryTemp = await taskDocumentLibrary;
                    }
                }
                else
                {
                    // Local mode always loads the full set without a term and clears any typed
                    // filter.
                    searchBar.Text = string.Empty;
                    list = listDocumentLibraryTemp = await getTaskData();
                }

                List<Library> listDocumentGrouped = SetupList(list);

                lstLibrary.ItemsSource = listDocumentGrouped;
                // Shows the empty label and hides the list when there are no groups, and the
                // reverse otherwise.
                lblDataNotFound.IsVisible = listDocumentGrouped.Count == 0;
                lstLibrary.IsVisible = listDocumentGrouped.Count != 0;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase messages are shown as they are; web failures and any other
                // exception get fixed resource texts. The specific catches must stay ahead of the
                // general one.
                await DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                // Runs on success and on failure, so the loading state and the refresh indicator
                // always end.
                IsLoading = false;
                lstLibrary.IsRefreshing = false;
            }

            // Sits outside the try, so a pending document is looked up after every load, including
            // one that failed.
            if (OpenLibraryId != 0)
            {
                OpenLibrary(OpenLibraryId);
            }
        }

        /// <summary>
        /// Resets paging and reloads page 0 with no search term; OnAppearing calls this.
        /// </summary>
        public void Refresh()
        {
            pageIndex = 0;
            pageOldId = 0;
            LoadData();
        }

        protected async void OpenLibrary(int libraryId)
        {
            try
            {
                IsLoading = true;

                if (list != null)
                {
                    // libraryId is matched against DocumentID in the loaded list.
                    DocumentLibrary elementLibrary = list.Where(n => n.DocumentID == libraryId).FirstOrDefault();
                    if (elementLibrary != null)
                    {
                        LibraryBusiness.GetInstance(currentPage).Open(elementLibrary);
                    }
                    else
                    {
                        // In infinite mode the document may sit on a page not yet loaded, so an
                        // unfiltered list from page 0 is fetched and searched; in local mode a
                        // miss does nothing.
                        if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
                        {
                            DocumentLibrary elementLibraryOfDb = (await getTaskDataFull()).Where(n => n.DocumentID == libraryId).FirstOrDefault();
                            if (elementLibraryOfDb != null)
                            {
                                LibraryBusiness.GetInstance(currentPage).Open(elementLibraryOfDb);
                            }
                        }
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }

            // Cleared whether or not the document was found, so later loads do not try again.
            OpenLibraryId = 0;
        }

        protected async Task<List<DocumentLibrary>> getTaskData(string searchText = null)
        {
            // Runs the blocking API call on a background task; the filters, sort field, pageIndex
            // and pageCount are read when the task runs, not when it is created.
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(server);
                // The authentication ticket is fetched again on every call.
                List<DocumentLibrary> listDocumentLibraryFromJSonObject = api.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, categoriesId, tags, sortField, pageIndex, pageCount, searchText);

                return listDocumentLibraryFromJSonObject;
            });
        }

        protected async Task<List<DocumentLibrary>> getTaskDataFull()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(server);
                // Ignores the category and tag filters and any term, and always asks for page 0;
                // OpenLibrary uses it.
                List<DocumentLibrary> listDocumentLibraryFromJSonObject = api.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket, null, null, sortField, 0, 9999);

                return listDocumentLibraryFromJSonObject;
            });
        }

        /// <summary>
        /// Asks the server whether the broadcast for mediaServerId can run; OpenWebPage opens a
        /// broadcast only when this returns true.
        /// </summary>
        protected async Task<bool> getTaskValidateExecutionBroadcastApp(int mediaServerId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(server);
                return api.ValidateExecutionBroadcastApp(new DataAuthentication().GetAuthentication().Ticket, mediaServerId);
            });
        }

        /// <summary>
        /// Sends a hit for documentId with the given percentage on a background task; any exception
        /// reaches the awaiting caller.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(server);
                api.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }


        private void LstLibrary_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only DocumentLibrary items are handled; any other item gives null and is ignored.
            DocumentLibrary document = e.Item as DocumentLibrary;

            if (document != null)
            {
                if (onSelectDocument != null)
                {
                    onSelectDocument(this, document);
                }
                else
                {
                    lstLibrary.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Metodo executado quando um item da lsita rolou o suficiente para iniciar o elemento
        /// </summary>
        public void lstLibrary_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Pages only in infinite mode; otherwise the event does nothing and isAppearing keeps
            // its value.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                if (!isAppearing && e.Item is DocumentLibrary)
                {
                    DocumentLibrary item = (DocumentLibrary)e.Item;

                    // Fetches the next page when the last loaded document appears, that document
                    // has not already triggered a fetch, and at least pageCount documents are
                    // loaded. Example: with 20 loaded and id 812 last, pageIndex goes from 0 to 1
                    // and pageOldId becomes 812.
                    if (list != null && item.DocumentID == list[list.Count - 1].DocumentID && item.DocumentID != pageOldId && list.Count >= pageCount)
                    {
                        pageIndex += 1;
                        pageOldId = item.DocumentID;
                        // Keeps the current term, so the next page continues the same search.
                        LoadData(searchBar.Text?.Trim(), true);
                    }
                }

                // Cleared on every event, so only the first ItemAppearing after a reset is
                // skipped.
                isAppearing = false;
            }
        }

        /// <summary>
        /// SearchButtonPressed
        /// </summary>
        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Local mode ignores the button, because searchBar_TextChanged already filters.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                pageIndex = 0;
                pageOldId = 0;
                isAppearing = true;
                LoadData(searchBar.Text?.Trim());
            }
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In infinite-list mode the server branch runs. In the server branch, only clearing a
            // non-empty box reloads page 0 without a search term.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                if (e.NewTextValue == string.Empty && !string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length >= 1)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    isAppearing = true;
                    LoadData();
                }
            }
            else
            {
                // Local filter over the already loaded list, case-insensitive through ToUpper.
                // A null text field of a document counts as empty.
                if (list != null)
                {
                    List<Library> listDocumentGrouped = new List<Library>();
                    // Set before BeginRefresh so that, if the refresh command runs now, it clears
                    // the flag instead of reloading from the server.
                    searchText = true;
                    try
                    {
                        // EndRefresh sits in finally, so the indicator is cleared even if grouping
                        // throws.
                        lstLibrary.BeginRefresh();

                        if (string.IsNullOrWhiteSpace(e.NewTextValue))
                        {
                            // Blank or whitespace-only text restores the full grouped list.
                            listDocumentGrouped = SetupList(list);
                        }
                        else
                        {
                            // Uppercased once, so each field comparison below ignores case.
                            String text = e.NewTextValue.ToUpper();

                            listDocumentGrouped = SetupList(list.FindAll(s => (s.Title ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.DocumentDescription ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.Keywords ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.LibraryDescription ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.CategoryDescription ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.Author ?? string.Empty).ToUpper().Contains(text) ||
                                                                              (s.DocExt ?? string.Empty).ToUpper().Contains(text)));
                        }

                        lstLibrary.ItemsSource = listDocumentGrouped;
                        lblDataNotFound.IsVisible = listDocumentGrouped.Count == 0;
                        lstLibrary.IsVisible = listDocumentGrouped.Count != 0;
                    }
                    finally
                    {
                        lstLibrary.EndRefresh();
                    }

                    // [0][0] is safe here because SetupList creates a group only together with its
                    // first document.
                    if (listDocumentGrouped != null && listDocumentGrouped.Count > 0)
                    {
                        // Inclui o deslocamento da lista para o topo
                        lstLibrary.ScrollTo(listDocumentGrouped[0][0], ScrollToPosition.Start, false);
                    }
                }
            }
        }

        /// <summary>
        /// Metodo executado ao aparecer a pagine
        /// </summary>
        protected override void OnAppearing()
        {
            // Every time the page appears, paging resets and the list reloads.
            Refresh();
        }

        /// <summary>
        /// Evento disparado ao clicar no botão back
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Back first closes an open detail frame and consumes the press; only when no frame is
            // open does normal back handling run.
            if (IsDetailVisible)
            {
                CloseDetail();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Evento disparado quando o click do Background é apertado
        /// </summary>
        public void OnLayBackgroundClick()
        {
            // Tapping the background layer closes the detail frame.
            CloseDetail();
        }

        /// <summary>
        /// ICellViewLibrary Metodos pattern
        /// </summary>
        public async void OpenWebPage(DocumentLibrary item)
        {
            // An external handler takes over opening entirely, so none of the checks below run.
            if (onOpenDocument != null)
            {
                onOpenDocument(this, item);
            }
            else
            {
                // An incompatible document only shows an alert.
                if (item.Compatible)
                {
                    // A broadcast is checked with the server before it opens; other types open at
                    // once.
                    if (item.Type == TypeDocument.broadcast)
                    {
                        IsLoading = true;
                        try
                        {
                            if (await getTaskValidateExecutionBroadcastApp(item.MediaServerId))
                            {
                                LibraryBusiness.GetInstance(currentPage).Open(item);
                            }
                            else
                            {
                                await DisplayAlert(item.Title, Resource.AppResource.BroadcastNotExecute, Resource.AppResource.OK);
                            }
                        }
                        catch (ExceptionBase ex)
                        {
                            await DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
                        }
                        catch (System.Net.WebException)
                        {
                            await DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
                        }
                        catch (Exception)
                        {
                            await DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
                        }
                        finally
                        {
                            IsLoading = false;
                        }
                    }
                    else
                    {
                        LibraryBusiness.GetInstance(currentPage).Open(item);
                    }
                }
                else
                {
                    await DisplayAlert(item.Title, Resource.AppResource.LibraryExtensionNotCompatible, Resource.AppResource.OK);
                }
            }
        }

        /// <summary>
        /// Detalhes
        /// </summary>
        public void Details(View header, View details)
        {
            if (onOpenDocument != null)
            {
                // With an external handler, no frame is built and the handler receives null
                // instead of a document.
                onOpenDocument(this, null);
            }
            else
            {
                IsDetailVisible = true;

                Xamarin.Forms.StackLayout stkDetails = new StackLayout();
                stkDetails.Children.Add(header);
                StackLayout stkDetail = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        details
                    }
                };

                // The frame starts fully transparent and fades in over 500 ms; its content asks
                // for a width of 280.
                frmDetail = new Frame
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.3),
                    Padding = new Thickness(5, 5),
                    Opacity = 0,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 280,
                        Children =
                    {
                        header,
                        details
                    }
                    }
                };

                frmDetail.FadeTo(1, 500);

                // Added through the base class; CloseDetail removes it again with RemoveView.
                AddView(frmDetail, this);
            }
        }

        /// <summary>
        /// FecharDetalhes
        /// </summary>
        public void CloseDetail()
        {
            // Clears the flag and the reference once the view is removed, so back presses stop
            // being intercepted.
            RemoveView();

            IsDetailVisible = false;
            frmDetail = null;
        }


        /// <summary>
        /// ISortLibrary Metodos pattern
        /// </summary>
        public void SortLibrary(SortLibraryPage.SortLibraryField field)
        {
            // Called by SortLibraryPage; resets paging and reloads with the current term, so the
            // new order applies from page 0.
            sortField = field;
            pageIndex = 0;
            pageOldId = 0;
            isAppearing = true;
            LoadData(searchBar.Text?.Trim());
        }
    }
}
