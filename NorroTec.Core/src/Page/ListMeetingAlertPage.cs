/*
 * Shows the signed-in user's upcoming meetings as a grouped list with pull-to-refresh. There is a
 * student group and an instructor group, and each is included only when its flag is set. The
 * constructor stores both (flag, days) pairs, and then Initialize builds the list and the
 * empty-state label and starts LoadData. LoadData fetches each enabled group on a background task,
 * wraps it in one MeetingHeader through Setup and binds the result. Tapping a meeting opens its
 * link, in the device browser or through the server's mobile login page, or else shows its message
 * in an alert.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

namespace NorroTec.Core.Page
{
    public class ListMeetingAlertPage : ContentPageBase
    {
        #region - Variables -

        /// <summary>
        /// Shared by every instance; GetInstance asks it whether a custom registration exists
        /// before building the page.
        /// </summary>
        static InstancesController<ListMeetingAlertPage> ictrl = new InstancesController<ListMeetingAlertPage>();
        /// <summary>
        /// Rebuilt on every LoadData call and holds at most two groups, student first and then
        /// instructor. Each of the tuples below says whether its group is loaded and how many days
        /// ahead to query.
        /// </summary>
        List<MeetingHeader> list;
        (bool value, int days) student;
        (bool value, int days) instructor;

        #endregion

        #region - Inicialization -

        public static string TitlePage { get { return AppResource.Alerts; } }

        protected ListView lstMeetingAlert;
        protected Xamarin.Forms.Label lblDataNotFound;

        /// <summary>
        /// Without a custom registration the page is built directly. Otherwise ictrl creates it
        /// through constructor index 0, so the argument array must keep the constructor's parameter
        /// order: student, then instructor.
        /// </summary>
        public static ListMeetingAlertPage GetInstance((bool value, int days) student, (bool value, int days) instructor)
        {
            if (!ictrl.HasCustom())
                return new ListMeetingAlertPage(student, instructor);
            else
                return ictrl.GetInstance(0, new object[] { student, instructor });
        }

        [IoCConstructor(0)]
        protected ListMeetingAlertPage((bool value, int days) student, (bool value, int days) instructor)
        {
            // The tuples are stored before Initialize runs, because Initialize calls LoadData,
            // which reads them.
            this.student = student;
            this.instructor = instructor;
            PreInit();
            Initialize();
            TrackAppPage("ListMeetingAlertPage", null);
        }

        public virtual void PreInit()
        {
            Title = TitlePage;
            BackHome = true;
            this.BackgroundColor = Xamarin.Forms.Color.White;
        }

        protected virtual void Initialize()
        {
            // Grouping is enabled, so each MeetingHeader in ItemsSource becomes a section drawn by
            // CellViewMeetingAlertHeader, and its meetings are drawn by CellViewMeetingAlert.
            lstMeetingAlert = new ListView()
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Xamarin.Forms.Color.LightGray,
                GroupHeaderTemplate = new DataTemplate(() =>
                    {
                        return new CellViewMeetingAlertHeader();
                    }),
                ItemTemplate = new DataTemplate(() =>
                    {
                        return new CellViewMeetingAlert();
                    }),
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#ebebeb"),
            };

            // Pull-to-refresh reloads everything; the spinner is turned off in LoadData's finally
            // block.
            lstMeetingAlert.RefreshCommand = new Command(() =>
            {
                LoadData();
            });

            lstMeetingAlert.ItemTapped += lstMeetingAlert_ItemTapped;

            lblDataNotFound = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            var layPage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { lstMeetingAlert, lblDataNotFound },
            };


            createLayout(layPage);
            LoadData();
        }

        #endregion

        #region - Method -

        /// <summary>
        /// Clears the selection first so the row does not stay highlighted; tapped items that are
        /// not Meeting objects are ignored.
        /// </summary>
        async void lstMeetingAlert_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            if (e.Item == null)
                return;

            if (e.Item is Meeting)
            {
                Meeting meet = (Meeting)e.Item;

                // Only a non-empty absolute URL counts as a link. A relative path such as /x fails
                // the check and falls through to the message alert.
                if (!string.IsNullOrEmpty(meet.Url) && Uri.IsWellFormedUriString(meet.Url, UriKind.Absolute))
                {
                    Uri root = new Uri(getServer().Http);
                    Uri uri = new Uri(meet.Url);
                    // Links to any host other than the configured server's open in the device
                    // browser. Links to the server itself open inside the app through
                    // LoginMobile.aspx, with the target URL-encoded in the u parameter.
                    if (uri.Host != root.Host)
                        await Browser.OpenAsync(meet.Url);
                    else
                    {
                        WebPage page = WebPage.GetInstance(Utility.GetServerInstance(getServer(), false, true) + "/Web/Portal/Main/LoginMobile.aspx?u=" + HttpUtility.UrlEncode(meet.Url), null, AppResource.PRC, true, true, null, false, true, null, true, null);
                        await Navigation.PushAsync(page, true);
                    }
                }
                else
                    await DisplayAlert(AppResource.Alerts, meet.Message, AppResource.OK);
            }
        }

        protected virtual async void LoadData()
        {
            // IsLoading is reset in the finally block, whichever branch ends the call.
            IsLoading = true;
            try
            {
                list = new List<MeetingHeader>();
                if (student.value)
                {
                    var meetings = await GetTaskStudentFutureMeetings();
                    // The null-conditional makes a null reply compare false, so a null or empty
                    // reply adds no group.
                    if (meetings?.Count > 0)
                        list.AddRange(Setup(meetings, AppResource.AlertStudent, student.days));
                }

                if (instructor.value)
                {
                    var meetings = await GetTaskInstructorFutureMeetings();
                    if (meetings?.Count > 0)
                        list.AddRange(Setup(meetings, AppResource.AlertInstructor, instructor.days));
                }

                lstMeetingAlert.ItemsSource = list;
                // When neither group has meetings, or both flags are false, the list hides and the
                // not-found label shows in its place.
                lstMeetingAlert.IsVisible = list != null && list.Count > 0;
                lblDataNotFound.IsVisible = !lstMeetingAlert.IsVisible;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase errors show their own message; web failures and anything else get
                // fixed texts.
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
                lstMeetingAlert.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Wraps every meeting in a single MeetingHeader that carries the section title and the day
        /// window. It returns that header as a one-item list so LoadData can AddRange it.
        /// </summary>
        protected virtual List<MeetingHeader> Setup(List<Meeting> listMeeting, string title, int daysAhead)
        {
            List<MeetingHeader> list = new List<MeetingHeader>();
            MeetingHeader meetingHeader = new MeetingHeader()
            {
                Title = title,
                DaysAhead = daysAhead
            };
            meetingHeader.AddRange(listMeeting);
            list.Add(meetingHeader);
            return list;
        }

        protected async Task<List<Meeting>> GetTaskStudentFutureMeetings()
        {
            // Runs the blocking API call on a task-pool thread and awaits it, keeping the request
            // off the UI thread. The auth ticket is read fresh on each call, and student.days sets
            // how far ahead to look.
            return await Task<List<Meeting>>.Factory.StartNew(() =>
            {
                ApiMeeting request = new ApiMeeting(getServer());
                return request.GetStudentFutureMeetings(new DataAuthentication().GetAuthentication().Ticket, student.days);
            });
        }

        protected async Task<List<Meeting>> GetTaskInstructorFutureMeetings()
        {
            // Follows the same pattern as the student query, calling the instructor endpoint with
            // instructor.days.
            return await Task<List<Meeting>>.Factory.StartNew(() =>
            {
                ApiMeeting request = new ApiMeeting(getServer());
                return request.GetInstructorFutureMeetings(new DataAuthentication().GetAuthentication().Ticket, instructor.days);
            });
        }

        #endregion
    }
}
