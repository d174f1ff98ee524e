/*
 * Shows the user's notifications in a searchable, pull-to-refresh list and opens a chosen
 * notification in a detail page. Data is loaded each time the page appears, through Refresh.
 * Search and paging depend on the InfinityListNotification functionality. When it is enabled,
 * searches run on the server and scrolling to the last row merges the next page into the list.
 * When it is disabled, one page is fetched and the search box filters it locally. pageIndex,
 * pageOldId and isAppearing are shared by the event handlers and LoadData. OpenNotificationId,
 * once set, is opened after the next load.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Converter;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Service;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorroTec.Core.Enum;
using NorroTec.Core.CellView.CellViewNotification;

namespace NorroTec.Core.Page
{
    public class ListNotificationAppPage : ContentPageBase, ICellViewNotification
    {
        #region Fields

        private List<NotificationApp> list;
        private bool searchText = false;
        /// <summary>
        /// While true, the next ItemAppearing event in infinity mode is ignored and the flag is
        /// then cleared, so rows shown right after a reload do not trigger paging.
        /// </summary>
        private bool isAppearing = false;

        //Control
        public SearchBar searchBar;
        ListView lstNotificationApp;
        protected Label lblDataNotFound;
        private int pageIndex = 0;
        /// <summary>
        /// Id of the last row that started a page request, so that row cannot request the same page
        /// twice.
        /// </summary>
        private int pageOldId = 0;
        private static InstancesController<ListNotificationAppPage> ictrl = new InstancesController<ListNotificationAppPage>();
        #region Splitted
        /// <summary>
        /// Rows requested per page; in infinity mode it is also the minimum list size before paging
        /// starts.
        /// </summary>
        private int pageCount = 20;
        #endregion

        #endregion

        #region Propertys

        public static string TitlePage { get { return AppResource.Notification; } }

        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_notification_light.png", "ic_notification_dark.png"); } }

        public static string IconNameMenu { get { return "ic_notification_light.png"; } }

        public static string IconNameHome { get { return Utility.GetResourceHome("ic_notification_light.png", "ic_notification_dark.png"); } }

        /// <summary>
        /// Notification to open automatically after the next load. It is reset to 0 once it has
        /// been handled.
        /// </summary>
        public int OpenNotificationId { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the instance registered in ictrl when there is one; otherwise it creates a new
        /// page.
        /// </summary>
        public static ListNotificationAppPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new ListNotificationAppPage();

            return ictrl.GetInstance(0);
        }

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

            #region Components

            searchBar = new SearchBar() { Placeholder = AppResource.Search, BackgroundColor = Color.White, HeightRequest = 45 };
            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;

            // Each cell receives this page as its ICellViewNotification, so selecting a
            // notification goes through NotificationSelected.
            lstNotificationApp = new ListView() { HasUnevenRows = true, ItemTemplate = new DataTemplate(() => { return new CellViewNotification.CellViewNotification(this); }), SeparatorColor = Skin.SeparatorListViewColorDefault, BackgroundColor = Color.Transparent, IsPullToRefreshEnabled = true };
            if (Client.theme == "dark" || Client.theme == "transparent")
                lstNotificationApp.BackgroundColor = Color.Transparent;
            lstNotificationApp.RefreshCommand = new Command(() =>
            {
                // searchBar_TextChanged sets searchText during local filtering, so a refresh run
                // at that moment skips the server reload and just clears the flag.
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

            lblDataNotFound = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, IsVisible = false, Text = AppResource.DataNotFound };
            #endregion

            #region Layout

            var stack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0, BackgroundColor = Color.Transparent };

            stack.Children.Add(searchBar);
            stack.Children.Add(lstNotificationApp);
            stack.Children.Add(lblDataNotFound);
            #endregion

            // Initialize loads no data; OnAppearing calls Refresh to do that.
            isAppearing = true;
            createLayout(stack);
        }

        /// <summary>
        /// Fetches notifications and binds them to the list. It is called with increment false for
        /// a fresh load and with true to merge the next page. searchText is copied into the search
        /// bar, and the server address is resolved once, on first use, before getTaskData uses it.
        /// </summary>
        public async void LoadData(string searchText, bool increment)
        {
            try
            {
                if (!increment)
                    IsLoading = true;
                else
                    IsLoading = true;

                searchBar.Text = searchText;
                if (server == null)
                    server = await getServerAsync();

                if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
                {
                    var tskData = getTaskData(searchText);

                    if (increment && list != null)
                    {
                        var oldList = list;
                        var newDatas = await tskData;
                        list = new List<NotificationApp>();
                        list.AddRange(oldList);
                        list.AddRange(newDatas);
                        // Duplicates are dropped by ID, and the copy already in the list wins. For
                        // example, if the list holds IDs 1 to 20 and the new page returns 19 to
                        // 38, the merged list has 38 rows, sorted by Index.
                        list = list.GroupBy(d => d.ID).Select(s => s.First()).OrderBy(o => o.Index).ToList();
                    }
                    else
                    {
                        var datas = await tskData;
                        list = datas.OrderBy(o => o.Index).ToList();
                    }
                }
                else
                {
                    // Without infinity mode, no search text is sent. pageIndex stays 0 here
                    // because only the infinity-mode handlers advance it, so only the first page
                    // is loaded and searching filters it locally.
                    var tskData = await getTaskData(null);
                    list = tskData;
                }
                lstNotificationApp.ItemsSource = list;
                lblDataNotFound.IsVisible = list.Count == 0;
                lstNotificationApp.IsVisible = list.Count != 0;

                // Opens a requested notification only after the list it is looked up in has been
                // loaded.
                if(OpenNotificationId!=0)
                {
                     OpenNotification(OpenNotificationId);
                }
            }
            catch (ExceptionBase exb)
            { await DisplayAlert(AppResource.Connection, exb.Message, AppResource.OK); }
            catch (System.Net.WebException webex)
            { await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK); }
            catch (Exception ex)
            { await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK); }
            finally
            {
                IsLoading = false;
                lstNotificationApp.IsRefreshing = false;
            }
        }

        private void OpenNotification(int openNotificationId)
        {
            if (list != null || list.Count != 0)
            {
                var notification = list.Where(n => n.ID == openNotificationId).FirstOrDefault();
                if (notification != null)
                {
                    NotificationSelected(notification);
                }
            }
            // Cleared whether or not the notification was found, so it opens at most once.
            OpenNotificationId = 0;
        }

        /// <summary>
        /// Restarts from the first page without a search filter.
        /// </summary>
        public void Refresh()
        {
            pageIndex = 0;
            pageOldId = 0;
            LoadData(null, false);

        }

        /// <summary>
        /// Runs the API call on a background task. pageIndex is read when the task runs, so callers
        /// set it before calling.
        /// </summary>
        private async Task<List<NotificationApp>> getTaskData(string searchText)
        {
            return await Task.Factory.StartNew(() =>
            {
                var apiNotification = new ApiNotificationApp(server);
                return apiNotification.GetListNotificationApp(new DataAuthentication().GetAuthentication().Ticket, pageIndex, pageCount, searchText);
            });
        }
        #region EventMethods

        private void LstNotificationApp_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            lstNotificationApp.SelectedItem = null;
        }
        public void lstNotificationApp_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                if (!isAppearing)
                {
                    var itemNotification = (NotificationApp)e.Item;
                    // Loads more only when the appearing row is the last one, was not already used
                    // to request a page, and the list holds at least a full page. For example,
                    // with 20 rows and row 20 appearing, pageIndex goes from 0 to 1 and that page
                    // is merged in.
                    if (list != null && itemNotification.ID == list[list.Count - 1].ID && itemNotification.ID != pageOldId && list.Count >= pageCount)
                    {
                        pageIndex++;
                        pageOldId = itemNotification.ID;
                        LoadData(searchBar.Text?.Trim(), true);
                    }
                }
                isAppearing = false;
            }
        }
        public void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Server-side search runs only in infinity mode; otherwise the search button does
            // nothing.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                pageIndex = 0;
                pageOldId = 0;
                // Suppresses the first appearing event after the reload so it does not start
                // paging.
                isAppearing = true;
                LoadData(searchBar.Text?.Trim(), false);
            }
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                // Reloads the unfiltered list only when the box goes from some text to empty, not
                // on each keystroke.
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
                if (list != null)
                {
                    List<NotificationApp> listSearch = new List<NotificationApp>();
                    searchText = true;

                    try
                    {
                        lstNotificationApp.BeginRefresh();

                        if (string.IsNullOrWhiteSpace(e.NewTextValue))
                            listSearch = list;
                        else
                        {
                            string text = e.NewTextValue.ToUpper();
                            // Case-insensitive substring match on sender name, subject or content,
                            // all upper-cased before comparing.
                            listSearch = list.FindAll(
                                 (n) => (n.SenderName.ToUpper().Contains(text)) || n.Subject.ToUpper().Contains(text) || n.Content.ToUpper().Contains(text));
                        }

                        lstNotificationApp.ItemsSource = listSearch;
                        lblDataNotFound.IsVisible = listSearch.Count == 0;
                        lstNotificationApp.IsVisible = listSearch.Count != 0;
                    }
                    finally
                    { lstNotificationApp.EndRefresh(); }

                    // Scrolls back to the first match so the filtered results start at the top.
                    if (listSearch != null && listSearch.Count > 0)
                        lstNotificationApp.ScrollTo(listSearch[0], ScrollToPosition.Start, false);
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs every time the page is shown, so returning from a detail page reloads the list from
        /// page 0.
        /// </summary>
        protected override void OnAppearing()
        {
            Refresh();
        }
        #region ICellViewNotification
        public async void NotificationSelected(NotificationApp item)
        {
            IsLoading = true;
            try
            {
                // If the access period is not valid, the notification is neither marked nor
                // opened.
                var isAccessPeriodValid = await UserBase.GetInstance().IsAccessPeriodValid();
                if (!isAccessPeriodValid)
                    return;

                // The notification is marked as clicked on the item itself before the detail page
                // is pushed.
                item.IsClicked = true;
                await CurrentPage.Navigation.PushAsync(DetailNotificationPage.GetInstance(item));
            }
            finally
            {
                IsLoading = false;
            }
        }
        #endregion
        #endregion
    }
}
