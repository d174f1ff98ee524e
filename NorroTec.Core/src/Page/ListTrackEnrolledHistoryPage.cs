/*
 * Lists the past enrollments of a track, leaving out the one the page was opened for, and opens
 * the details of a tapped entry. Data loads once at construction, then again on a pull or on a tap
 * on the empty-state message. LoadData switches between showing the list and that message. Tapping
 * an entry fetches the track as it was for that enrollment date and pushes a detail page, with
 * server calls run on background tasks behind the IsLoading indicator.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using NorroTec.Core.CellView;
using NorroTec.Core.Resource;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Api;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace NorroTec.Core.Page
{
    public class ListTrackEnrolledHistoryPage: ContentPageBase
    {
		#region Declaration
		
        protected Track track;
        protected ListView lstTrack;  
		protected StackLayout layDataNotFound;  
		
		
		/// <summary>
		/// When the controller reports no custom registration, the page is built directly.
		/// Otherwise creation is handed to the controller.
		/// </summary>
		private static InstancesController<ListTrackEnrolledHistoryPage> ictrl = new InstancesController<ListTrackEnrolledHistoryPage>();
		public static ListTrackEnrolledHistoryPage GetInstance(Track track)
        {
			if (!ictrl.HasCustom())
            {
				return new ListTrackEnrolledHistoryPage(track);
            }
			return ictrl.GetInstance(0, track);
        }
		
		
		#endregion
		
        #region Constructor
        /// <summary>
        /// Data is requested in the constructor rather than in OnAppearing, so returning to this
        /// page does not reload it. Tracking records TrackId and the millisecond EnrollDate under
        /// the matching keys.
        /// </summary>
        [IoCConstructor]
		protected ListTrackEnrolledHistoryPage(Track track)
        {
            this.track = track;
			
            PreInit();
            Initialize();         
			LoadData();

            TrackAppPage("ListTrackEnrolledHistoryPage", String.Join(",", new string[] { track.TrackId.ToString(), track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff") }), "TrackId,EnrollDate");
		}
        #endregion


		#region Initialize
		private void PreInit()
        {
			Title = AppResource.TrackStatusHistory;
			BackgroundColor = Color.White;
        }
        
        private void Initialize()
        {
            lstTrack = new ListView()
            {
                ItemTemplate = new DataTemplate(() => { return new CellViewTrackEnrolledHistory(); }),
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                Header = new BoxView() { HeightRequest = 8 },
                Footer = new BoxView() { HeightRequest = 90 },
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true
            };
            lstTrack.ItemTapped += LstTrack_ItemTapped;
            // IsRefreshing is cleared once LoadData reaches its first await, because LoadData is
            // async void; the loading indicator covers the rest.
            lstTrack.RefreshCommand = new Command(() =>
            {
                LoadData();
                lstTrack.IsRefreshing = false;
            });

			layDataNotFound = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children = { new Label()
                { 
                    HorizontalOptions = LayoutOptions.FillAndExpand, 
                    VerticalOptions = LayoutOptions.FillAndExpand, 
                    HorizontalTextAlignment = TextAlignment.Center, 
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = AppResource.DataNotFound
                } }
            };

            // The empty-state panel works as a retry. A single tap dims the whole page to half
            // opacity for 50 ms as feedback, then reloads.
            TapGestureRecognizer tap = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            tap.Tapped += async (object sender, System.EventArgs e) =>
            {
                this.Opacity = 0.5;
                await Task.Delay(50);
                this.Opacity = 1;

                LoadData();
            };
            layDataNotFound.GestureRecognizers.Add(tap);

            var content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    lstTrack,
					layDataNotFound
                }
            };

            createLayout(content);
        }

        #endregion

        #region LoadData()
        /// <summary>
        /// Entries whose EnrollDate equals the current track's EnrollDate are dropped, so the
        /// current enrollment never appears; for example, three entries with one matching leave
        /// two. An empty result hides the list and shows the tap-to-retry message. On failure,
        /// visibility stays as it was and the alert depends on the exception type.
        /// </summary>
        protected virtual async void LoadData()
        {
            this.IsLoading = true;
            try
            {
                try
                {
                    List<TrackEnrolledHistory> list = (await getTaskData()).Where(item => (item.EnrollDate != track.EnrollDate)).ToList();
                    lstTrack.ItemsSource = list;
					lstTrack.IsVisible = (list.Count > 0);
                    layDataNotFound.IsVisible = (list.Count == 0);
                }
				catch (ExceptionBase error)
                {
                    await this.DisplayAlert(AppResource.Connection, error.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (System.Exception)
                {
                    await this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
            finally
            {
                this.IsLoading = false;
            }
        }
        #endregion

        #region Tasks
        protected virtual async Task<List<TrackEnrolledHistory>> getTaskData()
        {
            return await Task.Factory.StartNew<List<TrackEnrolledHistory>>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackEnrolledHistory(new DataAuthentication().GetAuthentication().Ticket, track.TrackId);
            });
        }

        /// <summary>
        /// Takes the enrollment date as nullable ticks and passes it to the API ahead of the track
        /// id.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackItem(int trackId, long? enrollDateTicks)
        {
            return await Task.Factory.StartNew<Track>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackItem(new DataAuthentication().GetAuthentication().Ticket, enrollDateTicks, trackId);
            });
        }

		#endregion

		#region Events
		/// <summary>
		/// The local track shadows the field, so this.track supplies the id while the tapped entry
		/// supplies the date ticks. The fetched track goes to the detail page with the flag set to
		/// true. A tapped item that is not a history entry does nothing beyond briefly showing the
		/// loader.
		/// </summary>
		private async void LstTrack_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            lstTrack.SelectedItem = null;
            this.IsLoading = true;
            try
            {
                try
                {
                    TrackEnrolledHistory item = (e.Item as TrackEnrolledHistory);
                    if (item != null)
                    {
                        Track track = await getTaskTrackItem(this.track.TrackId, item.EnrollDate.Ticks);
                        await Navigation.PushAsync(TrackDetailPage.GetInstance(track, true));
                    }
                }
                catch (ExceptionBase error)
                {
                    await this.DisplayAlert(AppResource.Connection, error.Message, AppResource.OK);
                }
                catch (WebException)
                {
                    await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                }
                catch (System.Exception)
                {
                    await this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                }
            }
            finally
            {
                this.IsLoading = false;
            }
        }
		#endregion
	}
}
