/*
 * Shows a searchable list of tracks grouped by category and loaded in pages, and lets the user
 * open a track or its certificate. The constructor builds a search bar, a grouped pull-to-refresh
 * ListView and an empty-state label, then loads the first page. LoadData resets paging and
 * rebuilds List from getTaskData; LoadMore is started from ItemAppearing when the last row shows
 * and merges the next page through SetupList. The paging fields, List and the search text are
 * shared by these methods. Every tap handler checks the user's access period before acting.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Page;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System.Collections.Generic;
using NorroTec.Core.CellView;
using NorroTec.Core.Business;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using NorroTec.Core.Enum;
using NorroTec.Core.Api;
using System.Net;

namespace NorroTec.Core.Page
{
    public class ListTrackPage : ContentPageBase
    {
        /// <summary>
        /// Set only by LoadData: true when the first page came back full, and ItemAppearing fetches
        /// further pages only while it is true.
        /// </summary>
        protected bool hasListInfinity = false;
        /// <summary>
        /// pageIndex is the zero-based page sent to the API. pageOldId holds the TrackId of the row
        /// that last started LoadMore, so that row appearing again does not fetch again; both
        /// return to 0 on every LoadData.
        /// </summary>
        protected int pageIndex = 0, pageOldId = 0;
        /// <summary>
        /// Page size sent to the API, also used by LoadData to judge whether more pages may exist.
        /// </summary>
        protected int pageCount = Device.Idiom == TargetIdiom.Tablet ? 50 : 25;
        /// <summary>
        /// While true, the refresh command skips the reload, and each run of the command sets it
        /// back to false.
        /// </summary>
        protected bool searchText = false;

        /// <summary>
        /// Supplies the instance GetInstance returns when HasCustom is true.
        /// </summary>
        private static readonly InstancesController<ListTrackPage> ictrl = new InstancesController<ListTrackPage>();

        #region Control
        protected SearchBar searchBar;
        protected ListView lstTrack;
        protected Label lblDataNotFound;
        #endregion

        #region MyKey
        private CollectionBase<TrackGroup> _list = new CollectionBase<TrackGroup>();
        /// <summary>
        /// Setting List raises NotifyChange("List") through this page's own propertyChanged event.
        /// </summary>
        protected CollectionBase<TrackGroup> List
        {
            get { return _list; }
            set
            {
                _list = value;
                NotifyChange("List");
            }
        }
        #endregion
        #region Default
        #region Title
        public static string TitlePage
        {
            get
            {
                return AppResource.Track;
            }
        }
        #endregion
        #region Icon
        public static string IconNamePage
        {
            get
            {
                return Utility.GetResourceNavigationBar("ic_track_light.png", "ic_track_dark.png");
            }
        }

        public static string IconNameMenu
        {
            get { return "ic_track_light.png"; }
        }

        public static string IconNameHome
        {
            get
            {
                return Utility.GetResourceHome("ic_track_light.png", "ic_track_dark.png");
            }
        }
        #endregion
        #endregion

        #region Instance
        public static ListTrackPage GetInstance()
        {
            return ictrl.HasCustom() ? ictrl.GetInstance() : new ListTrackPage();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// PreInit runs first so title and icon are set before Initialize builds the layout and
        /// starts the first load; TrackAppPage is then called with the page name.
        /// </summary>
        [IoCConstructor]
        protected ListTrackPage() : base()
        {
            PreInit();
            Initialize();
            TrackAppPage(nameof(ListTrackPage), null, null);
        }
        #endregion

        #region PreInit
        protected virtual void PreInit()
        {
            BackHome = true;
            Title = TitlePage;
            Icon = IconNamePage;
            BackgroundColor = Color.White;
        }
        #endregion

        #region Initialize
        private void Initialize()
        {
            searchText = false;
            searchBar = new SearchBar { Placeholder = AppResource.Search, BackgroundColor = Color.Transparent, TextColor = Color.Black, HeightRequest = 45 };
            searchBar.TextChanged += SearchBar_TextChanged;
            searchBar.SearchButtonPressed += SearchBar_SearchButtonPressed;
            lstTrack = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return new CellViewTrackHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    return GetCellViewTrack();
                }),
            };
            // Pull-to-refresh clears the search text and reloads unfiltered data unless searchText
            // is set.
            lstTrack.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    searchBar.Text = string.Empty;
                    LoadData();
                    // Stops the spinner right away; LoadData's finally sets it false again once
                    // its fetch ends.
                    lstTrack.IsRefreshing = false;
                }
                searchText = false;
            });
            lstTrack.ItemTapped += lstTrack_ItemTapped;
            lstTrack.ItemAppearing += LstTrack_ItemAppearing;
            lblDataNotFound = new Label
            {
                IsVisible = false,
                Text = AppResource.DataNotFound,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { searchBar, lstTrack, lblDataNotFound }
            };
            createLayout(content);
            LoadData();
        }

        /// <summary>
        /// Each cell the template creates gets its own track and certificate handlers.
        /// </summary>
        private object GetCellViewTrack()
        {
            var trackCell = new CellViewTrack();
            trackCell.OnTrackClick += CellViewTrack_OnTrackClick;
            trackCell.OnCertificate += CellViewTrack_OnCertificateClick;
            return trackCell;
        }

        /// <summary>
        /// Called by startup, refresh, search and OnAppearing. With pageCount 25, a first page of
        /// 25 tracks sets hasListInfinity so scrolling can fetch more, while 24 leaves it false.
        /// ExceptionBase shows its own message, WebException a connection message, anything else a
        /// generic error.
        /// </summary>
        protected virtual async void LoadData()
        {
            pageIndex = 0;
            pageOldId = 0;
            IsLoading = true;
            // Empty List before the fetch so SetupList groups only this result, and so a LoadMore
            // still running sees that List was replaced.
            List = new CollectionBase<TrackGroup>();
            try
            {
                var list = await getTaskData();
                hasListInfinity = list.Count >= pageCount;
                List.Clear();
                // SetupList fills the current List and returns it; the new collection built from
                // it goes through the setter and is bound to the ListView.
                List = new CollectionBase<TrackGroup>(SetupList(list));
                lstTrack.ItemsSource = List;
                lblDataNotFound.IsVisible = List.Count == 0;
                lstTrack.IsVisible = List.Count > 0;
            }
            catch (ExceptionBase exception)
            {
                await DisplayAlert(AppResource.Connection, exception.Message, AppResource.OK);
            }
            catch (WebException)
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
                lstTrack.IsRefreshing = false;
            }
        }

        protected virtual async void LoadMore()
        {
            IsLoading = true;
            try
            {
                var listAtStart = List;
                // Incremented before the fetch, so the first LoadMore after a reload asks for page
                // 1.
                pageIndex++;
                var listMore = await getTaskData();
                // Icons are set one track at a time in order: a local image when IconUrl is empty,
                // otherwise one loaded from the URL.
                foreach (var item in listMore)
                    item.Icon = string.IsNullOrEmpty(item.IconUrl) ? ImageSource.FromFile("ic_track_light.png") : await ImageUtility.SourceAsync(item.IconUrl);
                // SetupList merges new tracks into List in place. A track whose category already
                // has a group joins that group, which may not be the last one. Only unseen
                // categories become new groups at the end. A full reload started meanwhile replaces
                // List; this page belongs to the old list and is dropped.
                if (!ReferenceEquals(listAtStart, List))
                    return;
                SetupList(listMore);

            }
            catch (ExceptionBase exception)
            {
                await DisplayAlert(AppResource.Connection, exception.Message, AppResource.OK);
            }
            catch (WebException)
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
                lstTrack.IsRefreshing = false;
            }
        }

        protected virtual async void Refresh()
        {
            // LoadData is async void and returns at its first await, so this finally runs while
            // the fetch may still be pending; LoadData's own finally clears the flags again when
            // it ends.
            IsLoading = true;
            try
            {
                LoadData();
            }
            catch (ExceptionBase exception)
            {
                await DisplayAlert(AppResource.Connection, exception.Message, AppResource.OK);
            }
            catch (WebException)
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
                lstTrack.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Merges tracks into List in place by CategoryName and returns that same List. Example:
        /// List holds group A and input is A, B, A; both A tracks join A and B becomes a new group
        /// at the end.
        /// </summary>
        protected CollectionBase<TrackGroup> SetupList(List<Track> list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var itemTrack = list[i];
                var group = List.Where(item => item.CategoryName == itemTrack.CategoryName).FirstOrDefault();
                if (group == null)
                {
                    group = new TrackGroup { CategoryName = itemTrack.CategoryName };
                    group.Additem(itemTrack);
                    List.Additem(group);
                }
                else
                    group.Additem(itemTrack);
            }
            return List;
        }

        protected virtual async Task<List<Track>> getTaskData()
        {
            // The API call runs on a background task and reads searchBar.Text there; it asks for
            // tracks in History, Enrolled and Available status at pageIndex with pageCount rows.
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiTrack(getServer());
                return api.GetListTrack(new DataAuthentication().GetAuthentication().Ticket, null, searchBar.Text, new TrackStatus[] { TrackStatus.History, TrackStatus.Enrolled, TrackStatus.Available }, pageIndex, pageCount);
            });
        }
        #endregion

        #region NotifyChange
        /// <summary>
        /// Raised only by NotifyChange; this page's own event, distinct by its lowercase name.
        /// </summary>
        public event PropertyChangedEventHandler propertyChanged;
        public void NotifyChange(string propertyName)
        {
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Events

        /// <summary>
        /// Only clearing the text, or leaving only whitespace, reloads; a typed search runs when
        /// the search button is pressed.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                LoadData();
            }
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// If the access period is not valid nothing opens, but finally still clears the selection
        /// and the loading flag. Available tracks open the track item list, all other statuses open
        /// the track detail.
        /// </summary>
        private async void lstTrack_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            IsLoading = true;
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return;
                var track = e.Item as Track;
                if (track.Status == TrackStatus.Available)
                    await Content.Navigation.PushAsync(ListTrackItemPage.GetInstance(track, track.TrackName), true);
                else
                    await Content.Navigation.PushAsync(TrackDetailPage.GetInstance(track), true);
            }
            finally
            {
                lstTrack.SelectedItem = null;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Loads the next page when the row shown is the last track of the last group. Example: the
        /// last track has TrackId 87; its first appearance sets pageOldId to 87 and calls LoadMore,
        /// later appearances do nothing. A page that adds no new last row therefore ends the
        /// loading.
        /// </summary>
        private void LstTrack_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (hasListInfinity && List != null && List.Count > 0 && e.Item is Track)
            {
                var lastCollection = List[List.Count - 1];
                var trackDetail = e.Item as Track;
                if (lastCollection != null && lastCollection.Count > 0 && lastCollection[lastCollection.Count - 1] != null)
                {
                    var trackLast = lastCollection[lastCollection.Count - 1];
                    if (trackDetail == trackLast && trackLast.TrackId != pageOldId)
                    {
                        pageOldId = trackLast.TrackId;
                        LoadMore();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the detail page for the track whose cell raised the event, after the same access
        /// check as a row tap.
        /// </summary>
        private async void CellViewTrack_OnTrackClick(object sender, Track e)
        {
            IsLoading = true;
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return;
                await Content.Navigation.PushAsync(TrackDetailPage.GetInstance(e), true);
            }
            finally
            {
                lstTrack.SelectedItem = null;
                IsLoading = false;
            }

        }

        /// <summary>
        /// After the access check, TrackBusiness opens the certificate for the tapped track, with
        /// this page passed to GetInstance.
        /// </summary>
        private async void CellViewTrack_OnCertificateClick(object sender, Track e)
        {
            IsLoading = true;
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return;

                TrackBusiness.GetInstance(this).OpenCertificate(e);
            }
            finally
            {
                lstTrack.SelectedItem = null;
                IsLoading = false;
            }
        }
        #endregion
        /// <summary>
        /// Reloads once when the static TrackCommom.Refresh flag is set, then clears it so later
        /// appearances keep the current list.
        /// </summary>
        protected override void OnAppearing()
        {
            if (TrackCommom.Refresh)
            {
                LoadData();
                TrackCommom.Refresh = false;
            }
        }
    }
}
