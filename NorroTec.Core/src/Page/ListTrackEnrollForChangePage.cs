/*
 * Shows the enrollments a track element can be switched to, lets the user switch to an inactive
 * one, and offers a new enrollment through the course list. LoadData gets the list, the status
 * code that marks an open enrollment and the current enrollment id from the track API. It then
 * fills the ListView, highlights the active entry and decides whether the new-enroll button shows.
 * It runs on every OnAppearing and on a user pull. The search bar filters the loaded list in
 * memory and shares the searchText flag with the refresh command, while API calls run on
 * background tasks behind the IsLoading indicator.
 */
using Xamarin.Forms;
using System.Linq;
using NorroTec.Core.CellView;
using NorroTec.Core.Resource;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Api;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using NorroTec.Core.Business;
using System.Net;

namespace NorroTec.Core.Page
{
    public class ListTrackEnrollForChangePage : ContentPageBase
    {
		#region Declaration

		/// <summary>
		/// Set by the search handler before it calls BeginRefresh, which runs RefreshCommand. The
		/// command reads the flag so it skips clearing the search and reloading, then resets it to
		/// false.
		/// </summary>
		protected bool searchText;
		/// <summary>
		/// Holds the last list fetched by LoadData. The search handler always filters this copy
		/// rather than the one currently bound, so clearing the search brings back every entry.
		/// </summary>
		private List<TrackEnrollForChange> list = new List<TrackEnrollForChange>();
		protected Track track;
		protected TrackItem trackItem;
		protected SearchBar searchBar;
		protected ListView lstTrack;
		protected Button btnNewEnroll;
		
		
		/// <summary>
		/// When the controller reports no custom registration, the page is built directly.
		/// Otherwise creation is handed to the controller with the same arguments.
		/// </summary>
		private static InstancesController<ListTrackEnrollForChangePage> ictrl = new InstancesController<ListTrackEnrollForChangePage>();
		public static ListTrackEnrollForChangePage GetInstance(Track track, TrackItem item)
        {
			if (!ictrl.HasCustom())
            {
				return new ListTrackEnrollForChangePage(track, item);
            }
			return ictrl.GetInstance(0, track, item);
        }
		
		
		#endregion
		
        #region Constructor
        /// <summary>
        /// The fields must be set before Initialize and TrackAppPage, which read them. No data is
        /// loaded here; that happens in OnAppearing. The tracking call joins TrackId, EnrollDate to
        /// the millisecond and ElementId with commas, in the same order as the key list passed
        /// last.
        /// </summary>
        [IoCConstructor]
		protected ListTrackEnrollForChangePage(Track track, TrackItem trackItem)
        {
            this.track = track;
            this.trackItem = trackItem;

            PreInit();
            Initialize();

            TrackAppPage("ListTrackEnrollForChangePage", String.Join(",", new string[] { track.TrackId.ToString(), track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), trackItem.ElementId.ToString() }), "TrackId,EnrollDate,TrackElementId");
        }
        #endregion


		#region Initialize
		private void PreInit()
        {
			Title = AppResource.TrackEnrollForChange;
			BackgroundColor = Color.White;
        }
        
        private void Initialize()
        {
            searchBar = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HeightRequest = 45
            };
            searchBar.TextChanged += searchBar_TextChanged;

