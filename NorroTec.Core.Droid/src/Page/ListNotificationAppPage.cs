/*
 * Shows a paged, searchable list of notifications fetched from a server, and opens the detail page
 * for a chosen or preselected notification. The constructor builds a search bar, a list and an
 * empty-state label, then LoadData fetches a page on a background task and binds it. When the
 * InfinityListNotification functionality is on, reaching the last item fetches and merges the next
 * page, and search goes to the server; otherwise typing filters the loaded list in memory. The
 * fields pageIndex, pageOldId, isAppearing and searchText are shared by these handlers, so every
 * path that starts over from the first page resets them together.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class ListNotificationAppPage : ContentPageBase, CellViewNotification.ICellViewNotification
    {
        /// <summary>
        /// Holds the full loaded set; the in-memory filter binds a separate list and leaves this
        /// one unfiltered.
        /// </summary>
        List<NotificationApp> list = null;

        /// <summary>
        /// When nonzero, the next successful LoadData opens the notification with this ID and then
        /// resets it to 0, so it takes effect once.
        /// </summary>
        public int OpenNotificationId { get; set; }

        public static string TitlePage
        {
            get => AppResource.Notification;
        }

        public static string IconNamePage
        {
            get => Utility.GetResourceNavigationBar("ic_notification_light.png", "ic_notification_dark.png");
        }

        public static string IconNameMenu
        {
            get => "ic_notification_light.png";
        }
        
        public static string IconNameHome
        {
            get => Utility.GetResourceHome("ic_notification_light.png", "ic_notification_dark.png");
        }

        private static InstancesController<ListNotificationAppPage> ictrl = new InstancesController<ListNotificationAppPage>();

        /// <summary>
        /// Returns a fresh page unless ictrl.HasCustom() is true, in which case it returns ictrl's
        /// instance at index 0.
        /// </summary>
        public static ListNotificationAppPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new ListNotificationAppPage();
            else
                return ictrl.GetInstance(0);
        }

        /// <summary>
        /// Set while the in-memory filter runs, because BeginRefresh runs RefreshCommand and the
        /// flag keeps that command from reloading from the server.
        /// </summary>
        bool searchText = false;
        /// <summary>
        /// While true, the next ItemAppearing only clears it and requests no page, so a fresh load
        /// does not at once fetch page 1.
        /// </summary>
        bool isAppearing = false;
        
        public SearchBar searchBar;
        ListView lstNotificationApp;
        protected Label lblDataNotFound;

        /// <summary>
        /// Zero-based page number sent to the API.
        /// </summary>
        int pageIndex = 0;
        /// <summary>
        /// Page size; a loaded list shorter than this is treated as having no further pages.
        /// </summary>
        int pageCount = 20;
        /// <summary>
        /// ID of the last item that triggered a next-page fetch, so the same item appearing again
        /// does not fetch twice.
        /// </summary>
        int pageOldId = 0;

        /// <summary>
        /// PreInit runs before Initialize; both are virtual, and Initialize ends by starting the
        /// first load.
        /// </summary>
        [IoCConstructor]
        protected ListNotificationAppPage()
        {
            PreInit();
            Initialize();

            TrackAppPage("ListNotificationAppPage");
        }

        public virtual void PreInit()
        {
            Icon = IconNamePage;
            Title = TitlePage;
            BackHome = true;
            BackgroundColor = Color.White;
        }

        public virtual void Initialize()
        {
            searchText = false;
            
            //cria o campo de pesquisa
            searchBar = new SearchBar
            {
                Placeholder = NorroTec.Core.Resource.AppResource.Search,
                BackgroundColor = Color.White,
                HeightRequest = 45
            };

            //funcionalidade para efetuar pesquisa
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;


            lstNotificationApp = new ListView { HasUnevenRows = true };
            // Each cell receives this page as its ICellViewNotification.
            lstNotificationApp.ItemTemplate = new DataTemplate(() => { return new CellViewNotification(this); });
            lstNotificationApp.SeparatorColor = Skin.SeparatorListViewColorDefault;
            lstNotificationApp.BackgroundColor = Color.Transparent;
            lstNotificationApp.IsPullToRefreshEnabled = true;

            if (Client.theme == "dark" || Client.theme == "transparent")
            {
                lstNotificationApp.BackgroundColor = Color.Transparent;
            }

            // Pull-to-refresh resets paging and reloads the first page without search text; when
            // the in-memory filter set searchText, nothing is reloaded, and the flag is cleared in
            // both cases.
            lstNotificationApp.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    pageIndex = 0;
                    pageOldId = 0;
                    LoadData(null, false);
                    lstNotificationApp.IsRefreshing = false;
                    
                }
                searchText = false;
            });

            lstNotificationApp.ItemAppearing += lstNotificationApp_ItemAppearing;
            lstNotificationApp.ItemTapped += LstNotificationApp_ItemTapped;

            lblDataNotFound = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = NorroTec.Core.Resource.AppResource.DataNotFound
            };

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };

            stackLayout.Children.Add(searchBar);
            stackLayout.Children.Add(lstNotificationApp);
            stackLayout.Children.Add(lblDataNotFound);

            // Set before the first load so the cells appearing from it do not request a second
            // page.
            isAppearing = true;

            createLayout(stackLayout);

            LoadData();
        }

        /// <summary>
        /// With increment true, the result is merged into the current list and only the list's
        /// refresh spinner is shown instead of the page-wide loading state.
        /// </summary>
        private async void LoadData(string searchText = null, bool increment = false)
        {
            try
            {
                if (!increment)
                    IsLoading = true;
                else
                    lstNotificationApp.IsRefreshing = true;

                //coloca o conteúdo da pesquisa no campo de pesquisa
                searchBar.Text = searchText;

                //verificar se já foi selecionado o Server
                if (server == null) server = await getServerAsync();

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
                {
                    // The fetch is started before the old list is captured and is awaited
                    // afterwards.
                    var taskList = this.getTaskData(searchText);

                    if (increment && this.list != null)
                    {
                        var oldList = this.list;
                        var newList = await taskList;

                        list = new List<NotificationApp>();

                        list.AddRange(oldList);
                        list.AddRange(newList);

                        // Duplicates by ID keep their first occurrence, which comes from the old
                        // list, and the result is sorted by Index; for example old IDs 1 to 20
                        // plus new IDs 20 to 39 give 39 items.
                        list = list.GroupBy(d => d.ID).Select(s => s.First()).OrderBy(o => o.Index).ToList();
                    }
                    else
                        list = (await taskList).OrderBy(o => o.Index).ToList();
                }
                else
                {
                    // Without the infinite-list functionality, the fetch carries no search text.
                    list = await this.getTaskData();
                }

                // Clearing ItemsSource first makes the ListView rebind to the new list.
                lstNotificationApp.ItemsSource = null;
                lstNotificationApp.ItemsSource = list;

                // The empty-state label and the list swap visibility, so only one of them shows.
                lblDataNotFound.IsVisible = list.Count == 0;
                lstNotificationApp.IsVisible = list.Count != 0;

                if (this.OpenNotificationId != 0)
                {
                    this.OpenNotification(this.OpenNotificationId);                    
                }
            }
            catch (ExceptionBase ex)
            {
                // Caught exceptions become alerts: ExceptionBase shows its own message,
                // WebException a connection message, anything else a generic error; since the
                // method is async void, nothing propagates to the caller.
                DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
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
                // Both loading indicators are cleared whether the load succeeded or failed.
                IsLoading = false;
                lstNotificationApp.IsRefreshing = false;
            }
        }

        private void OpenNotification(int openNotificationId)
        {
            if (this.list != null || this.list.Count > 0)
            {
                // The first item with a matching ID is opened; when there is no match nothing
                // opens, but the ID is still reset below.
                var item = this.list.Where(n => n.ID == openNotificationId).FirstOrDefault();

                if (item != null)
                {
                    NotificationSelected(item);
                }
            }

            this.OpenNotificationId = 0;
        }

        /// <summary>
        /// Monta a lista com as notificações atraves do SERVIÇO
        /// </summary>
        async Task<List<NotificationApp>> getTaskData(string searchText = null)
        {
            // The API call runs on a thread-pool task so the UI thread is not blocked; pageIndex
            // and pageCount are read when the task runs, with the ticket from the stored
            // authentication.
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiNotificationApp(server);

                return api.GetListNotificationApp(new Data.DataAuthentication().GetAuthentication().Ticket, pageIndex, pageCount, searchText);
            });
        }

        //desmarcar a situação selecionada.
        void LstNotificationApp_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection highlight after each tap.
            this.lstNotificationApp.SelectedItem = null;
        }

        //scroll infinity
        public void lstNotificationApp_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                if (!isAppearing)
                {
                    NotificationApp item = (NotificationApp)e.Item;

                    // A fetch is considered only when the appearing item is the last loaded one
                    // and has not already triggered a fetch.
                    if (list != null && item.ID == list[list.Count - 1].ID && item.ID != pageOldId)
                    {
                        // um pouco quebra galho o flag list.Count >= pageCount
                        if (list.Count >= pageCount)
                        {
                            // Requires at least pageCount loaded items; a first page of 12 items,
                            // for example, fetches nothing more.
                            pageIndex++;
                            pageOldId = item.ID;

                            LoadData(searchBar.Text, true);
                        }
                    }
                }

                // Cleared after every appearing event in infinite mode, so only the first event
                // after a reset is skipped.
                isAppearing = false;
            }
        }

        // ação de pesquisa.
        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Server-side search happens only in infinite mode, restarting from the first page
            // with the bar's text.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                pageIndex = 0;
                pageOldId = 0;

                isAppearing = true;

                LoadData(searchBar.Text);
            }
        }

        // ação de pesquisa quando tiver o valor vazio.
        void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                // Only clearing a non-empty search triggers a reload of the first page without a
                // filter; other edits wait for the search button.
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
                // Nothing is loaded yet, so there is nothing to filter.
                if (list == null) return;
                var listF = new List<NotificationApp>();

                try
                {
                    searchText = true;
                    lstNotificationApp.BeginRefresh();

                    // Blank or whitespace-only text shows the whole loaded list again.
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        listF = list;
                    }
                    else
                    {
                        // Matching ignores case by upper-casing both sides and checks sender,
                        // subject and content; "abc" matches the subject "Monthly ABC report".
                        var newTextValue = e.NewTextValue.ToUpper();

                        listF = list.FindAll(n => 
                                n.SenderName.ToUpper().Contains(newTextValue) ||
                                n.Subject.ToUpper().Contains(newTextValue) ||
                                n.Content.ToUpper().Contains(newTextValue)
                            );
                    }

                    lstNotificationApp.ItemsSource = null;
                    lstNotificationApp.ItemsSource = listF;

                    lblDataNotFound.IsVisible = listF.Count == 0;
                    lstNotificationApp.IsVisible = listF.Count != 0;
                }
                finally
                {
                    lstNotificationApp.EndRefresh();
                }

                // Scrolls to the first match without animation so results start at the top.
                if (listF != null && listF.Count > 0)
                    this.lstNotificationApp.ScrollTo(listF[0], ScrollToPosition.Start, false);
            }
        }

        //passa item selecionado para frente.
        public async void NotificationSelected(NotificationApp item)
        {
            // The loading state covers the access check and the navigation and is cleared in
            // finally, even when the check fails.
            this.IsLoading = true;

            try
            {
                var isAccessPeriodValid = await UserBase.GetInstance().IsAccessPeriodValid();
                // When the access period is not valid, the method returns without opening the
                // detail page.
                if (!isAccessPeriodValid)
                {
                    return;
                }

                // The detail page is pushed on CurrentPage's navigation stack.
                await CurrentPage.Navigation.PushAsync(DetailNotificationPage.GetInstance(item));
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
