/*
 * Shows a searchable, pull-to-refresh list of news articles that loads in pages from ApiNews and
 * grows when the last row scrolls into view. The constructor runs PreInit, then Initialize, which
 * builds the search bar, list and empty-state label and starts LoadData. LoadData resets paging
 * and replaces List with the first page. LstNews_ItemAppearing calls LoadMore when the last row
 * appears and more pages may exist; LoadMore fetches the next pageIndex and appends it to List.
 * Both fetch through getTaskData, which reads the current search text and pageIndex, and they show
 * failures in alerts rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using Xamarin.Forms;
using NorroTec.Core.Data;
using NorroTec.Core.CellView;
using System.Net;
using NorroTec.Core.Enum;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Page
{
    public class ListNewsPage : ContentPageBase
    {
        #region Properties

        /// <summary>
        /// Rows requested per fetch: 100 on tablets, 50 elsewhere. A first page of at least this
        /// length turns on infinite scroll.
        /// </summary>
        private int pageCount = Device.Idiom == TargetIdiom.Tablet ? 100 : 50;
        /// <summary>
        /// Set only by LoadData. It is true when the first page came back full (for example 50 of
        /// 50 on a phone), which lets LstNews_ItemAppearing request more pages.
        /// </summary>
        bool hasListInfinity;
        /// <summary>
        /// Zero-based page number sent to the API. LoadData resets it to 0, and LoadMore increments
        /// it before fetching and steps it back if the fetch fails.
        /// </summary>
        int pageIndex;
        /// <summary>
        /// NewsArticleId of the last row that already triggered LoadMore, so the same row appearing
        /// again doesn't request the same page twice; 0 means no row has triggered a load yet.
        /// </summary>
        int pageOldId;

        /// <summary>
        /// Read by the pull-to-refresh command: while it is false, a pull clears the search and
        /// reloads. The command sets it back to false after every pull.
        /// </summary>
        protected bool searchText;
        protected SearchBar searchBar;
        protected ListView lstNews;
        protected Label lblDataNotFound;

        private CollectionBase<News> _list;
        /// <summary>
        /// The setter replaces the whole collection, and LoadMore compares references against it to
        /// tell whether a reload happened while its fetch was running.
        /// </summary>
        protected CollectionBase<News> List
        {
            get { return this._list; }
            set
            {
                this._list = value;
                NotifyChange("List");
            }
        }

        public static String TitlePage { get { return AppResource.News; } }
        public static String IconNamePage { get { return Utility.GetResourceNavigationBar("ic_news_light.png", "ic_news_dark.png"); } }
        public static String IconNameMenu { get { return "ic_news_light.png"; } }
        public static String IconNameHome { get { return Utility.GetResourceHome("ic_news_light.png", "ic_news_dark.png"); } }

        static InstancesController<ListNewsPage> ictrl = new InstancesController<ListNewsPage>();
        /// <summary>
        /// Returns ictrl.GetInstance(0) when ictrl.HasCustom() is true; otherwise it returns a new
        /// ListNewsPage.
        /// </summary>
        public static ListNewsPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new ListNewsPage();
            }
            else
            {
                return ictrl.GetInstance(0);
            }
        }

        [IoCConstructor(0)]
        protected ListNewsPage()
        {
            // PreInit must run before Initialize, since Initialize ends by starting the first
            // LoadData. Both are virtual, so a subclass override runs before that subclass's own
            // constructor body.
            this.PreInit();
            this.Initialize();
            TrackAppPage("ListNewsPage");
        }

        #endregion

        #region Initialize

        protected virtual void PreInit()
        {
            this.BackHome = true;
            this.Title = TitlePage;
            this.Icon = IconNamePage;

            this.BackgroundColor = Color.White;
        }
        protected virtual void Initialize()
        {
            searchText = false;
            searchBar = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HeightRequest = 45
            };
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
            lstNews = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>{
                    return new CellViewNews();
                    }),
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.FromHex("#adadad"),
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true,
            };
            lstNews.RefreshCommand = new Command(() =>
            {
                if (!this.searchText)
                {
                    // Setting the text to empty can also raise TextChanged, whose handler calls
                    // LoadData as well when the previous text wasn't blank.
                    this.searchBar.Text = string.Empty;
                    this.LoadData();
                    this.lstNews.IsRefreshing = false;
                }
                this.searchText = false;
        });
            lstNews.ItemTapped += lstNews_ItemTapped;
            lstNews.ItemAppearing += LstNews_ItemAppearing;
            lblDataNotFound = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            StackLayout stackMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { searchBar, lstNews, lblDataNotFound }
            };
            this.createLayout(stackMain);

            // Starts the first fetch without waiting. LoadData is async void, so the constructor
            // returns while the request is still running.
            LoadData();
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Being async void, it can't be awaited, so a new call can start while an earlier call or
        /// a LoadMore is still fetching; errors are shown as alerts rather than thrown.
        /// </summary>
        protected virtual async void LoadData()
        {
            // Paging is reset before the fetch so that getTaskData asks for page 0 with the
            // current search text.
            pageIndex = 0;
            this.pageOldId = 0;
            IsLoading = true;
            try
            {
                List<News> news = null;
                try
                {
                    news = await getTaskData();
                    this.List = new CollectionBase<News>(news);
                    // A short first page means the server has no more rows, so infinite scroll is
                    // turned off. On a phone, for example, 50 rows gives true and 37 gives false.
                    this.hasListInfinity = this.List.Count >= this.pageCount;
                    this.lstNews.ItemsSource = this.List;
                    // Exactly one of the label and the list is visible; the label shows only for
                    // an empty result.
                    this.lblDataNotFound.IsVisible = this.List.Count == 0;
                    this.lstNews.IsVisible = this.List.Count != 0;
                }
                catch (ExceptionBase expBase)
                {
                    // The message of an ExceptionBase is shown as it is; network errors and all
                    // other exceptions get fixed resource text.
                    await DisplayAlert(AppResource.Connection, expBase.Message, AppResource.OK);
                }
                catch (WebException webEx)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
            finally
            {
                IsLoading = false;
                // Runs on success and on failure, so the pull-to-refresh spinner stops either way.
                lstNews.IsRefreshing = false;
            }
        }
        /// <summary>
        /// Appends the next page to List, which is the live ItemsSource. pageIndex is rolled back
        /// if the fetch fails.
        /// </summary>
        protected virtual async void LoadMore()
        {
            IsLoading = true;
            bool loaded = false;
            try
            {
                List<News> news = null;
                try
                {
                    // Captured before the await: if LoadData replaces List during the fetch, the
                    // page fetched here belongs to the old list.
                    var listRequested = this.List;
                    // Incremented before the fetch because getTaskData reads pageIndex when its
                    // task runs.
                    pageIndex++;
                    news = await getTaskData();
                    // Set right after the fetch, so an error during the append doesn't trigger the
                    // pageIndex rollback.
                    loaded = true;
                    if (listRequested == this.List)
                    {
                        this.List.AddRange(news);
                    }
                }
                catch (ExceptionBase expBase)
                {
                    await DisplayAlert(AppResource.Connection, expBase.Message, AppResource.OK);
                }
                catch (WebException webEx)
                {
                    await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (Exception ex)
                {
                    await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
            finally
            {
                // On a failed fetch the page number goes back and pageOldId is cleared, so
                // scrolling the last row into view again retries the same page. For example, if
                // pageIndex 2 fails it returns to 1, and the next attempt asks for 2 again.
                if (!loaded && pageIndex > 0)
                {
                    pageIndex--;
                    this.pageOldId = 0;
                }
                IsLoading = false;
                lstNews.IsRefreshing = false;
            }
        }
        protected async Task<List<News>> getTaskData()
        {
            // GetListNews returns its list directly, so it runs on a worker task to keep the UI
            // free. searchBar.Text and pageIndex are read when that task runs, not when
            // getTaskData is called.
            return await Task.Factory.StartNew(() => {
                ApiNews api = new ApiNews(this.getServer());
                return api.GetListNews(new DataAuthentication().GetAuthentication().Ticket, this.searchBar.Text, pageIndex, pageCount);
            });
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// Raises propertyChanged with the given property name, and does nothing when there are no
        /// subscribers.
        /// </summary>
        public void NotifyChange(string propertyName)
        {
            if(this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Search Events

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the search box reloads the unfiltered list; non-blank text waits for the
            // search button.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                this.LoadData();
            }
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            this.LoadData();
        }

        #endregion

        #region "Events"

        /// <summary>
        /// The access check and the navigation run under IsLoading. The finally block clears the
        /// selection so the same row can be tapped again.
        /// </summary>
        async void lstNews_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            IsLoading = true;
            try
            {
                // When the access period isn't valid the tap is dropped; the finally block still
                // runs.
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                {
                    return;
                }

                News itemNews = e.Item as News;
                TrackAppPage("NewsView", itemNews.NewsArticleId, nameof(itemNews.NewsArticleId), false, true);
                // Opens the article detail page in a WebPage, addressed by NewsArticleId in the
                // query string and titled with the article title.
                await this.Content.Navigation.PushAsync(WebPage.GetInstance($"/Web/Portal/Main/NewsArticleDetailMobile.aspx?ArticleID={itemNews.NewsArticleId}", null, itemNews.Title, true, false, null, false, true));
            }
            finally
            {
                lstNews.SelectedItem = null;
                IsLoading = false;
            }
        }
        private void LstNews_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Asks for more rows only when infinite scroll is on and List has at least one row.
            if (hasListInfinity && this.List != null && this.List.Count > 0)
            {
                if (e.Item is News)
                {
                    var itemSender = e.Item as News;
                    // Compared by reference with the row that just appeared, so only the last row
                    // in List can trigger loading.
                    var itemListLast = this.List[this.List.Count - 1];

                    if (itemSender == itemListLast)
                    {
                        // For example, if the last row has id 812 and pageOldId is 0, pageOldId
                        // becomes 812 and LoadMore starts. If that row appears again before new
                        // rows arrive, 812 matches and nothing is requested.
                        if (itemListLast.NewsArticleId != this.pageOldId)
                        {
                            this.pageOldId = itemListLast.NewsArticleId;
                            this.LoadMore();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