            // The 90-unit footer leaves room so the last row can scroll clear of the new-enroll
            // button, which overlays the bottom of the list.
            lstTrack = new ListView()
            {
                ItemTemplate = new DataTemplate(() => { return new CellViewTrackEnrollForChange(); }),
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                Footer = new BoxView() { HeightRequest = 90 },
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true
            };
            lstTrack.ItemTapped += LstTrack_ItemTapped;
            // A user pull clears the search and reloads. Clearing the text fires the search
            // handler, and the flag absorbs the nested refresh that handler starts. IsRefreshing
            // is cleared as soon as LoadData reaches its first await, because LoadData is async
            // void and not awaited, so the loading indicator covers the rest. A refresh started by
            // the search handler skips all of this and only resets the flag; that handler's
            // EndRefresh stops the spinner.
            lstTrack.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    searchBar.Text = String.Empty;
                    LoadData();
                    lstTrack.IsRefreshing = false;
                }
                searchText = false;
            });

            // Hidden until LoadData finds no open enrollment and the server allows a new one.
            btnNewEnroll = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.LightGray,
                TextColor = Color.Black,
                Text = AppResource.NewEnroll,
                Margin = new Thickness(20, 20, 20, 20),
                IsVisible = false
            };
            btnNewEnroll.Clicked += BtnNewEnroll_Clicked;

            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    searchBar,
                    lstTrack
                }
            };

            // Both children share the Grid's single cell, so the end-aligned button floats over
            // the search bar and list.
            var parent = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { layout, btnNewEnroll }
            };

            createLayout(parent);
        }
        #endregion

        #region LoadData()
        /// <summary>
        /// The calls run one after another. A failure in any of them skips the rest and leaves the
        /// previous ItemsSource and button state in place, although list may already hold the new
        /// data. The catch order matters: ExceptionBase shows its own message, WebException shows a
        /// connection message, and anything else shows a generic error.
        /// </summary>
        protected virtual async void LoadData()
        {
            this.IsLoading = true;
            try
            {
                try
                {
                    list = await getTaskData();
                    int enrolledStatus = await getTaskEnrolledStatus();
                    int enrollmentIdActual = await getTaskTrackEnrollId(trackItem.ElementId);
                    // The active entry is the first one that is Active and whose EnrollmentID
                    // equals the server's current id. With no match, nothing is selected.
                    TrackEnrollForChange itemActive = list.Where(i => (i.Active && i.EnrollmentID == enrollmentIdActual)).FirstOrDefault();

                    bool enrolledOpen = false;
                    // Any entry whose StatusCode equals the enrolled status counts as an open
                    // enrollment. For example, statuses 3 and 5 with an enrolled status of 5 give
                    // true.
                    foreach (var enroll in list)
                    {
                        if (enroll.StatusCode == enrolledStatus)
                        {
                            enrolledOpen = true;
                        }
                    }

                    // The permission call is made only when no enrollment is open. With one open,
                    // the button is hidden no matter what the server would say.
                    btnNewEnroll.IsVisible = !enrolledOpen ? await getTaskHasTrackNewEnrollForChange() : false;

                    lstTrack.ItemsSource = list;

                    if (itemActive != null)
                    {
                        lstTrack.SelectedItem = itemActive;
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

        #region Events
        /// <summary>
        /// Receives the track element id. When the lookup returns at least one course, the first
        /// one is opened through CourseBusiness. A null or empty result instead shows an alert
        /// saying the element cannot be opened.
        /// </summary>
        protected virtual async void OpenListClass(int courseId)
        {
            this.IsLoading = true;
            try
            {
                try
                {
                    List<Course> list = await getTaskCourses(courseId, null);
                    if (list != null && list.Count > 0)
                    {
                        Course c = list[0];
                        CourseBusiness.GetInstance(this).OpenListClass(c, true, true);
                    }
                    else
                    {
                        await this.DisplayAlert(AppResource.Track, AppResource.TrackElementOpenFail, AppResource.OK);
                    }
                }
                catch (ExceptionBase error)
                {
                    await this.DisplayAlert(AppResource.Error, error.Message, AppResource.OK);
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

        /// <summary>
        /// Blank text restores the whole list. Otherwise the handler keeps entries whose Name
        /// contains the text, ignoring case under the current culture; for example, "math" keeps
        /// "Applied Mathematics". Entries with a null or empty name never match. The view then
        /// jumps, without animation, to the first match.
        /// </summary>
        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (list != null)
            {
                List<TrackEnrollForChange> result = new List<TrackEnrollForChange>();

                // This must be set before BeginRefresh so the refresh command it triggers leaves
                // the search text and data alone.
                this.searchText = true;

                try
                {
                    lstTrack.BeginRefresh();

                    if (String.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        result = list;
                    }
                    else
                    {
                        string val = e.NewTextValue;
                        result = list.FindAll(s => (!String.IsNullOrEmpty(s.Name) && s.Name.IndexOf(val, StringComparison.CurrentCultureIgnoreCase) != -1));
                    }

                    lstTrack.ItemsSource = result;
                }
                finally
                {
                    lstTrack.EndRefresh();
                }

                if (result != null && result.Count > 0)
                {
                    lstTrack.ScrollTo(result[0], ScrollToPosition.Start, false);
                }
            }
        }

        /// <summary>
        /// Selection is cleared first so that only the active entry stays highlighted. Tapping an
        /// inactive entry asks for confirmation and sends its Info to the server. An empty reply
        /// closes the page, while any text is shown and the page stays open. Declining reloads the
        /// list, which restores the active highlight. Tapping the active entry just reselects it.
        /// </summary>
        private async void LstTrack_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            lstTrack.SelectedItem = null;
            TrackEnrollForChange item = e.Item as TrackEnrollForChange;

            if (item != null && !item.Active)
            {
                if (await this.DisplayAlert(AppResource.Track, AppResource.TrackEnrollForChangeConfirm, AppResource.Yes, AppResource.No))
                {
                    this.IsLoading = true;
                    try
                    {
                        try
                        {
                            string msg = await getTaskTrackEnrollForChange(item.Info);
                            if (!String.IsNullOrEmpty(msg))
                            {
                                await this.DisplayAlert(AppResource.Track, msg, AppResource.OK);
                            }
                            else
                            {
                                await Navigation.PopAsync();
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
                else
                {
                    LoadData();
                }
            }
            else if (item != null && item.Active)
            {
                lstTrack.SelectedItem = item;
            }
        }

        private void BtnNewEnroll_Clicked(object sender, EventArgs e)
        {
            OpenListClass(trackItem.ElementId);
        }
        #endregion

        #region OnAppearing
        /// <summary>
        /// Reloads every time the page shows, so the list and button reflect changes made on pages
        /// pushed from here.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();
        }

        #endregion

        #region Tasks
        /// <summary>
        /// Each task method builds its own API client and reads the authentication ticket inside a
        /// background task that wraps a blocking call. Any exception surfaces at the caller's await
        /// and is caught there.
        /// </summary>
        protected virtual async Task<List<TrackEnrollForChange>> getTaskData()
        {
            return await Task.Factory.StartNew<List<TrackEnrollForChange>>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackEnrollForChange(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate, trackItem.ElementId, trackItem.ElementType);
            });
        }

        /// <summary>
        /// Returns the server's message. The tap handler treats null or empty as success.
        /// </summary>
        protected virtual async Task<string> getTaskTrackEnrollForChange(string info)
        {
            return await Task.Factory.StartNew<string>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.SetTrackEnrollForChange(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate, trackItem.ElementId, trackItem.ElementType, info);
            });
        }

        protected virtual async Task<bool> getTaskHasTrackNewEnrollForChange()
        {
            return await Task.Factory.StartNew<bool>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.HasTrackNewEnrollForChange(new DataAuthentication().GetAuthentication().Ticket, trackItem.ElementType);
            });
        }

        protected virtual async Task<int> getTaskEnrolledStatus()
        {
            return await Task.Factory.StartNew<int>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetEnrolledStatus(new DataAuthentication().GetAuthentication().Ticket, trackItem.ElementType);
            });
        }

        protected virtual async Task<int> getTaskTrackEnrollId(int elementId)
        {
            return await Task.Factory.StartNew<int>(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackEnrollId(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate, elementId);
            });
        }

        /// <summary>
        /// Asks for the enrollments of the given course with enrollmentId left null; the other
        /// arguments are fixed.
        /// </summary>
        protected virtual async Task<List<Course>> getTaskCourses(int courseId, int? enrollmentId)
        {
            return await Task.Factory.StartNew<List<Course>>(() =>
            {
                ApiCourse api = new ApiCourse(getServer());
                return api.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0, 1, null, true, 0, 0);
            });
        }

        #endregion
    }
}
