/*
 * Shows the detail screen of one track and lets the user enroll in it, cancel or finish an
 * enrollment, open its item list, or view and share a certificate. Construction builds a fixed
 * header and a body chosen from track.Status by SetLayStatus. Each time the page appears, LoadData
 * fetches the detail from the server and fills the controls that body created. The button handlers
 * call the server and, on success, re-fetch the track, replace the track field, rebuild the body
 * and reload, so SetLayStatus must run before LoadData whenever the status can change. Every
 * server call runs a synchronous ApiTrack method inside Task.Factory.StartNew with the session
 * ticket from DataAuthentication.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Helpers;
using NorroTec.Core.Api;
using NorroTec.Core.Custom;
using NorroTec.Core.Control;
using NorroTec.Core.View;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Page for a single track. Three protected constructors cover the entry points: a plain track
    /// (optionally as a history view), a track with a detail already known, and a sub-track opened
    /// from a parent track. Each one is reached through a matching static GetInstance overload.
    /// </summary>
    public class TrackDetailPage : ContentPageBase
    {
        /// <summary>
        /// Static metadata, readable without an instance, so menus and navigation can show this
        /// page's title and icons before creating it.
        /// </summary>
        public static string TitlePage => Resource.AppResource.Track;
        /// <summary>
        /// Picks between the light and dark icon names through Utility, in the same way as
        /// IconNameHome below.
        /// </summary>
        public static string IconNamePage => Utility.GetResourceNavigationBar("ic_track_light.png", "ic_track_dark.png");
        public static string IconNameMenu => "ic_track_light.png";
        public static string IconNameHome => Utility.GetResourceHome("ic_track_light.png", "ic_track_dark.png");

        //instances param1:id
        private static InstancesController<TrackDetailPage> ictrl = new InstancesController<TrackDetailPage>();
        /// <summary>
        /// If ictrl reports a custom registration, creation is delegated to it with the priority
        /// that matches the attribute on the constructor below. Otherwise the constructor is called
        /// directly, so both paths receive the same arguments.
        /// </summary>
        public static new TrackDetailPage GetInstance(Track track, bool isHistoryView = false) => (!ictrl.HasCustom()) ? new TrackDetailPage(track, isHistoryView) : ictrl.GetInstance(IoCConstructorPriority.First, track, isHistoryView);
        //Fim instances param1:id

        #region Construtor

        //instances param1:id
        [IoCConstructor(IoCConstructorPriority.First)]
        protected TrackDetailPage(Track track, bool isHistoryView = false)
        {
            // The fields must be set before Initialize runs, because SetLayStatus reads
            // track.Status to choose which body to build.
            this.track = track;
            trackMain = null;
            trackDetail = null;

            // When true, AddTrackEnrolledHistoryButton adds no history toolbar item and LoadData
            // keeps the re-enroll button hidden. The other two constructors leave this field at
            // its default of false.
            this.isHistoryView = isHistoryView;

            // PreInit must come before Initialize so that the title and icon are set before the
            // layout is created. Both methods are virtual, so a subclass can replace either step.
            this.PreInit();
            this.Initialize();

            // Passes the page name, the track id and the enroll date formatted to milliseconds
            // (joined by a comma) to TrackAppPage, together with the matching key names
            // "TrackId,EnrollDate".
            this.TrackAppPage("TrackDetailPage", String.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");
        }
        //Fim instances param1:id

        //instances param2:id
        public static TrackDetailPage GetInstance(Track track, TrackDetail trackDetail) => (!ictrl.HasCustom()) ? new TrackDetailPage(track, trackDetail) : ictrl.GetInstance(IoCConstructorPriority.Second, track, trackDetail);

        /// <summary>
        /// Used when the caller already holds a TrackDetail. It is kept in the trackDetail field
        /// and handed to LoadData from OnAppearing.
        /// </summary>
        [IoCConstructor(IoCConstructorPriority.Second)]
        protected TrackDetailPage(Track track, TrackDetail trackDetail)
        {
            // trackMain stays null here, so getTaskTrackEnroll sends 0 as the parent id when
            // sub-tracks are enabled.
            this.track = track;
            trackMain = null;
            this.trackDetail = trackDetail;

            this.PreInit();
            this.Initialize();
            // Unlike the first constructor, this passes only the track id, under the key name
            // "trackId".
            this.TrackAppPage("TrackDetailPage", track.TrackId, "trackId");
        }
        //Fim instances param2:id

        //instances param3:id
        public static TrackDetailPage GetInstance(Track trackMain, Track track) => (!ictrl.HasCustom()) ? new TrackDetailPage(trackMain, track) : ictrl.GetInstance(IoCConstructorPriority.Third, trackMain, track);

        /// <summary>
        /// Used for a track opened under a parent track. trackMain is kept so that an enrollment
        /// can send the parent's id.
        /// </summary>
        [IoCConstructor(IoCConstructorPriority.Third)]
        protected TrackDetailPage(Track trackMain, Track track)
        {
            this.track = track;
            this.trackMain = trackMain;
            trackDetail = null;

            this.PreInit();
            this.Initialize();
            // Same pass to TrackAppPage as the second constructor: track id only.
            this.TrackAppPage("TrackDetailPage", track.TrackId, "trackId");
        }
        //Fim instances param3:id

        #endregion

        #region GUI

        public Track track;
        /// <summary>
        /// Parent track, set only by the third constructor. It is read in a single place,
        /// getTaskTrackEnroll.
        /// </summary>
        public Track trackMain;
        /// <summary>
        /// Detail passed in by the second constructor, or null. OnAppearing forwards it to
        /// LoadData.
        /// </summary>
        public TrackDetail trackDetail;

        /// <summary>
        /// Container for the status-dependent body. It is created once and then emptied and
        /// refilled, so the page tree built in Initialize keeps pointing at the same object.
        /// </summary>
        StackLayout layContent;
        CachedImage imgIcon;
        LabelCustom lblCategory;
        LabelCustom lblName;
        /// <summary>
        /// Status text and colour come from the track itself in LoadData, not from the fetched
        /// detail.
        /// </summary>
        Label lblStatus;

        /// <summary>
        /// These labels are created only by the Enrolled and the Approved/Reproved bodies;
        /// lblFinalization only by the latter. LoadData touches each one only in the switch cases
        /// that match those statuses.
        /// </summary>
        Label lblValid;
        Label lblEnrolled;
        Label lblFinalization;

        /// <summary>
        /// Created only by LayTrackEnrolled and LayTrackApprovedReproved. They are replaced every
        /// time one of those bodies is rebuilt.
        /// </summary>
        GaugeView gaugeProgress;
        GaugeView gaugeProfit;

        /// <summary>
        /// btnEnroll is created by the Available, Approved/Reproved and Canceled bodies, and each
        /// creation attaches btnEnroll_Clicked to the new button.
        /// </summary>
        Button btnEnroll;
        Button btnCancel;
        Button btnFinish;
        Button btnCertificate;

        /// <summary>
        /// Set only through the first constructor. It suppresses the history toolbar item and the
        /// re-enroll button.
        /// </summary>
        bool isHistoryView;

        /// <summary>
        /// Runs before Initialize. It sets BackHome to false and sets the title and the navigation
        /// icon.
        /// </summary>
        protected virtual void PreInit()
        {
            BackHome = false;
            this.Title = Resource.AppResource.Detail;
            this.Icon = IconNamePage;
        }

        /// <summary>
        /// Builds the whole visual tree. A header holds the icon, the category and name labels and
        /// an arrow that opens the item list. Below it come the status label and the body from
        /// SetLayStatus. Everything sits inside a grid in a scroll view that is handed to
        /// createLayout. No data is loaded here; labels and images are filled later by LoadData.
        /// </summary>
        protected virtual void Initialize()
        {
            // A single customization object supplies the header colours, so the header matches the
            // navigation bar.
            Customization customization = CustomizationApp.GetCustomization();

            // The icon source is set later in LoadData. Until then, or if loading fails, the
            // placeholder image is shown.
            imgIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 60,
                WidthRequest = 60,
                LoadingPlaceholder = "ic_track_light.png",
                ErrorPlaceholder = "ic_track_light.png",
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit,
                Transformations =
                {
                    new RoundedTransformation {
                        // With a radius equal to the 60-unit size, the transformation rounds the
                        // square image into a circle.
                        Radius = 60
                    },
                },
            };

            // The track name may wrap to at most two lines; the category above it is kept to one.
            this.lblName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                TextColor = customization.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                MaxLines = 2
            };
            this.lblCategory = new LabelCustom
            {
                TextColor = customization.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1
            };

            StackLayout layLabels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 5),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lblCategory,
                    lblName
                }
            };

            // The chevron is drawn as a glyph from the FontAwesome font rather than as an image.
            Label lblArrow = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontAwesome.GetAwesomeFont(),
                Text = FontAwesome.FAChevronRight,
                TextColor = customization.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };

            // A fixed 60-unit width gives the arrow a tap target of the same width as the icon on
            // the left.
            StackLayout layArrow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = 60,
                WidthRequest = 60,
                Children =
                {
                    lblArrow
                }
            };

            // A single tap opens the track's item list page.
            TapGestureRecognizer tapArrow = new TapGestureRecognizer();
            tapArrow.NumberOfTapsRequired = 1;
            tapArrow.Tapped += async (sender, e) =>
            {
                // Dims the arrow to half opacity for 50 ms as visual feedback, then restores it
                // before navigating.
                layArrow.Opacity = 0.5;
                await Task.Delay(50);
                layArrow.Opacity = 1;

                // Navigates through this.Content.Navigation with animation, passing the track and
                // its name.
                await this.Content.Navigation.PushAsync(ListTrackItemPage.GetInstance(track, track.TrackName), true);
            };

            layArrow.GestureRecognizers.Add(tapArrow);

            // Left padding is 15 and right padding 0, so the arrow's 60-unit column reaches the
            // right edge.
            StackLayout layHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 15, 0, 15),
                Spacing = 0,
                BackgroundColor = customization.NavigationBarBackgroundColor,
                Children =
                {
                imgIcon,
                layLabels,
                layArrow
                }
            };

            // Text and colour stay empty until LoadData copies them from the track.
            lblStatus = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 18, 10, 5),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // Must run before layData is built: the first call creates layContent, and it would be
            // null if it were placed in Children first. The return value is ignored because the
            // field already holds the container.
            this.SetLayStatus();

            // The 60-unit bottom padding leaves empty space below the last control at the end of
            // the scroll.
            StackLayout layData = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 60),
                Children =
                    {
                        layHeader,
                        lblStatus,
                        layContent
                    }
            };

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            grid.Children.Add(layData);

            // The scroll view wraps the grid so that long bodies can scroll; createLayout receives
            // it as the page content.
            ScrollView scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = grid
            };

            this.createLayout(scroll);
        }

        /// <summary>
        /// Fills the page from the current track and from a detail fetched from the server. Because
        /// it is async void, callers cannot await it: it returns at its first await and finishes
        /// later. Which fields it touches depends on track.Status, so SetLayStatus must already
        /// have built the matching body. The Available status and any other status have no case and
        /// get only the header and status text. IsLoading is reset in finally even when the fetch
        /// fails.
        /// </summary>
        protected virtual async void LoadData(TrackDetail trackDetail)
        {
            this.IsLoading = true;

            try
            {
                // The icon is loaded on the main thread in its own async callback that LoadData
                // does not wait for. It may therefore finish after the other fields are filled.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Requests the track's icon from the server instance's GetIcon handler with
                    // the track id. If SourceAsync yields null, the placeholder image is used
                    // instead.
                    imgIcon.Source = await ImageUtility.SourceAsync(String.Format("{0}/Web/Lms/Track/GetIcon.ashx?i={1}&t=2", Utility.GetServerInstance(new DataServer().GetServer()), track.TrackId)) ?? "ic_track_light.png";
                });

                // Header and status texts come from the track already held, so they appear before
                // the detail request returns.
                this.lblName.Text = track.TrackName;
                this.lblCategory.Text = track.CategoryName;
                this.lblStatus.Text = track.StatusDescription;
                this.lblStatus.TextColor = track.StatusColor;

                // The detail fetched here is what the switch below uses; the value that came in as
                // the argument is replaced.
                trackDetail = await this.getTaskData();

                // Switches on the track's status, not the detail's, because the same field chose
                // the body in SetLayStatus.
                switch (track.Status)
                {
                    // Enrolled body: fills the gauges and the date labels, and shows the cancel
                    // and finish buttons only when the detail allows them.
                    case TrackStatus.Enrolled:
                        this.gaugeProgress.GaugeColor = trackDetail.ProgressColor;
                        // Progress and Profit are scaled by 100 for the gauges, e.g. a Progress of
                        // 0.45 becomes a gauge value of 45.
                        this.gaugeProgress.Value = trackDetail.Progress * 100;

                        this.gaugeProfit.GaugeColor = trackDetail.ProfitColor;
                        this.gaugeProfit.Value = trackDetail.Profit * 100;

                        // The duration line appears only when both start and end dates are set
                        // (not DateTime.MinValue). It is formatted as "Duration: start to end"
                        // using short dates; otherwise it is empty.
                        this.lblValid.Text = trackDetail.StartDate != null && trackDetail.StartDate != DateTime.MinValue && trackDetail.EndDate != null && trackDetail.EndDate != DateTime.MinValue ?
                                                    String.Format("{0}: {1}", Resource.AppResource.Duration, String.Format("{0:d} {1} {2:d}", trackDetail.StartDate, Resource.AppResource.to, trackDetail.EndDate))
                                                    : String.Empty;

                        // DateTime.MinValue marks a missing enroll date and leaves the label
                        // empty. Otherwise the date is shown in general short format after the
                        // EnrolledIn text.
                        this.lblEnrolled.Text = trackDetail.EnrollDate == DateTime.MinValue ? String.Empty : String.Format("{0} {1:g}", Resource.AppResource.EnrolledIn, trackDetail.EnrollDate);

                        // btnCancel and btnFinish start visible as created in LayTrackEnrolled;
                        // here the detail's flags decide whether each one stays visible.
                        this.btnCancel.IsVisible = trackDetail.AllowCancel;
                        this.btnFinish.IsVisible = trackDetail.AllowClose;
                        break;
                    // Approved and Reproved share the same body, so the same fields are filled,
                    // plus the finalization date and the certificate button.
                    case TrackStatus.Approved:
                    case TrackStatus.Reproved:
                        this.gaugeProgress.GaugeColor = trackDetail.ProgressColor;
                        this.gaugeProgress.Value = trackDetail.Progress * 100;

                        this.gaugeProfit.GaugeColor = trackDetail.ProfitColor;
                        this.gaugeProfit.Value = trackDetail.Profit * 100;

                        this.lblValid.Text = trackDetail.StartDate != null && trackDetail.StartDate != DateTime.MinValue && trackDetail.EndDate != null && trackDetail.EndDate != DateTime.MinValue ?
                                                    String.Format("{0}: {1}", Resource.AppResource.Duration, String.Format("{0:d} {1} {2:d}", trackDetail.StartDate, Resource.AppResource.to, trackDetail.EndDate))
                                                    : String.Empty;

                        this.lblEnrolled.Text = trackDetail.EnrollDate == DateTime.MinValue ? String.Empty : String.Format("{0} {1:g}", Resource.AppResource.EnrolledIn, trackDetail.EnrollDate);
                        // Finalization date follows the same MinValue rule as the enroll date.
                        this.lblFinalization.Text = trackDetail.FinalizationDate == DateTime.MinValue ? String.Empty : String.Format("{0} {1:g}", Resource.AppResource.FinalizedIn, trackDetail.FinalizationDate);

                        // Certificate visibility comes from the track, matching the initial value
                        // set when the button was created.
                        this.btnCertificate.IsVisible = track.AllowCertificate;
                        // Re-enroll is offered only when the server lists the track as Available
                        // again (getTaskTrackAvailable returns non-null) and the page is not a
                        // history view.
                        this.btnEnroll.IsVisible = await this.getTaskTrackAvailable(track.TrackId) != null && !this.isHistoryView;
                        break;
                    // Canceled body: only the re-enroll button's visibility is decided here, by
                    // the same rule as above.
                    case TrackStatus.Canceled:
                        this.btnEnroll.IsVisible = await this.getTaskTrackAvailable(track.TrackId) != null && !this.isHistoryView;
                        break;
                }
            }
            catch (NorroTec.Core.Base.ExceptionBase ex)
            {
                // ExceptionBase carries its own message, which is shown to the user as is.
                await this.DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                // Network failures get the generic connection message; any other exception gets
                // the generic error message.
                await this.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                // Runs on success and on every caught failure, so the loading indicator never
                // stays on after this method.
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Empties layContent (or creates it on the first call) and adds the one view that matches
        /// track.Status, so repeated calls never stack bodies. Each body builder recreates the
        /// controls it owns, so after a call the control fields refer to the new body. Statuses
        /// that are not listed fall through to LayTrackOthersStatus.
        /// </summary>
        protected virtual StackLayout SetLayStatus()
        {
            // The first call comes from Initialize, before layContent is placed in the page; later
            // calls reuse the same instance already in the tree.
            if (this.layContent == null)
                this.layContent = new StackLayout
                {
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Vertical
                };
            else
                this.layContent.Children.Clear();

            switch (this.track.Status)
            {
                // Available shows only the enroll button, with no history toolbar item.
                case TrackStatus.Available:
                    this.layContent.Children.Add(this.LayTrackAvailable());
                    break;
                case TrackStatus.Enrolled:
                    this.layContent.Children.Add(this.LayTrackEnrolled());
                    break;
                case TrackStatus.Approved:
                case TrackStatus.Reproved:
                    this.layContent.Children.Add(this.LayTrackApprovedReproved());
                    break;
                case TrackStatus.Canceled:
                    this.layContent.Children.Add(this.LayTrackCanceled());
                    break;
                default:
                    this.layContent.Children.Add(this.LayTrackOthersStatus());
                    break;
            }

            // Returns the same instance the field holds, for callers that use the result directly.
            return this.layContent;
        }

        /// <summary>
        /// The Available body is a single enroll button with no gauges or labels, so LoadData's
        /// switch has no case for it.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackAvailable()
        {
            this.btnEnroll = new Button
            {
                Text = Resource.AppResource.Enrollement,
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                Margin = new Thickness(20, 20, 20, 20)
            };

            // The handler is attached to this new instance; earlier buttons are discarded along
            // with their old body.
            this.btnEnroll.Clicked += this.btnEnroll_Clicked;

            return this.btnEnroll;
        }

        /// <summary>
        /// Enrolled body: two gauges side by side, the duration and enroll-date labels, and the
        /// finish and cancel buttons. LoadData later fills the values and sets the buttons'
        /// visibility.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackEnrolled()
        {
            // Adds the history toolbar item; the helper's own guard keeps repeated rebuilds from
            // adding a second one.
            this.AddTrackEnrolledHistoryButton();

            StackLayout layContainer = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical
            };

            // New gauge instances replace any from a previous body, so LoadData always writes to
            // the visible ones.
            this.gaugeProgress = new GaugeView(100)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 120,
                Name = Resource.AppResource.Progress,
            };

            this.gaugeProfit = new GaugeView(100)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 120,
                Name = Resource.AppResource.Profit,
            };

            StackLayout layGauge = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10),
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                        this.gaugeProgress,
                        this.gaugeProfit
                }
            };

            layContainer.Children.Add(layGauge);

            // Text is set by LoadData; until then the label is empty.
            this.lblValid = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            this.lblEnrolled = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            StackLayout lay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10),
                Children =
                {
                        this.lblValid,
                        this.lblEnrolled,
                }
            };

            layContainer.Children.Add(lay);

            // Starts visible; LoadData hides it when the detail's AllowClose is false.
            this.btnFinish = new Button
            {
                Text = Resource.AppResource.TrackEnrollFinish,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
            };

            this.btnFinish.Clicked += this.btnFinish_Clicked;

            // Starts visible; LoadData hides it when the detail's AllowCancel is false.
            this.btnCancel = new Button
            {
                Text = Resource.AppResource.TrackEnrollCancel,
                BackgroundColor = Color.OrangeRed,
                TextColor = Color.White,
            };

            this.btnCancel.Clicked += this.btnCancel_Clicked;

            StackLayout layBtn = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    this.btnFinish,
                    this.btnCancel
                }
            };

            layContainer.Children.Add(layBtn);

            return layContainer;
        }

        /// <summary>
        /// Approved/Reproved body: the same gauges and labels as the Enrolled body plus a
        /// finalization date, with the certificate and re-enroll buttons in place of finish and
        /// cancel.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackApprovedReproved()
        {
            this.AddTrackEnrolledHistoryButton();

            StackLayout layContainer = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical
            };

            this.gaugeProgress = new GaugeView(100)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 120,
                Name = Resource.AppResource.Progress,
            };

            this.gaugeProfit = new GaugeView(100)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 120,
                Name = Resource.AppResource.Profit,
            };

            StackLayout layGauge = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10),
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                        this.gaugeProgress,
                        this.gaugeProfit
                }
            };

            layContainer.Children.Add(layGauge);

            this.lblValid = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            this.lblEnrolled = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            // Only this body creates lblFinalization, which LoadData fills only for Approved and
            // Reproved.
            this.lblFinalization = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            StackLayout lay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10),
                Children =
                {
                        this.lblValid,
                        this.lblEnrolled,
                        this.lblFinalization
                }
            };

            layContainer.Children.Add(lay);

            // Initial visibility comes from the track's AllowCertificate; LoadData sets it again
            // from the same value.
            this.btnCertificate = new Button
            {
                Text = Resource.AppResource.Certificate,
                BackgroundColor = Color.FromHex("#daa520"),
                TextColor = Color.FromHex("#323232"),
                IsVisible = this.track.AllowCertificate
            };

            this.btnCertificate.Clicked += this.btnCertificate_Clicked;

            // Hidden until LoadData confirms that the track is available again and that this is
            // not a history view.
            this.btnEnroll = new Button
            {
                Text = Resource.AppResource.NewEnroll,
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                IsVisible = false
            };

            this.btnEnroll.Clicked += this.btnEnroll_Clicked;

            StackLayout layBtn = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    this.btnCertificate,
                    this.btnEnroll
                }
            };

            layContainer.Children.Add(layBtn);

            return layContainer;
        }

        /// <summary>
        /// Canceled body: the track's StatusHelper text and a hidden re-enroll button that LoadData
        /// may reveal.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackCanceled()
        {
            this.AddTrackEnrolledHistoryButton();

            StackLayout layout = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = track.StatusHelper
                    }
                }
            };

            // Same hidden start and same reveal rule as the re-enroll button in the
            // Approved/Reproved body.
            this.btnEnroll = new Button
            {
                Text = Resource.AppResource.NewEnroll,
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                Margin = new Thickness(20),
                IsVisible = false
            };

            this.btnEnroll.Clicked += this.btnEnroll_Clicked;

            layout.Children.Add(this.btnEnroll);

            return layout;
        }

        /// <summary>
        /// Fallback body for any status without its own case: just the StatusHelper text centred.
        /// It has no buttons.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackOthersStatus()
        {
            this.AddTrackEnrolledHistoryButton();

            return new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = track.StatusHelper
            };
        }

        /// <summary>
        /// Adds a toolbar item that opens this track's enrollment history. It is added only when
        /// the TrackHistory functionality is enabled, the toolbar is still empty, and the page is
        /// not a history view.
        /// </summary>
        protected virtual void AddTrackEnrolledHistoryButton()
        {
            // The Count == 0 check keeps the item from being added again when SetLayStatus
            // rebuilds the body after a status change. It also means nothing is added once any
            // toolbar item exists.
            if (Functionality.ValidateFunctionality(TypeFunctionality.TrackHistory) && this.ToolbarItems.Count == 0 && !this.isHistoryView)
            {
                // Chooses the light or dark icon to match the navigation bar colour setting.
                this.ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_history_light.png" : "ic_action_history_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        // The history page is created from the track held at tap time, which may
                        // have been replaced by an earlier status change.
                        await this.Navigation.PushAsync(ListTrackEnrolledHistoryPage.GetInstance(track));
                    })
                });
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Asks for confirmation, then enrolls. An empty or null response means success; any other
        /// text is shown to the user as the server's message. On success it reloads the track and
        /// opens its item list. Failures are reported through the same three catch branches as
        /// LoadData.
        /// </summary>
        protected virtual async void btnEnroll_Clicked(System.Object sender, System.EventArgs e)
        {
            this.IsLoading = true;

            try
            {
                // Answering No ends the handler without calling the server; finally still clears
                // IsLoading.
                var result = await this.DisplayAlert(Resource.AppResource.Enrollement, Resource.AppResource.TrackEnrollConfirm, Resource.AppResource.Yes, Resource.AppResource.No);
                if (result)
                {
                    var response = await this.getTaskTrackEnroll();
                    if (string.IsNullOrEmpty(response))
                    {
                        // Sets the static TrackCommom.Refresh flag after any successful change, so
                        // code outside this page can see that tracks changed.
                        TrackCommom.Refresh = true;

                        // For a new enrollment no enroll date is known yet, so the item is looked
                        // up with null ticks.
                        var trackItem = await this.getTaskTrackItem(this.track.TrackId, null);
                        if (trackItem == null)
                        {
                            // Fallback: takes the first track the list request returns for this
                            // id, across the History, Enrolled and Available statuses. If that
                            // list is empty, a final item lookup with null ticks is tried.
                            var list = await this.getTaskTrack(this.track.TrackId);
                            trackItem = list != null && list.Count > 0 ? list[0] : await this.getTaskTrackItem(this.track.TrackId, null);
                        }

                        if (trackItem != null)
                        {
                            // Replacing the track before SetLayStatus makes the body follow the
                            // new status, e.g. Available becomes the Enrolled body with gauges and
                            // buttons.
                            this.track = trackItem;
                            this.SetLayStatus();
                            // LoadData is not awaited, so the alert below appears while the detail
                            // request may still be running.
                            this.LoadData(null);

                            await this.DisplayAlert(Resource.AppResource.Track, Resource.AppResource.TrackEnrollSuccess, Resource.AppResource.OK);

                            // After the success alert, the item list of the new enrollment is
                            // opened.
                            await this.Content.Navigation.PushAsync(ListTrackItemPage.GetInstance(track, track.TrackName), true);
                        }
                        else
                            await this.DisplayAlert(Resource.AppResource.Warning, Resource.AppResource.TrackElementOpenFail, Resource.AppResource.OK);
                    }
                    else
                        await this.DisplayAlert(Resource.AppResource.Track, response, Resource.AppResource.OK);
                }
            }
            catch (NorroTec.Core.Base.ExceptionBase ex)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then cancels the current enrollment, identified by track id and
        /// enroll date. On success it re-fetches the track and rebuilds the body and data; a
        /// non-empty response is shown as a message.
        /// </summary>
        protected virtual async void btnCancel_Clicked(System.Object sender, System.EventArgs e)
        {
            this.IsLoading = true;

            try
            {
                var result = await this.DisplayAlert(Resource.AppResource.TrackEnrollCancel, Resource.AppResource.TrackEnrollCancelConfirm, Resource.AppResource.Yes, Resource.AppResource.No);
                if (result)
                {
                    var response = await this.getTaskTrackCancel();
                    if (string.IsNullOrEmpty(response))
                    {
                        TrackCommom.Refresh = true;

                        // Looks up the same enrollment by its enroll date ticks so that the
                        // cancelled record is returned, not another enrollment of the track.
                        var trackItem = await this.getTaskTrackItem(this.track.TrackId, this.track.EnrollDate.Ticks);
                        if (trackItem == null)
                        {
                            var list = await this.getTaskTrack(this.track.TrackId);
                            // Same fallback chain as in enrollment: first item of the list,
                            // otherwise an item lookup with null ticks.
                            trackItem = list != null && list.Count > 0 ? list[0] : await this.getTaskTrackItem(this.track.TrackId, null);
                        }

                        if (trackItem != null)
                        {
                            // The new status, typically Canceled, selects the matching body before
                            // LoadData fills it.
                            this.track = trackItem;
                            this.SetLayStatus();
                            this.LoadData(null);
                        }
                        else
                            await this.DisplayAlert(Resource.AppResource.Warning, Resource.AppResource.TrackElementOpenFail, Resource.AppResource.OK);
                    }
                    else
                        await this.DisplayAlert(Resource.AppResource.Track, response, Resource.AppResource.OK);
                }
            }
            catch (NorroTec.Core.Base.ExceptionBase ex)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then finishes the current enrollment through getTaskTrackClose.
        /// The rest matches cancellation: on success it re-fetches by enroll date ticks with the
        /// same fallbacks, then rebuilds the body and reloads.
        /// </summary>
        protected virtual async void btnFinish_Clicked(System.Object sender, System.EventArgs e)
        {
            this.IsLoading = true;

            try
            {
                var result = await this.DisplayAlert(Resource.AppResource.TrackEnrollFinish, Resource.AppResource.TrackEnrollFinishConfirm, Resource.AppResource.Yes, Resource.AppResource.No);
                if (result)
                {
                    var response = await this.getTaskTrackClose();
                    if (string.IsNullOrEmpty(response))
                    {
                        TrackCommom.Refresh = true;

                        // Uses the enroll date ticks so that the finished enrollment itself is
                        // fetched back.
                        var trackItem = await this.getTaskTrackItem(this.track.TrackId, this.track.EnrollDate.Ticks);
                        if (trackItem == null)
                        {
                            var list = await this.getTaskTrack(this.track.TrackId);
                            trackItem = list != null && list.Count > 0 ? list[0] : await this.getTaskTrackItem(this.track.TrackId, null);
                        }

                        if (trackItem != null)
                        {
                            this.track = trackItem;
                            this.SetLayStatus();
                            this.LoadData(null);
                        }
                        else
                            await this.DisplayAlert(Resource.AppResource.Warning, Resource.AppResource.TrackElementOpenFail, Resource.AppResource.OK);
                    }
                    else
                        await this.DisplayAlert(Resource.AppResource.Track, response, Resource.AppResource.OK);
                }
            }
            catch (NorroTec.Core.Base.ExceptionBase ex)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await this.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Opens the certificate in a web page and adds a share button to that page, which
        /// downloads the certificate as a PDF and passes it to the platform share sheet. Nothing
        /// happens when the track does not allow a certificate.
        /// </summary>
        private async void btnCertificate_Clicked(System.Object sender, System.EventArgs e)
        {
            if (this.track.AllowCertificate)
            {
                // Built from the server instance (second argument true), a slash, and the track's
                // relative certificate view path.
                string url = Utility.GetServerInstance(this.getServer(), true) + "/" + this.track.UrlCertificateView;

                var webPage = WebPage.GetInstance(url, null, this.track.TrackName, true, true);
                // Passed to TrackAppPage with the same id and enroll-date key format as the first
                // constructor, under a certificate-viewer name.
                this.TrackAppPage("TrackCertificateViewer", String.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");

                // The share item belongs to the web page, so its loading indicator is the web
                // page's, while alerts are raised on this page.
                webPage.ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_share_light.png" : "ic_action_share_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        // Without storage permission the tap does nothing and shows no message.
                        var permissionResult = await Helpers.Permissions.GetPermissionAsync(Permission.Storage);
                        if (permissionResult)
                        {
                            webPage.IsLoading = true;

                            try
                            {
                                HttpClient client = new HttpClient();
                                // Sends the session ticket in the Authorization header with a
                                // custom scheme, the same ticket every ApiTrack call in this page
                                // uses.
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ValberioToken", new DataAuthentication().GetAuthentication().Ticket);
                                // TimeSpan(0, 30, 0) is 30 minutes, long enough for a large file
                                // download.
                                client.Timeout = new TimeSpan(0, 30, 0);

                                // File name is the localized Certificate text, " - ", the track
                                // name and ".pdf", placed in the app's cache directory.
                                var fileName = Resource.AppResource.Certificate + " - " + track.TrackName + ".pdf";
                                var file = Path.Combine(FileSystem.CacheDirectory, fileName);

                                // Deletes any earlier copy first so that a stale file is never
                                // shared.
                                if (File.Exists(file))
                                    File.Delete(file);

                                // The download path is the track's certificate download URL,
                                // joined to the server instance the same way as the view URL.
                                using (HttpResponseMessage response = await client.GetAsync(Utility.GetServerInstance(this.getServer(), true) + "/" + this.track.UrlCertificateDownload))
                                {
                                    // Only a successful response body is written as the PDF.
                                    response.EnsureSuccessStatusCode();
                                    // The whole response body is read into memory and then written
                                    // to the cache file in one call.
                                    byte[] FileNameXLS = await response.Content.ReadAsByteArrayAsync();
                                    await File.WriteAllBytesAsync(file, FileNameXLS);
                                }

                                // Opens the platform share dialog for the saved file, titled with
                                // the track name.
                                await Share.RequestAsync(new ShareFileRequest
                                {
                                    Title = track.TrackName,
                                    File = new ShareFile(file)
                                });

                                // Reaches TrackAppPage only after the share request returns
                                // without throwing.
                                this.TrackAppPage("TrackCertificateDownload", String.Join(",", track.TrackId, track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")), "TrackId,EnrollDate");
                            }
                            catch (NorroTec.Core.Base.ExceptionBase ex)
                            {
                                await this.DisplayAlert(Resource.AppResource.Connection, ex.Message, Resource.AppResource.OK);
                            }
                            catch (System.Net.WebException)
                            {
                                await this.DisplayAlert(Resource.AppResource.Connection, Resource.AppResource.ConnectionError, Resource.AppResource.OK);
                            }
                            catch (Exception ex)
                            {
                                // Unexpected errors are also written to the console before the
                                // generic alert is shown.
                                System.Console.WriteLine(ex);
                                await this.DisplayAlert(Resource.AppResource.Error, Resource.AppResource.ErrorGenericMessage, Resource.AppResource.OK);
                            }
                            finally
                            {
                                // Clears the web page's indicator whatever the outcome.
                                webPage.IsLoading = false;
                            }
                        }
                    })
                });

                // The share item is added before the page is pushed, so it is present from the
                // first display.
                await this.Navigation.PushAsync(webPage, true);
            }
        }

        #endregion

        #region Page Event

        /// <summary>
        /// Reloads every time the page becomes visible, including on return from pages pushed from
        /// here, so status changes made elsewhere are fetched again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Passes the detail from the second constructor, or null; LoadData fetches a fresh
            // detail either way.
            this.LoadData(this.trackDetail);
        }

        #endregion

        #region Action

        /// <summary>
        /// Each helper below runs one blocking ApiTrack call on a thread-pool task so that the UI
        /// thread stays free. Each creates a new ApiTrack for the current server and reads the
        /// session ticket at call time.
        /// </summary>
        protected virtual async Task<TrackDetail> getTaskData() => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            // The detail is identified by track id and enroll date, so each enrollment of the same
            // track has its own detail.
            return api.GetTrackDetail(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate);
        });

        /// <summary>
        /// Lists tracks with this id in the History, Enrolled or Available statuses; callers use
        /// the first element as a fallback.
        /// </summary>
        protected virtual async Task<List<Track>> getTaskTrack(Int32 trackId) => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            return api.GetListTrack(new DataAuthentication().GetAuthentication().Ticket, trackId, null, new TrackStatus[] { TrackStatus.History, TrackStatus.Enrolled, TrackStatus.Available }, 0, 1);
        });

        /// <summary>
        /// Returns the first Available track with this id, or null when the list is empty; LoadData
        /// uses null to keep the re-enroll button hidden.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackAvailable(Int32 trackId) => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            return api.GetListTrack(new DataAuthentication().GetAuthentication().Ticket, trackId, null, new TrackStatus[] { TrackStatus.Available }, 0, 1).FirstOrDefault();
        });

        /// <summary>
        /// A null enrollDateTicks asks for the track without a specific enrollment; callers pass
        /// ticks to get back one particular enrollment.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackItem(Int32 trackId, long? enrollDateTicks) => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            return api.GetTrackItem(new DataAuthentication().GetAuthentication().Ticket, enrollDateTicks, trackId);
        });

        /// <summary>
        /// The returned string is empty or null on success and otherwise holds a message for the
        /// user.
        /// </summary>
        protected virtual async Task<String> getTaskTrackEnroll() => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            // With the SubTrack functionality enabled, the parent id (0 when there is no
            // trackMain) is sent together with the track id; otherwise only the track id is sent.
            return Functionality.ValidateFunctionality(TypeFunctionality.SubTrack) ?
                api.TrackEnroll(new DataAuthentication().GetAuthentication().Ticket, this.trackMain == null ? 0 : this.trackMain.TrackId, this.track.TrackId) :
                api.TrackEnroll(new DataAuthentication().GetAuthentication().Ticket, this.track.TrackId);
        });

        /// <summary>
        /// Cancels the enrollment identified by the track's id and enroll date; the same
        /// empty-means-success rule applies to the result.
        /// </summary>
        protected virtual async Task<String> getTaskTrackCancel() => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            return api.TrackCancel(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate);
        });

        /// <summary>
        /// Finishes the enrollment identified by the track's id and enroll date, with the same rule
        /// for the returned string.
        /// </summary>
        protected virtual async Task<String> getTaskTrackClose() => await Task.Factory.StartNew(() =>
        {
            ApiTrack api = new ApiTrack(this.getServer());
            return api.TrackClose(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate);
        });

        #endregion

    }
}
