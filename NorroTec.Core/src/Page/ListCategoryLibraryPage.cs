/*
 * Shows a searchable Xamarin.Forms list of library categories and documents fetched from a
 * documents-library API, with a "data not found" label when the result is empty. Static factory
 * methods defer to a shared instances controller when a custom type is registered, otherwise they
 * call one of three constructors. Each constructor sets the filter fields, then runs PreInit and
 * Initialize, which builds the UI and starts LoadData. Rows call back into OpenWebPage, Details
 * and OpenCategory. Details shows a fading overlay that CloseDetail removes, whether from the back
 * button or a background tap, and the onOpenDocument and onSelectDocument hooks let a host page
 * take over opening and tapping.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Implements the cell callback interfaces so that rows built with this page can open
    /// documents, show details and drill into categories, and ILayBackground so that a tap outside
    /// the detail overlay closes it.
    /// </summary>
    public class ListCategoryLibraryPage : ContentPageBase, ContentPageBase.ILayBackground, CellViewLibrary.ICellViewLibrary, CellViewCategory.ICellViewCategory
    {
        /// <summary>
        /// True while the detail overlay is shown; OnBackButtonPressed checks it to close the
        /// overlay instead of navigating back.
        /// </summary>
        protected bool IsDetailVisible = false;

        /// <summary>
        /// Shared by every instance. The factory methods pass constructor indexes 0, 1 and 2, which
        /// match the IoCConstructor attributes on the three constructors.
        /// </summary>
        private static InstancesController<ListCategoryLibraryPage> ictrl = new InstancesController<ListCategoryLibraryPage>();

        /// <summary>
        /// Latest result of getTaskData, bound directly as the list's ItemsSource; items may be
        /// categories or documents.
        /// </summary>
        protected List<object> list;

        /// <summary>
        /// When true, the next refresh command skips reloading. The command clears the flag again
        /// either way.
        /// </summary>
        protected bool searchText;

        /// <summary>
        /// Null means the top level; PreInit enables BackHome only in that case, and the value is
        /// sent to the API as a filter.
        /// </summary>
        protected int? categoryId = null;
        /// <summary>
        /// Sent to the API as a filter and carried into child category pages by OpenCategory.
        /// </summary>
        private string tags = null;

        /// <summary>
        /// Page passed to LibraryBusiness when documents are opened. It is this page for the first
        /// two constructors and the caller's page for the third.
        /// </summary>
        private ContentPageBase currentPage;

        protected SearchBar searchBar;
        public ListView lstLibrary;
        protected Label lblDataNotFound;
        protected Frame frmDetail = null;

        /// <summary>
        /// When set, OpenWebPage and Details only invoke this handler and return; Details passes
        /// null as the document.
        /// </summary>
        public EventHandler<DocumentLibrary> onOpenDocument = null;
        /// <summary>
        /// When set, tapping a document row invokes this handler; otherwise the row selection is
        /// cleared.
        /// </summary>
        public EventHandler<DocumentLibrary> onSelectDocument = null;
        /// <summary>
        /// Zero means no document to open. A nonzero id makes LoadData fetch that document and open
        /// it once the list has loaded.
        /// </summary>
        public int OpenLibraryId { get; set; }

        public static string TitlePage
        {
            get
            {
                return AppResource.ListLibrary;
            }
        }

        public static string IconNamePage
        {
            get
            {
                return Utility.GetResourceNavigationBar("ic_library_light.png", "ic_library_dark.png");
            }
        }

        public static string IconNameMenu
        {
            get
            {
                // The menu always uses the light icon, unlike the navigation bar and home icons,
                // which pass both light and dark variants.
                return "ic_library_light.png";
            }
        }

        public static string IconNameHome
        {
            get
            {
                return Utility.GetResourceHome("ic_library_light.png", "ic_library_dark.png");
            }
        }

        /// <summary>
        /// Uses controller index 0 with no arguments when a custom type is registered, otherwise
        /// the parameterless constructor.
        /// </summary>
        public static ListCategoryLibraryPage GetInstance()
        {
            if (ictrl.HasCustom())
                return ictrl.GetInstance(0, null);
            else
                return new ListCategoryLibraryPage();
        }

        [IoCConstructor(0)]
        protected ListCategoryLibraryPage() : base()
        {
            // categoryId must be assigned before PreInit, which reads it to decide BackHome.
            categoryId = null;
            tags = null;
            currentPage = this;
            PreInit();
            Initialize();
            TrackAppPage("ListCategoryLibraryPage");
        }

        public static ListCategoryLibraryPage GetInstanceWithCategoriesAndTags(int? categoryId, string tags, string title)
        {
            if (ictrl.HasCustom())
                return ictrl.GetInstance(1, new object[] { categoryId, tags, title });
            else
                return new ListCategoryLibraryPage(categoryId, tags, title);
        }

        [IoCConstructor(1)]
        protected ListCategoryLibraryPage(int? categoryId, string tags, string title) : base()
        {
            this.categoryId = categoryId;
            this.tags = tags;
            currentPage = this;
            PreInit();
            Initialize();
            Title = title;
            TrackAppPage("ListCategoryLibraryPage", categoryId, categoryId.HasValue ? "CategoryId" : null);
        }

        public static ListCategoryLibraryPage GetInstanceWithCategoriesAndTags(int? categoryId, string tags, ContentPageBase page)
        {
            if (ictrl.HasCustom())
                return ictrl.GetInstance(2, new object[] { categoryId, tags, page });
            else
                return new ListCategoryLibraryPage(categoryId, tags, page);
        }

        [IoCConstructor(2)]
        protected ListCategoryLibraryPage(int? categoryId, string tags, ContentPageBase page) : base()
        {
            this.categoryId = categoryId;
            this.tags = tags;
            currentPage = page;
            PreInit();
            Initialize();
            Title = page.Title;
            TrackAppPage("ListCategoryLibraryPage", categoryId, categoryId.HasValue ? "CategoryId" : null);
        }

        /// <summary>
        /// OpenLibraryId is assigned after construction, which has already started LoadData.
        /// LoadData reads the id only after its first await on the category list.
        /// </summary>
        public static ListCategoryLibraryPage GetInstanceWithOpenLibraryId(int openLibraryId)
        {
            ListCategoryLibraryPage page = null;
            if (ictrl.HasCustom())
            {
                page = ictrl.GetInstance(0, null);
            }
            else
            {
                page = new ListCategoryLibraryPage();
            }
            page.OpenLibraryId = openLibraryId;
            return page;
        }

        /// <summary>
        /// Virtual so that subclasses can change the title, icon or back behaviour before the UI is
        /// built.
        /// </summary>
        protected virtual void PreInit()
        {
            BackHome = (!categoryId.HasValue);
            Title = TitlePage;
            Icon = IconNamePage;
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Stacks the search bar, list and not-found label vertically, hands the layout to
        /// createLayout, then starts the first load.
        /// </summary>
        private void Initialize()
        {
            searchText = false;

            searchBar = new SearchBar
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45
            };
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;

            lstLibrary = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = false,
                IsGroupingEnabled = false,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Every row uses the same cell type, with this page serving as both the
                    // library and the category callback target.
                    return new CellViewCategoryLibrary(this, this);
                }),
                RowHeight = 70,
                Header = GetHeaderListView(),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                SeparatorVisibility = (Client.theme == Client.Theme.DARK.ToString().ToLower()) ? SeparatorVisibility.None : SeparatorVisibility.Default,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };
            if (Client.theme == Client.Theme.DARK.ToString().ToLower())
            {
                lstLibrary.SeparatorVisibility = SeparatorVisibility.None;
            }
            // Pull-to-refresh reloads using the current search text, tags and category.
            lstLibrary.RefreshCommand = new Command(() =>
            {
                if (!searchText) //ao usar o searchBar ele dispara refreshCommand limpando a lista, condição para evitar isso
                {
                    LoadData();
                    lstLibrary.IsRefreshing = false;
                }
                searchText = false;
            });
            lstLibrary.ItemTapped += LstLibrary_ItemTapped;

            lblDataNotFound = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            layout.Children.Add(searchBar);
            layout.Children.Add(lstLibrary);
            layout.Children.Add(lblDataNotFound);

            createLayout(layout);

            LoadData();
        }

        /// <summary>
        /// Being async void, it catches its own errors and shows them as alerts: an ExceptionBase
        /// shows its message, a WebException the connection error, and anything else a generic
        /// error. The finally block clears the loading and refreshing indicators even on failure.
        /// </summary>
        private async void LoadData()
        {
            IsLoading = true;
            try
            {
                this.list = await getTaskData();

                lstLibrary.ItemsSource = this.list;
                // For example, an empty result shows the label and hides the list, while three
                // items do the opposite.
                lblDataNotFound.IsVisible = (this.list.Count == 0);
                lstLibrary.IsVisible = (this.list.Count != 0);

                if (OpenLibraryId != 0)
                {
                    // Requests at most one document (start 0, count 1) with this id, and opens the
                    // first one if any come back.
                    List<DocumentLibrary> listDocument = await getTaskDocuments(OpenLibraryId, null);
                    if (listDocument != null && listDocument.Count > 0)
                    {
                        LibraryBusiness.GetInstance(currentPage).Open(listDocument[0]);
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
                lstLibrary.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Virtual. The default header is an empty 20-unit spacer above the first row.
        /// </summary>
        protected virtual object GetHeaderListView()
        {
            return new StackLayout()
            {
                HeightRequest = 20
            };
        }

        /// <summary>
        /// Runs the API call on a background task. searchBar.Text is read inside that task,
        /// together with the current tags and categoryId, and the authentication ticket comes from
        /// DataAuthentication.
        /// </summary>
        protected async Task<List<object>> getTaskData()
        {
            return await Task.Factory.StartNew(() => {
                ApiDocumentsLibrary apiLibrary = new ApiDocumentsLibrary(getServer());
                return apiLibrary.GetCategoryDocument(new DataAuthentication().GetAuthentication().Ticket, searchBar.Text, tags, categoryId);
            });
        }

        /// <summary>
        /// Fetches documents sorted by publish date, first page of one item, filtered by
        /// documentId. The server comes from DataServer rather than getServer.
        /// </summary>
        protected async Task<List<DocumentLibrary>> getTaskDocuments(int documentId, string tag)
        {
            return await Task.Factory.StartNew(() => {
                ApiDocumentsLibrary apiLibrary = new ApiDocumentsLibrary(new DataServer().GetServer());
                return apiLibrary.GetListDocumentLibrary(new DataAuthentication().GetAuthentication().Ticket,
                    null,
                    tag,
                    SortLibraryPage.SortLibraryField.SortByPublishDate,
                    0, 1, null, documentId);
            });
        }

        /// <summary>
        /// Sends a hit with the given percentage on a background task. Exceptions surface to
        /// whoever awaits the task.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() => {
                ApiDocumentsLibrary apiLibrary = new ApiDocumentsLibrary(getServer());
                apiLibrary.SaveHit(new DataAuthentication().GetAuthentication().Ticket, isBroadcast, documentId, percentage);
            });
        }

        /// <summary>
        /// Returns the API's answer on whether the broadcast for this media server may run.
        /// </summary>
        protected async Task<bool> getTaskValidateExecutionBroadcastApp(int mediaServerId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary apiLibrary = new ApiDocumentsLibrary(getServer());
                return apiLibrary.ValidateExecutionBroadcastApp(new DataAuthentication().GetAuthentication().Ticket, mediaServerId);
            });
        }

        void LstLibrary_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only document rows react here; category rows are handled by their cells through
            // OpenCategory.
            if (e.Item is DocumentLibrary item)
            {
                if (onSelectDocument != null)
                {
                    onSelectDocument.Invoke(this, item);
                }
                else
                {
                    lstLibrary.SelectedItem = null;
                }
            }
        }

        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Reloads using the text currently in the search bar.
            LoadData();
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reloads only when the text goes from non-empty to empty. For example, "abc" to ""
            // reloads, while typing "a" or "" to "" does not.
            if (e.NewTextValue == string.Empty && !string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length >= 1)
            {
                /* Deletou a busca e a lista retorna todos como se nunca tivesse sido realizado a busca*/
                LoadData();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // An open overlay takes priority, so back closes it and the event is consumed.
            if (IsDetailVisible)
            {
                CloseDetail();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        public void OnLayBackgroundClick()
        {
            CloseDetail();
        }

        /// <summary>
        /// Order of checks: a host handler takes over entirely, then incompatible items only get an
        /// alert, then broadcasts must pass server validation, and all other documents open
        /// directly.
        /// </summary>
        public async void OpenWebPage(DocumentLibrary item)
        {
            if (onOpenDocument != null)
            {
                onOpenDocument.Invoke(this, item);
                return;
            }

            if (item.Compatible)
            {
                // Verificar se broadcasts não estão em execução antes de abrir
                if (item.Type == Enum.TypeDocument.broadcast)
                {
                    // The loading indicator covers only the validation call, and finally clears it
                    // on every path.
                    IsLoading = true;
                    try
                    {
                        //Verificar se broadcast é válido para execução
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
                        IsLoading = false;
                    }
                }
                else
                {
                    LibraryBusiness.GetInstance(currentPage).Open(item);
                }
            }
            else
                await DisplayAlert(item.Title, AppResource.LibraryExtensionNotCompatible, AppResource.OK);
        }

        /// <summary>
        /// Builds a semi-transparent frame around the header and details, 280 wide, and adds it
        /// over the page with this page as the background-tap receiver.
        /// </summary>
        public void Details(Xamarin.Forms.View header, Xamarin.Forms.View details)
        {
            if (onOpenDocument != null)
            {
                onOpenDocument.Invoke(this, null);
                return;
            }
            IsDetailVisible = true;
            StackLayout layout = new StackLayout();
            layout.Children.Add(header);
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White
            };
            stackLayout.Children.Add(details);
            frmDetail = new Frame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.3),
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
            // The fade is not awaited, so the frame is added at opacity 0 and fades to full over
            // 500 ms.
            frmDetail.FadeTo(1, 500);

            this.AddView(frmDetail, this);
        }

        public void CloseDetail()
        {
            // Removes the overlay and resets the flag so that the back button navigates normally
            // again.
            RemoveView();
            IsDetailVisible = false;
            frmDetail = null;
        }

        public async void OpenCategory(CategoryLibrary item)
        {
            // The child page is scoped to the tapped category and keeps this page's tags; since it
            // has a category id, its BackHome is false.
            await Content.Navigation.PushAsync(GetInstanceWithCategoriesAndTags(item.CategoryId, tags, item.Name));
        }


    }
}
