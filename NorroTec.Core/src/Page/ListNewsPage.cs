/*
 * Shows a searchable, pull-to-refresh list of news articles fetched page by page from the server,
 * and opens a tapped article in a web page. The constructor builds the search bar, list and
 * empty-data label, then loads the first page. LoadData restarts paging from page 0 and replaces
 * the list, while LoadMore appends the next page when the last row scrolls into view. Both fetch
 * through getTaskData, which reads the shared pageIndex and the current search text. pageOldId
 * ensures that each last row can start only one page request.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Converter;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Service;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NorroTec.Core.Api;
using NorroTec.Core.Page;

namespace NorroTec.Core.Page
{
    public class ListNewsPage : ContentPageBase
    {
        #region Fields
        /// <summary>
        /// Set only by LoadData: true when the first page came back full, which enables
        /// scroll-triggered loading.
        /// </summary>
        bool hasListInfinity = false;
        int pageIndex = 0;
        /// <summary>
        /// Article id of the last row that started a LoadMore, so the same row appearing again does
        /// not fetch the same page twice.
        /// </summary>
        int pageOldId = 0;
        /// <summary>
        /// While true, one pull-to-refresh is skipped; the refresh command then sets it back to
        /// false. Nothing in this class sets it to true.
        /// </summary>
        protected bool searchText = false;

        //Control
        protected SearchBar searchBar;
        protected ListView lstNews;
        protected Label lblDataNotFound;

        private static InstancesController<ListNewsPage> ictrl = new InstancesController<ListNewsPage>();

        #region Splitted
        /// <summary>
        /// Page size sent to the server: 100 rows on tablets, 50 otherwise.
        /// </summary>
        private int pageCount = Device.Idiom == TargetIdiom.Tablet ? 100 : 50;
        #endregion
        #endregion

        #region Propertys

        private CollectionBase<News> _list;
        protected CollectionBase<News> List { get => _list; set { _list = value; NotifyChange(nameof(List)); } }

        public static string TitlePage { get { return AppResource.News; } }

        public static string IconNamePage { get { return Utility.GetResourceNavigationBar("ic_news_light.png", "ic_news_dark.png"); } }

        public static string IconNameMenu { get { return "ic_news_light.png"; } }

        public static string IconNameHome { get { return Utility.GetResourceHome("ic_news_light.png", "ic_news_dark.png"); } }
        #endregion

        #region Methods

        /// <summary>
        /// Uses the instance registered in ictrl when there is one; otherwise it builds a new page.
        /// </summary>
        public static ListNewsPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new ListNewsPage();

            return ictrl.GetInstance(0);
        }

        [IoCConstructor]
        protected ListNewsPage()
        {
            // PreInit sets the title and icon before Initialize builds the controls, and
            // Initialize must create searchBar before LoadData runs because getTaskData reads its
            // text.
            PreInit();
            Initialize();
            TrackAppPage("ListNewsPage");
        }

        protected virtual void PreInit()
        {
            BackHome = true;

            Title = TitlePage;
            Icon = IconNamePage;
            BackgroundColor = Color.White;
        }

        protected virtual void Initialize()
        {
            searchText = false;
            #region Components

            searchBar = new SearchBar() { Placeholder = AppResource.Search, BackgroundColor = Color.Transparent, TextColor = Color.Black, HeightRequest = 45 };
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;

            lstNews = new ListView() { HasUnevenRows = true, ItemTemplate = new DataTemplate(() => { return new CellViewNews(); }), SeparatorVisibility = SeparatorVisibility.Default, SeparatorColor = Color.FromHex("#adadad"), BackgroundColor = Color.Transparent, IsPullToRefreshEnabled = true };
            lstNews.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    // Clearing the text makes the reload fetch the unfiltered list.
                    searchBar.Text = string.Empty;
                    LoadData();
                    lstNews.IsRefreshing = false;
                }
                searchText = false;
            });
            lstNews.ItemTapped += lstNews_ItemTapped;
            lstNews.ItemAppearing += LstNews_ItemAppearing;

            lblDataNotFound = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, IsVisible = false, Text = AppResource.DataNotFound };
            #endregion

            #region Layout

            var stack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

            stack.Children.Add(searchBar);
            stack.Children.Add(lstNews);
            stack.Children.Add(lblDataNotFound);

            createLayout(stack);
            #endregion

            LoadData();
        }

        protected virtual async void LoadData()
        {
            // Resets paging so the fetch asks for page 0 and any row may trigger the next load
            // again.
            pageIndex = 0;
            pageOldId = 0;
            IsLoading = true;

            try
            {
                List = new CollectionBase<News>(await getTaskData());
                // For example, 50 rows on a phone enables infinite scroll, but 49 means the server
                // has no more rows, so none is requested.
                hasListInfinity = List.Count >= pageCount;
                lstNews.ItemsSource = List;
                lblDataNotFound.IsVisible = List.Count == 0;
                lstNews.IsVisible = List.Count != 0;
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
                lstNews.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Appends the next page to List. pageIndex is raised before the fetch because getTaskData
        /// reads it. If the fetch fails, the index and pageOldId are rolled back so that the same
        /// last row can retry. When a page adds nothing, the last row keeps the id stored in
        /// pageOldId, so no further loads fire.
        /// </summary>
        protected virtual async void LoadMore()
        {
            IsLoading = true;
            bool loaded = false;
            try
            {
                pageIndex++;
                List.AddRange(await getTaskData());
                loaded = true;
            }
            catch (ExceptionBase exb)
            { await DisplayAlert(AppResource.Connection, exb.Message, AppResource.OK); }
            catch (System.Net.WebException webex)
            { await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK); }
            catch (Exception ex)
            { await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK); }
            finally
            {
                if (!loaded && pageIndex > 0)
                {
                    pageIndex--;
                    pageOldId = 0;
                }
                IsLoading = false;
                lstNews.IsRefreshing = false;
            }
        }

        protected async System.Threading.Tasks.Task<List<News>> getTaskData()
        {
            // The API call runs on a background task. pageIndex, pageCount and the search text are
            // read when the task runs.
            return await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ApiNews apiNews = new ApiNews(getServer());
                return apiNews.GetListNews(new DataAuthentication().GetAuthentication().Ticket, searchBar.Text, pageIndex, pageCount);
            });
        }

        #region EventMethods

        public event System.ComponentModel.PropertyChangedEventHandler propertyChanged;

        public void NotifyChange(string propertyName)
        {
            propertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Emptying the search box reloads the full, unfiltered list.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
                LoadData();
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            LoadData();
        }

        private async void lstNews_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            IsLoading = true;
            try
            {
                // When the access period is not valid, nothing opens; the finally block still
                // clears the selection and the loading state.
                var isAccessPeriodValid = await UserBase.GetInstance().IsAccessPeriodValid();
                if (!isAccessPeriodValid) 
                    return;

                var itemNews = e.Item as News;
                TrackAppPage("NewsView", itemNews.NewsArticleId, "NewsArticleId", false, true);
                // Opens the article detail page, with the article id in its query string and the
                // article title as the page title.
                await Content.Navigation.PushAsync(WebPage.GetInstance(string.Format("/Web/Portal/Main/NewsArticleDetailMobile.aspx?ArticleID={0}", itemNews.NewsArticleId), title: itemNews.Title));
            }
            finally
            {
                // Clearing the selection lets the same row be tapped again.
                lstNews.SelectedItem = null;
                IsLoading = false;
            }
        }

        private void LstNews_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Acts only when the first page was full and the appearing row is the current last
            // row.
            if (hasListInfinity && List != null && List.Count > 0 &&  e.Item is News)
            {
                var itemAppearing = e.Item as News;
                var lastItem = List[List.Count - 1];
                if (itemAppearing == lastItem && lastItem.NewsArticleId != pageOldId)
                {
                    // pageOldId is stored before LoadMore starts, so more appearing events for
                    // this row during the load are ignored.
                    pageOldId = lastItem.NewsArticleId;
                    LoadMore();
                }
            }
        }
        #endregion
        #endregion
    }
}
