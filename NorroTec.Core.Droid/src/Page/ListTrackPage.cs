/*
 * Shows a searchable, pull-to-refresh list of tracks grouped by category, loaded in pages from
 * ApiTrack and extended when the final row scrolls into view. The constructor runs PreInit, then
 * Initialize, which builds the grouped list and starts LoadData. LoadData swaps in a fresh List
 * and groups the first page into it through SetupList. LoadMore fetches the next pageIndex, loads
 * each track's icon and merges the rows into the existing groups with SetupList. Tapping a row or
 * a cell's track button opens a track page, and OnAppearing reloads when TrackCommom.Refresh is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using Xamarin.Forms;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using System.Net;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NorroTec.Core.Resource;
using NorroTec.Core.Business;

namespace NorroTec.Core.Page
{
    public class ListTrackPage : ContentPageBase
    {
        #region Properties

        /// <summary>
        /// Tracks requested per fetch: 50 on tablets, 25 elsewhere. A first page of this size turns
        /// on infinite scroll.
        /// </summary>
        protected int pageCount = Device.Idiom == TargetIdiom.Tablet ? 50 : 25;
        /// <summary>
        /// Set only in LoadData, and counted from the raw number of tracks rather than the number
        /// of groups.
        /// </summary>
        protected bool hasListInfinity;
        protected int pageIndex;
        /// <summary>
        /// TrackId of the row that last triggered LoadMore. LoadData resets it to 0 so that the new
        /// last row can trigger a load again.
        /// </summary>
        protected int pageOldId;

        protected bool searchText;
        protected SearchBar searchBar;
        protected ListView lstTrack;
        protected Label lblDataNotFound;

        /// <summary>
        /// Starts as an empty collection, so SetupList and LstTrack_ItemAppearing have a list to
        /// work with before the first load ends.
        /// </summary>
        private CollectionBase<TrackGroup> _list = new CollectionBase<TrackGroup>();
        protected CollectionBase<TrackGroup> List
        {
            get { return this._list; }
            set
            {
                this._list = value;
                NotifyChange("List");
            }
        }

        public static String TitlePage { get { return AppResource.Track; } }
        public static String IconNamePage { get { return Utility.GetResourceNavigationBar("ic_track_light.png", "ic_track_dark.png"); } }
        public static String IconNameMenu { get { return "ic_track_light.png"; } }
        public static String IconNameHome { get { return Utility.GetResourceHome("ic_track_light.png", "ic_track_dark.png"); } }

        static InstancesController<ListTrackPage> ictrl = new InstancesController<ListTrackPage>();
        /// <summary>
        /// Returns ictrl.GetInstance(0) when ictrl.HasCustom() is true; otherwise it builds a new
        /// ListTrackPage.
        /// </summary>
        public static ListTrackPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new ListTrackPage();
            }
            else
            {
                return ictrl.GetInstance(0);
            }
        }

        [IoCConstructor(0)]
        protected ListTrackPage()
        {
            // PreInit is virtual and runs before Initialize builds the layout and starts loading.
            this.PreInit();
            this.Initialize();
            TrackAppPage("ListTrackPage");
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
        private void Initialize()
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
            lstTrack = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(()=> {
                    return new CellViewTrackHeader();
                    }),
                ItemTemplate = new DataTemplate(() =>{
                    return this.GetCellViewTrack();
                    }),
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true,
            };
            lstTrack.RefreshCommand = new Command(() =>
            {
                if (!this.searchText)
                {
                    // Setting the text to empty can also raise TextChanged, whose handler reloads
                    // as well when the previous text wasn't blank.
                    this.searchBar.Text = string.Empty;
                    this.LoadData();
                    this.lstTrack.IsRefreshing = false;
                }
                this.searchText = false;
            });
            lstTrack.ItemTapped += lstTrack_ItemTapped;
            lstTrack.ItemAppearing += LstTrack_ItemAppearing;
            lblDataNotFound = new Label {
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
                Children = { searchBar, lstTrack, lblDataNotFound }
            };
            this.createLayout(stackMain);

            LoadData();
        }
        /// <summary>
        /// Each cell built by the template gets OnTrackClick wired to CellViewTrack_OnTrackClick,
        /// which opens the detail page whatever the track's status.
        /// </summary>
        private object GetCellViewTrack()
        {
            CellViewTrack cellView = new CellViewTrack();
            cellView.OnTrackClick += CellViewTrack_OnTrackClick;
            return cellView;
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Like LoadMore, this is async void: calls are not awaited and can overlap, and failures
        /// show alerts.
        /// </summary>
        protected virtual async void LoadData()
        {
            pageIndex = 0;
            this.pageOldId = 0;
            IsLoading = true;
            // Replaced before the await, so a LoadMore running during this fetch sees a different
            // List and drops its page.
            this.List = new CollectionBase<TrackGroup>();
            try
            {
                List<Track> track = null;
                try
                {
                    track = await getTaskData();
                    // On a phone, for example, 25 tracks gives true even if they fall into 3
                    // groups, while 18 tracks gives false.
                    this.hasListInfinity = track.Count >= pageCount;
                    // Empties the collection assigned before the fetch, so SetupList starts from
                    // no groups.
                    this.List.Clear();
                    // SetupList fills the current List in place and returns it. That result is
                    // wrapped in a new CollectionBase, which becomes List.
                    this.List = new CollectionBase<TrackGroup>(SetupList(track));
                    // Set here because List is a new collection after the line above.
                    this.lstTrack.ItemsSource = List;
                    this.lblDataNotFound.IsVisible = this.List.Count == 0;
                    this.lstTrack.IsVisible = this.List.Count != 0;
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
                this.IsLoading = false;
                lstTrack.IsRefreshing = false;
            }
        }

        protected virtual async void LoadMore()
        {
            IsLoading = true;
            try
            {
                try
                {
                    // Holds the List present when the request starts; it is compared by reference
                    // after the icons have loaded.
                    var listAtStart = this.List;
                    // Incremented before getTaskData because the task reads pageIndex when it
                    // runs.
                    pageIndex++;
                    var listMore = await getTaskData();
                    foreach (var itemLoader in listMore)
                    {
                        // Tracks without an IconUrl get the bundled image through the
                        // string-to-ImageSource conversion. The rest await
                        // ImageUtility.SourceAsync one at a time, so all icons of the page load in
                        // sequence before any row is added.
                        itemLoader.Icon = string.IsNullOrEmpty(itemLoader.IconUrl) ? 
                            (ImageSource)"ic_track_light.png" :
                            await ImageUtility.SourceAsync(itemLoader.IconUrl);
                    }
                    // A full reload started meanwhile replaces List; this page belongs to the old
                    // list and is dropped.
                    if (!object.ReferenceEquals(listAtStart, this.List))
                    {
                        return;
                    }
                    // Merges into this.List in place. A track whose CategoryName already has a
                    // group joins that group, even an earlier one, and each new category is
                    // appended as a group at the end; the return value isn't needed here.
                    SetupList(listMore);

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
                this.IsLoading = false;
                lstTrack.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Runs LoadData under IsLoading. LoadData is async void and isn't awaited, so this finally
        /// block runs once LoadData reaches its first await, and LoadData reports its own fetch
        /// errors in its own alerts.
        /// </summary>
        protected virtual async void Refresh()
        {
            IsLoading = true;
            try
            {
                try
                {
                    LoadData();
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
                this.IsLoading = false;
                lstTrack.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Groups tracks by CategoryName into this.List itself, not into a new list, and returns
        /// that same List. For example, with List empty and tracks A:t1, B:t2, A:t3, the result is
        /// group A with t1 and t3, then group B with t2.
        /// </summary>
        protected CollectionBase<TrackGroup> SetupList(List<Track> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var itemTrack = list[i];
                // A linear search over the existing groups runs for each track, and the first
                // group with an equal name wins.
                var itemGrouping = List.Where(item => item.CategoryName == itemTrack.CategoryName)
                                                    .FirstOrDefault();

                if (itemGrouping == null)
                {
                    itemGrouping = new TrackGroup() { CategoryName = itemTrack.CategoryName };
                    itemGrouping.Additem(itemTrack);

                    List.Additem(itemGrouping);
                }
                else
                {
                    itemGrouping.Additem(itemTrack);
                }
            }

            return List;
        }

        /// <summary>
        /// GetListTrack returns its list directly, so it runs on a worker task; pageIndex and
        /// searchBar.Text are read when the task runs. The request covers the History, Enrolled and
        /// Available statuses and passes null as the second argument.
        /// </summary>
        protected virtual async Task<List<Track>> getTaskData()
        {
            return await Task.Factory.StartNew(() => {
                ApiTrack api = new ApiTrack(this.getServer());
                return api.GetListTrack(new DataAuthentication().GetAuthentication().Ticket, null, searchBar.Text, new TrackStatus[] { TrackStatus.History, TrackStatus.Enrolled, TrackStatus.Available }, pageIndex, pageCount);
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
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Search Events

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a blank search box reloads as the user types; other text waits for the search
            // button.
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
        /// The finally block clears the selection and IsLoading even when the access check returns
        /// early or navigation throws.
        /// </summary>
        async void lstTrack_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            IsLoading = true;
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                {
                    return;
                }

                Track itemTrack = e.Item as Track;
                // Enrolled tracks open their item list titled with TrackName; every other status
                // opens the detail page.
                if (itemTrack.Status == TrackStatus.Enrolled)
                {
                    await this.Content.Navigation.PushAsync(ListTrackItemPage.GetInstance(itemTrack, itemTrack.TrackName));
                }
                else
                {
                    await this.Content.Navigation.PushAsync(TrackDetailPage.GetInstance(itemTrack));
                }
            }
            finally
            {
                lstTrack.SelectedItem = null;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Triggers LoadMore when the final displayed row, the last track of the last group,
        /// appears while infinite scroll is on.
        /// </summary>
        private void LstTrack_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (hasListInfinity && this.List != null && this.List.Count > 0)
            {
                if (e.Item is Track)
                {
                    // With grouping, the last group's last item is the last row on screen. It
                    // isn't always the last track fetched, since later tracks can join earlier
                    // groups.
                    TrackGroup ItemGrouping = this.List[this.List.Count - 1];
                    Track itemTrack = e.Item as Track;
                    if (ItemGrouping != null)
                    {
                        // Skips an empty group, or one whose last entry is null, before comparing.
                        if (ItemGrouping.Count > 0 && ItemGrouping[ItemGrouping.Count - 1] != null)
                        {
                            var itemListLast = ItemGrouping[ItemGrouping.Count - 1];
                            if (itemTrack == itemListLast)
                            {
                                // A row that already triggered a load doesn't trigger it again.
                                // For example, when TrackId 57 appears, pageOldId becomes 57 and
                                // LoadMore starts; a second appearance of 57 is ignored.
                                if (itemListLast.TrackId != this.pageOldId)
                                {
                                    this.pageOldId = itemListLast.TrackId;
                                    this.LoadMore();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the button inside a CellViewTrack. After the access check it opens
        /// TrackDetailPage for the clicked track, whatever its status.
        /// </summary>
        private async void CellViewTrack_OnTrackClick(object sender, Track e)
        {
            IsLoading = true;
            try
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                {
                    return;
                }

                await this.Content.Navigation.PushAsync(TrackDetailPage.GetInstance(e));
            }
            finally
            {
                lstTrack.SelectedItem = null;
                IsLoading = false;
            }
        }

        #endregion

        protected override void OnAppearing()
        {
            // Reloads only when TrackCommom.Refresh has been set; otherwise the current list is
            // kept.
            if (TrackCommom.Refresh)
            {
                this.LoadData();

                // Cleared once LoadData has started, before it finishes, so later appearances
                // don't reload unless the flag is set again.
                TrackCommom.Refresh = false;
            }
        }
    }
}
