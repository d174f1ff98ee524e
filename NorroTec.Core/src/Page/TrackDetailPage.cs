/*
 * Shows one track's detail page: a header in the navigation bar colors, a colored status line, and
 * a section that depends on the track's status, with enroll, cancel, finish, certificate and
 * history actions. A GetInstance overload picks a constructor, which stores track, trackMain and
 * trackDetail, then runs PreInit and Initialize. Initialize builds the fixed header and calls
 * SetLayStatus, which picks one Lay* method by track.Status; that method creates the status
 * widgets and assigns them to fields. OnAppearing then calls LoadData, which fetches the detail
 * from the server and fills only the fields that layout created. Each action handler calls the
 * server through a background task, looks the track up again, swaps track, and reruns SetLayStatus
 * before LoadData so the widgets match the new status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Subclasses can override the virtual build, handler and task methods. The status widgets are
    /// shared fields that every layout rebuild reassigns, so an override must create the same
    /// fields that LoadData reads for that status.
    /// </summary>
    public class TrackDetailPage : ContentPageBase
    {
        #region Get Instance

        /// <summary>
        /// Each overload passes ictrl the same CustomType key that marks its constructor's
        /// IoCConstructor attribute, along with the same arguments in the same order, so a key, its
        /// constructor and its parameter list must change together.
        /// </summary>
        private static InstancesController<TrackDetailPage> ictrl = new InstancesController<TrackDetailPage>();

        /// <summary>
        /// Returns a customized subclass when one is registered; otherwise it builds this page
        /// directly. The same pattern is used by every GetInstance overload.
        /// </summary>
        public static TrackDetailPage GetInstance(Track track, bool isHistoryView = false)
        {
            if (!ictrl.HasCustom())
            {
                return new TrackDetailPage(track, isHistoryView);
            }

            // The arguments go to the controller in the same order as the constructor's
            // parameters, so a subclass constructor must keep that signature.
            return ictrl.GetInstance(CustomType.NEW, track, isHistoryView);
        }

        /// <summary>
        /// track must not be null. Initialize reads track.Status through SetLayStatus, and the
        /// logging call reads TrackId and EnrollDate, so a null track throws during construction.
        /// </summary>
        [IoCConstructor(CustomType.NEW)]
        protected TrackDetailPage(Track track, bool isHistoryView = false)
        {
            this.track = track;
            // isHistoryView is left false for this overload, so enroll and history actions stay
            // available.
            this.trackMain = null;
            this.trackDetail = null;
            // isHistoryView is set only in this constructor. The other two overloads leave it at
            // its default of false.
            this.isHistoryView = isHistoryView;

            // PreInit and Initialize are virtual and run inside the constructor, so an override
            // runs before the subclass's own constructor body and cannot rely on fields that body
            // assigns.
            PreInit();
            Initialize();

            // The enroll date is formatted to milliseconds so that separate enrollments of the
            // same track are logged as distinct page views.
            TrackAppPage("TrackDetailPage", $"{track.TrackId},{track.EnrollDate.ToString("yyyy-MM-dd HH:mm:ss.fff")}", "TrackId,EnrollDate", false, false);
        }

        /// <summary>
        /// Overload for a caller that already has a TrackDetail. It is stored in trackDetail and
        /// handed to LoadData on each OnAppearing.
        /// </summary>
        public static TrackDetailPage GetInstance(Track track, TrackDetail trackDetail)
        {
            if (!ictrl.HasCustom())
            {
                return new TrackDetailPage(track, trackDetail);
            }

            return ictrl.GetInstance(CustomType.NEW_01, track, trackDetail);
        }

        [IoCConstructor(CustomType.NEW_01)]
        protected TrackDetailPage(Track track, TrackDetail trackDetail)
        {
            this.track = track;
            this.trackMain = null;
            this.trackDetail = trackDetail;

            PreInit();
            Initialize();

            // Unlike the first overload, this view is logged by track id only, without the enroll
            // date.
            TrackAppPage("TrackDetailPage", track.TrackId, "trackId", false, false);
        }

        /// <summary>
        /// Overload for a track opened under a parent track. trackMain is kept so that enrolling
        /// with SubTrack enabled can send the parent's id.
        /// </summary>
        public static TrackDetailPage GetInstance(Track trackMain, Track track)
        {
            if (!ictrl.HasCustom())
            {
                return new TrackDetailPage(trackMain, track);
            }

            return ictrl.GetInstance(CustomType.NEW_02, trackMain, track);
        }

        [IoCConstructor(CustomType.NEW_02)]
        protected TrackDetailPage(Track trackMain, Track track)
        {
            this.track = track;
            this.trackMain = trackMain;
            this.trackDetail = null;

            PreInit();
            Initialize();

            TrackAppPage("TrackDetailPage", track.TrackId, "trackId", false, false);
        }

        /// <summary>
        /// BackHome is false, so MainPage.OnBackButtonPressed falls through to the normal pop
        /// instead of opening a fresh home page.
        /// </summary>
        protected virtual void PreInit()
        {
            this.BackHome = false;
            this.Title = AppResource.Detail;
            // IconNamePage returns a string, and the cast goes through Xamarin.Forms'
            // string-to-FileImageSource conversion.
            this.Icon = (FileImageSource)IconNamePage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// track is reassigned after a successful enroll, cancel or finish. Handlers and lambdas
        /// read this field at run time, so they use the refreshed track rather than the one passed
        /// to the constructor.
        /// </summary>
        public Track track;
        public Track trackMain;
        /// <summary>
        /// trackDetail is only what the constructor received. LoadData's fresh fetch goes into its
        /// own parameter and never updates this field.
        /// </summary>
        public TrackDetail trackDetail;

        /// <summary>
        /// Container made on the first SetLayStatus call and added once to layMain. Later rebuilds
        /// only swap its children, so this reference must never be replaced.
        /// </summary>
        private StackLayout layContent;

        private CachedImage imgIcon;
        private LabelCustom lblCategory;
        private LabelCustom lblName;
        /// <summary>
        /// Text and color come from track.StatusDescription and track.StatusColor in LoadData, not
        /// from the fetched detail.
        /// </summary>
        private Label lblStatus;

        /// <summary>
        /// These labels and gauges exist only when the Enrolled or Approved/Reproved layout has
        /// built them. They stay null for other statuses and are replaced on every rebuild.
        /// </summary>
        private Label lblValid;
        private Label lblEnrolled;
        private Label lblFinalization;
        private GaugeView gaugeProgress;
        private GaugeView gaugeProfit;

        /// <summary>
        /// btnEnroll is built by the Available, Approved/Reproved and Canceled layouts. btnCancel
        /// and btnFinish are built only for Enrolled, and btnCertificate only for
        /// Approved/Reproved. Each rebuild makes new buttons, so their Clicked handlers are
        /// attached once per button object.
        /// </summary>
        private Button btnEnroll;
        private Button btnCancel;
        private Button btnFinish;
        private Button btnCertificate;

        /// <summary>
        /// When true, the history toolbar button is not added and re-enrollment is never offered.
        /// </summary>
        private bool isHistoryView;

        public static string TitlePage
        {
            get { return AppResource.Track; }
        }
        /// <summary>
        /// The navigation bar icon is picked by Utility from a light/dark pair. IconNamePage is the
        /// only one of these four used on this page.
        /// </summary>
        public static string IconNamePage
        {
            get { return Utility.GetResourceNavigationBar("ic_track_light.png", "ic_track_dark.png"); }
        }
        public static string IconNameMenu
        {
            get { return "ic_track_light.png"; }
        }
        public static string IconNameHome
        {
            get { return Utility.GetResourceHome("ic_track_light.png", "ic_track_dark.png"); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds the static skeleton only: the header, the status label and the status section,
        /// nested in a grid inside a scroll view. The widgets stay empty until LoadData runs from
        /// OnAppearing.
        /// </summary>
        protected virtual void Initialize()
        {
            // The customization is read once, so the header background and text colors match the
            // navigation bar. A later change to the customization is not reflected until the page
            // is rebuilt.
            Customization c = CustomizationApp.GetCustomization();

            #region Header

            #region Icon

            // The bundled track icon shows both while the remote icon loads and if it fails.
            // DownsampleToViewSize decodes the image at the view's size rather than its full
            // resolution.
            this.imgIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 60,
                WidthRequest = 60,
                LoadingPlaceholder = "ic_track_light.png",
                ErrorPlaceholder = "ic_track_light.png",
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill,
                Transformations = new List<FFImageLoading.Work.ITransformation>
                {
                    new RoundedTransformation() { Radius = 60 }
                }
            };

            #endregion

            #region Name

            // The name can wrap to two lines before it is cut, while the category above it is kept
            // to one.
            lblName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                TextColor = c.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                MaxLines = 2,
            };

            #endregion

            #region Category

            lblCategory = new LabelCustom
            {
                TextColor = c.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1
            };

            #endregion

            #region Layout Info

            StackLayout layInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(ValuesProvider.ValueTen, ValuesProvider.ValueZero, ValuesProvider.ValueZero,
                    ValuesProvider.ValueFive),
                Spacing = ValuesProvider.ValueZero,
                Orientation = StackOrientation.Vertical,
                Children = { lblCategory, lblName },
            };

            #endregion

            #region Layout Arrow

            // The chevron is a FontAwesome glyph drawn as text, so it takes the navigation bar
            // text color like the other header labels.
            Label lblArrow = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = FontAwesome.GetAwesomeFont(),
                Text = FontAwesome.FAChevronRight,
                TextColor = c.NavigationBarTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // The arrow column has a fixed minimum and requested width, so its tap target keeps
            // the same size however long the track name is.
            StackLayout layArrow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = ValuesProvider.ValueSixty,
                WidthRequest = ValuesProvider.ValueSixty,
                Children = { lblArrow }
            };

            TapGestureRecognizer evtlayArrowTapped = new TapGestureRecognizer
            {
                NumberOfTapsRequired = ValuesProvider.ValueOne
            };
            evtlayArrowTapped.Tapped += async (sender, e) =>
            {
                // The brief opacity dip gives tap feedback before navigating to the track's items.
                layArrow.Opacity = 0.5;
                await Task.Delay(50);
                layArrow.Opacity = 1;

                // this.track is read when the tap happens, so after a re-enroll the arrow opens
                // the items of the refreshed track.
                await Content.Navigation.PushAsync(
                    ListTrackItemPage.GetInstance(this.track, this.track.TrackName),
                    true);
            };
            layArrow.GestureRecognizers.Add(evtlayArrowTapped);

            #endregion

            #region Layout Header

            // The right padding is zero so the fixed-width arrow column reaches the screen edge,
            // while the icon side keeps its padding.
            StackLayout layHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(
                    ValuesProvider.ValueFifteen,
                    ValuesProvider.ValueFifteen,
                    ValuesProvider.ValueZero,
                    ValuesProvider.ValueFifteen),
                Spacing = ValuesProvider.ValueZero,
                BackgroundColor = c.NavigationBarBackgroundColor,
                Children = { imgIcon, layInfo, layArrow }
            };

            #endregion

            #endregion

            #region Status

            lblStatus = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(ValuesProvider.ValueTen, ValuesProvider.ValueEighteen, ValuesProvider.ValueTen, ValuesProvider.ValueFive),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            // SetLayStatus must run before layMain is built: it creates layContent, which would
            // otherwise still be null when added as a child.
            SetLayStatus();

            #endregion

            #region Layout Main

            // The bottom padding leaves extra room under the last buttons when the page is
            // scrolled to the end.
            StackLayout layMain = new StackLayout
            {
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(ValuesProvider.ValueZero, ValuesProvider.ValueZero, ValuesProvider.ValueZero, ValuesProvider.ValueSixty),
                Children = { layHeader, lblStatus, layContent }
            };

            #endregion

            #region Principal

            Grid gridPrincipal = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { layMain }
            };

            ScrollView scrlPrincipal = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = gridPrincipal
            };

            #endregion

            // createLayout from ContentPageBase receives the scroll view as the page's root
            // content.
            this.createLayout(scrlPrincipal);
        }

        /// <summary>
        /// async void, so callers cannot await it, and every exception is caught here and shown as
        /// an alert. It sets IsLoading for the whole run, fills the header from track, fetches the
        /// detail, and then updates only the widgets the current status layout created.
        /// </summary>
        protected virtual async void LoadData(TrackDetail trackDetail)
        {
            IsLoading = true;

            try
            {
                // The icon fetch is posted to the main thread and not awaited, so it finishes
                // independently of the rest of this method; a failed or null lookup falls back to
                // the bundled placeholder image.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The icon URL is built from the stored server address and the track id. The
                    // query values are passed exactly as written.
                    ImageSource imgSrc = await ImageUtility.SourceAsync(
                        $"{Utility.GetServerInstance(new DataServer().GetServer(), false, true)}/Web/Lms/Track/GetIcon.ashx?i={this.track.TrackId}&t=2");
                    imgIcon.Source = imgSrc ?? "ic_track_light.png";
                });

                // These header values come from the track object, so after an action they show the
                // re-fetched track, not the detail.
                lblName.Text = track.TrackName;
                lblCategory.Text = track.CategoryName;
                lblStatus.Text = track.StatusDescription;
                lblStatus.TextColor = track.StatusColor;
                // The trackDetail argument is always overwritten by a fresh server fetch, so the
                // value passed in from OnAppearing or the button handlers is never used for
                // display.
                trackDetail = await this.getTaskData();

                // Status-specific widgets were built by SetLayStatus for the current track.Status,
                // so each case touches only the fields its layout created; e.g. gaugeProgress
                // exists only for Enrolled, Approved and Reproved, and the statuses that build no
                // gauges or labels fall through without touching them.
                switch (track.Status)
                {
                    // Cancel and finish buttons are shown only if the fetched detail allows them.
                    // Both buttons were created visible, so until the fetch returns they are both
                    // on screen.
                    case TrackStatus.Enrolled:
                        gaugeProgress.GaugeColor = trackDetail.ProgressColor;
                        // Progress and Profit are scaled by 100 because the gauges are built with
                        // a maximum of ValueOneHundred; a Progress of 0.45 shows as 45 on the
                        // gauge.
                        gaugeProgress.Value = trackDetail.Progress * 100;
                        gaugeProfit.GaugeColor = trackDetail.ProfitColor;
                        gaugeProfit.Value = trackDetail.Profit * 100;
                        // The duration line appears only when both dates are set;
                        // DateTime.MinValue is treated as "no date", so if either end is missing
                        // the label is left empty rather than showing a partial range.
                        lblValid.Text = ((trackDetail.StartDate != null && trackDetail.StartDate != DateTime.MinValue) && (trackDetail.EndDate != null && trackDetail.EndDate != DateTime.MinValue)) ? $"{AppResource.Duration}: {$"{trackDetail.StartDate:d} {AppResource.to} {trackDetail.EndDate:d}"}" : string.Empty;
                        // An EnrollDate of DateTime.MinValue counts as unset and leaves the label
                        // empty. Otherwise the date is shown in the general short format, for
                        // example "EnrolledIn 03/05/2024 14:30" depending on the culture.
                        lblEnrolled.Text = trackDetail.EnrollDate == DateTime.MinValue ? string.Empty : $"{AppResource.EnrolledIn} {trackDetail.EnrollDate:g}";
                        btnCancel.IsVisible = trackDetail.AllowCancel;
                        btnFinish.IsVisible = trackDetail.AllowClose;
                        break;
                    // Approved and Reproved share the same widgets, and add a finalization date
                    // and the certificate and re-enroll buttons on top of the Enrolled set.
                    case TrackStatus.Approved:
                    case TrackStatus.Reproved:
                        gaugeProgress.GaugeColor = trackDetail.ProgressColor;
                        gaugeProgress.Value = trackDetail.Progress * 100;
                        gaugeProfit.GaugeColor = trackDetail.ProfitColor;
                        gaugeProfit.Value = trackDetail.Profit * 100;
                        lblValid.Text = ((trackDetail.StartDate != null && trackDetail.StartDate != DateTime.MinValue) && (trackDetail.EndDate != null && trackDetail.EndDate != DateTime.MinValue)) ? $"{AppResource.Duration}: {$"{trackDetail.StartDate:d} {AppResource.to} {trackDetail.EndDate:d}"}" : string.Empty;
                        lblEnrolled.Text = trackDetail.EnrollDate == DateTime.MinValue ? string.Empty : $"{AppResource.EnrolledIn} {trackDetail.EnrollDate:g}";
                        lblFinalization.Text = (trackDetail.FinalizationDate == DateTime.MinValue) ? string.Empty : $"{AppResource.FinalizedIn} {trackDetail.FinalizationDate:g}";
                        // Certificate visibility is applied again from the track, which may have
                        // been re-fetched since the button was built.
                        btnCertificate.IsVisible = track.AllowCertificate;
                        // Re-enrollment is offered only when the server still lists this track as
                        // Available, and never in history view, where the page is read-only.
                        btnEnroll.IsVisible = (await this.getTaskTrackAvailable(track.TrackId) != null) && (!isHistoryView);
                        break;
                    // These statuses show only the helper text from LayTrackOthersStatus, so there
                    // is nothing in the fetched detail to apply.
                    case TrackStatus.Available:
                    case TrackStatus.AwaitingApproval:
                    case TrackStatus.WaitingServiceReopen:
                    case TrackStatus.WaitingServiceCreateNew:
                        break;
                    // For a canceled track only the re-enroll button depends on the server. It
                    // needs one extra request to check that the track is still available.
                    case TrackStatus.Canceled:
                        btnEnroll.IsVisible = (await this.getTaskTrackAvailable(track.TrackId) != null) && (!isHistoryView);
                        break;
                    default:
                        break;
                }
            }
            catch (ExceptionBase ex)
            {
                // The catch blocks go from specific to general. A catch for Exception placed
                // before the others would make them unreachable, which C# rejects at compile time.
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
                // Cleared in finally, so the loading state ends even after an error alert or an
                // early exception.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Rebuilds the status section for the current track.Status. It is called from Initialize
        /// and again after each successful action, always after track has been replaced.
        /// </summary>
        protected virtual StackLayout SetLayStatus()
        {
            // layContent is created only on the first call and cleared afterwards. The instance
            // placed in layMain must stay the same object, so that rebuilding the status area
            // after enroll, cancel or finish updates what is already on screen.
            if (layContent == null)
            {
                this.layContent = new StackLayout
                {
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Vertical,
                };
            }
            else
            {
                layContent.Children.Clear();
            }

            // Each case calls the single layout method that creates the widget fields LoadData
            // later reads for that status. The default case covers AwaitingApproval, the two
            // Waiting statuses and any other value, and shows only helper text.
            switch (track.Status)
            {
                case TrackStatus.Available:
                    layContent.Children.Add(LayTrackAvailable());
                    break;
                case TrackStatus.Enrolled:
                    layContent.Children.Add(LayTrackEnrolled());
                    break;
                case TrackStatus.Approved:
                case TrackStatus.Reproved:
                    layContent.Children.Add(LayTrackApprovedReproved());
                    break;
                case TrackStatus.Canceled:
                    layContent.Children.Add(LayTrackCanceled());
                    break;
                default:
                    layContent.Children.Add(LayTrackOthersStatus());
                    break;
            }

            return layContent;
        }

        /// <summary>
        /// The Available layout is just an enroll button. Unlike the other layouts it does not call
        /// AddTrackEnrolledHistoryButton.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackAvailable()
        {
            this.btnEnroll = new Button
            {
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                Margin = new Thickness(ValuesProvider.ValueTwenty),
                Text = AppResource.Enrollement
            };
            this.btnEnroll.Clicked += btnEnroll_Clicked;

            return this.btnEnroll;
        }

        /// <summary>
        /// Builds gauges, validity and enrollment labels, and the finish and cancel buttons.
        /// LoadData fills the values and sets the two buttons' visibility afterwards.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackEnrolled()
        {
            // The toolbar button is checked before the content is built. Once added it stays when
            // the status later changes, because no rebuild removes toolbar items.
            this.AddTrackEnrolledHistoryButton();

            // This local layContent shadows the field; it is the inner view placed inside the
            // field's container, not a replacement for it.
            StackLayout layContent = new StackLayout
            {
                Margin = new Thickness(ValuesProvider.ValueZero),
                Orientation = StackOrientation.Vertical,
            };

            // The gauge is made with ValueOneHundred as its constructor argument, and its height
            // is that value plus 20. LoadData scales fractions by 100 to fit this gauge.
            this.gaugeProgress = new GaugeView(ValuesProvider.ValueOneHundred)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ValuesProvider.ValueOneHundred + 20,
                Name = AppResource.Progress,
            };
            this.gaugeProfit = new GaugeView(ValuesProvider.ValueOneHundred)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ValuesProvider.ValueOneHundred + 20,
                Name = AppResource.Profit,
            };

            StackLayout layGauges = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(ValuesProvider.ValueTen),
                Spacing = ValuesProvider.ValueTwenty,
                Orientation = StackOrientation.Horizontal,
                Children = { this.gaugeProgress, this.gaugeProfit }
            };

            layContent.Children.Add(layGauges);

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

            StackLayout layInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(ValuesProvider.ValueTen),
                Children = { lblValid, lblEnrolled }
            };

            layContent.Children.Add(layInfo);

            this.btnFinish = new Button
            {
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Text = AppResource.TrackEnrollFinish
            };
            this.btnFinish.Clicked += this.btnFinish_Clicked;

            this.btnCancel = new Button
            {
                BackgroundColor = Color.OrangeRed,
                TextColor = Color.White,
                Text = AppResource.TrackEnrollCancel
            };
            this.btnCancel.Clicked += this.btnCancel_Clicked;

            StackLayout layButton = new StackLayout
            {
                Spacing = ValuesProvider.ValueFive,
                Margin = new Thickness(ValuesProvider.ValueTwenty),
                Orientation = StackOrientation.Vertical,
                Children = { this.btnFinish, this.btnCancel }
            };

            layContent.Children.Add(layButton);

            return layContent;
        }

        /// <summary>
        /// Same gauges and labels as the Enrolled layout, plus a finalization label, with
        /// certificate and re-enroll buttons in place of finish and cancel.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackApprovedReproved()
        {
            this.AddTrackEnrolledHistoryButton();

            StackLayout layContent = new StackLayout
            {
                Margin = new Thickness(ValuesProvider.ValueZero),
                Orientation = StackOrientation.Vertical,
            };

            this.gaugeProgress = new GaugeView(ValuesProvider.ValueOneHundred)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ValuesProvider.ValueOneHundred + 20,
                Name = AppResource.Progress,
            };
            this.gaugeProfit = new GaugeView(ValuesProvider.ValueOneHundred)
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = ValuesProvider.ValueOneHundred + 20,
                Name = AppResource.Profit,
            };

            StackLayout layGauges = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(ValuesProvider.ValueTen),
                Spacing = ValuesProvider.ValueTwenty,
                Orientation = StackOrientation.Horizontal,
                Children = { this.gaugeProgress, this.gaugeProfit }
            };

            layContent.Children.Add(layGauges);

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

            this.lblFinalization = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray
            };

            StackLayout layInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(ValuesProvider.ValueTen),
                Children = { lblValid, lblEnrolled, lblFinalization }
            };

            layContent.Children.Add(layInfo);

            // Starts with visibility from track.AllowCertificate, so it shows correctly before
            // LoadData applies the same value again.
            this.btnCertificate = new Button
            {
                BackgroundColor = Color.FromHex("#DAA520"),
                TextColor = Color.FromHex("#323232"),
                Text = AppResource.Certificate,
                IsVisible = track.AllowCertificate,
            };
            this.btnCertificate.Clicked += this.btnCertificate_Clicked;

            // The re-enroll button starts hidden; LoadData shows it only when the track is
            // available again and the page is not a history view.
            this.btnEnroll = new Button
            {
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                Text = AppResource.NewEnroll,
                IsVisible = false,
            };
            this.btnEnroll.Clicked += btnEnroll_Clicked;

            StackLayout layButton = new StackLayout
            {
                Spacing = ValuesProvider.ValueFive,
                Margin = new Thickness(ValuesProvider.ValueTwenty),
                Orientation = StackOrientation.Vertical,
                Children = { this.btnCertificate, this.btnEnroll }
            };

            layContent.Children.Add(layButton);

            return layContent;
        }

        /// <summary>
        /// A canceled track shows its helper text and a re-enroll button. The button stays hidden
        /// unless LoadData finds the track available again and the page is not a history view.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackCanceled()
        {
            this.AddTrackEnrolledHistoryButton();

            StackLayout layContent = new StackLayout
            {
                Margin = new Thickness(ValuesProvider.ValueZero),
                Orientation = StackOrientation.Vertical,
            };

            Label lblStatusHelper = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = track.StatusHelper
            };

            layContent.Children.Add(lblStatusHelper);

            this.btnEnroll = new Button
            {
                BackgroundColor = Color.FromHex("#4472C4"),
                TextColor = Color.White,
                Margin = new Thickness(ValuesProvider.ValueTwenty),
                Text = AppResource.NewEnroll,
                IsVisible = false,
            };
            this.btnEnroll.Clicked += btnEnroll_Clicked;

            layContent.Children.Add(this.btnEnroll);

            return layContent;
        }

        /// <summary>
        /// Returns the helper label itself with no wrapping stack, so it is placed directly in
        /// layContent.
        /// </summary>
        protected virtual Xamarin.Forms.View LayTrackOthersStatus()
        {
            this.AddTrackEnrolledHistoryButton();

            Label lblStatusHelper = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = track.StatusHelper
            };

            return lblStatusHelper;
        }

        /// <summary>
        /// Adds at most one history button. The ToolbarItems.Count check means any other toolbar
        /// item already on the page also prevents it from being added.
        /// </summary>
        protected virtual void AddTrackEnrolledHistoryButton()
        {
            // The history button is added only if the feature is enabled, no toolbar item exists
            // yet and the page is not itself a history view. The Count == 0 check keeps repeated
            // SetLayStatus calls from stacking duplicate buttons.
            if ((Functionality.ValidateFunctionality(TypeFunctionality.TrackHistory)) && (this.ToolbarItems.Count == 0) && (!isHistoryView))
            {
                this.ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = (CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_history_light.png" : "ic_action_history_dark.png"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(async () =>
                    {
                        // The command reads the track field when tapped, so after an action it
                        // opens the history of the refreshed track.
                        await Navigation.PushAsync(ListTrackEnrolledHistoryPage.GetInstance(track));
                    })
                });
            }
        }

        /// <summary>
        /// Shows the loading state, asks for confirmation, enrolls, and then looks the track up
        /// again. On success it rebuilds the status section, reloads data, shows a success alert
        /// and opens the track's item list. Answering No does nothing beyond resetting the loading
        /// state in finally.
        /// </summary>
        protected virtual async void btnEnroll_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;

            try
            {
                if (await base.DisplayAlert(AppResource.Enrollement, AppResource.TrackEnrollConfirm, AppResource.Yes, AppResource.No))
                {
                    // With SubTrack enabled the parent id from trackMain is also sent, and 0 is
                    // sent when there is none. See getTaskTrackEnroll.
                    string result = await this.getTaskTrackEnroll();

                    // The server returns null or empty on success; any other text is a message to
                    // show to the learner as-is.
                    if (string.IsNullOrEmpty(result))
                    {
                        // TrackCommom.Refresh is raised once the server accepts the change, so
                        // that other screens reading this flag can reload their track lists.
                        TrackCommom.Refresh = true;
                        // After a successful enroll, the refreshed track is looked up through
                        // fallbacks: the item without an enroll date, then the first match from
                        // the list query, then the item lookup again. The first non-null result
                        // wins; if all are null, a warning is shown and the page is left as it
                        // was.
                        Track t = (await this.getTaskTrackItem(track.TrackId, null)) ?? (await this.getTaskTrack(track.TrackId))?.FirstOrDefault() ??
                        (await this.getTaskTrackItem(track.TrackId, null));

                        if (t != null)
                        {
                            // The track is replaced before SetLayStatus, because the rebuild
                            // chooses its layout from track.Status; in the reverse order the old
                            // status would be shown.
                            track = t;                            

                            SetLayStatus();
                            // LoadData is async void and is not awaited, so the success alert and
                            // navigation below can run before the refreshed data reaches the
                            // widgets.
                            LoadData(null);

                            await DisplayAlert(AppResource.Track, AppResource.TrackEnrollSuccess, AppResource.OK);

                            // Only enroll moves on to the item list. Cancel and finish keep the
                            // user on this page, showing the new status.
                            await Content.Navigation.PushAsync(
                                ListTrackItemPage.GetInstance(this.track, this.track.TrackName),
                                true);
                        }
                        else
                        {
                            await base.DisplayAlert(AppResource.Warning, AppResource.TrackElementOpenFail, AppResource.OK);
                        }
                    }
                    else
                    {
                        // The server's text is shown as the alert body unchanged.
                        await base.DisplayAlert(AppResource.Track, result, AppResource.OK);
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                await base.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await base.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await base.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Same flow as enroll: it confirms, calls the server, looks the track up again, then
        /// rebuilds and reloads. It does not navigate afterwards.
        /// </summary>
        protected virtual async void btnCancel_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;

            try
            {
                if (await base.DisplayAlert(AppResource.TrackEnrollCancel,
                    AppResource.TrackEnrollCancelConfirm, AppResource.Yes, AppResource.No))
                {
                    // The cancel request uses the current track.EnrollDate, so it must run before
                    // track is replaced by the lookup below.
                    string result = await this.getTaskTrackCancel();

                    if (string.IsNullOrEmpty(result))
                    {
                        TrackCommom.Refresh = true;
                        // Cancel and finish look the track up first by the current enrollment's
                        // EnrollDate ticks, so the record reflects the enrollment just changed
                        // rather than a newer one.
                        Track t = (await this.getTaskTrackItem(track.TrackId, track.EnrollDate.Ticks)) ??
                        (await this.getTaskTrack(track.TrackId))?.FirstOrDefault() ??
                        (await this.getTaskTrackItem(track.TrackId, null));

                        if (t != null)
                        {
                            track = t;

                            SetLayStatus();
                            // Not awaited, like the enroll path. The page's loading state ends in
                            // finally while LoadData may still be fetching, and LoadData then sets
                            // IsLoading again.
                            LoadData(null);
                        }
                        else
                        {
                            await base.DisplayAlert(AppResource.Warning, AppResource.TrackElementOpenFail, AppResource.OK);
                        }                        
                    }
                    else
                    {
                        await base.DisplayAlert(AppResource.Track, result, AppResource.OK);
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                await base.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await base.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await base.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Same flow as cancel, but asks the server to close the enrollment. The new status is
        /// shown in place.
        /// </summary>
        protected virtual async void btnFinish_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;

            try
            {
                if (await base.DisplayAlert(AppResource.TrackEnrollFinish,
                    AppResource.TrackEnrollFinishConfirm, AppResource.Yes, AppResource.No))
                {
                    // Close is keyed by the same track id and enroll date as cancel.
                    string result = await this.getTaskTrackClose();

                    if (string.IsNullOrEmpty(result))
                    {
                        TrackCommom.Refresh = true;
                        Track t = (await this.getTaskTrackItem(track.TrackId, track.EnrollDate.Ticks)) ??
                        (await this.getTaskTrack(track.TrackId))?.FirstOrDefault() ??
                        (await this.getTaskTrackItem(track.TrackId, null));

                        if (t != null)
                        {
                            track = t;

                            SetLayStatus();
                            LoadData(null);
                        }
                        else
                        {
                            await base.DisplayAlert(AppResource.Warning, AppResource.TrackElementOpenFail, AppResource.OK);
                        }                        
                    }
                    else
                    {
                        await base.DisplayAlert(AppResource.Track, result, AppResource.OK);
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                await base.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException)
            {
                await base.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await base.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void btnCertificate_Clicked(object sender, EventArgs e)
        {
            // Opening the certificate is handed to TrackBusiness with this page as its context. No
            // loading state or error handling is added here.
            TrackBusiness.GetInstance(this).OpenCertificate(this.track);
        }

        #endregion

        #region Events

        /// <summary>
        /// Also runs on the first display, so the first data load happens here rather than in the
        /// constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Data is reloaded every time the page appears, so returning from the items or history
            // pages shows the current status.
            LoadData(trackDetail);
        }

        #endregion

        #region Tasks

        protected virtual async Task<TrackDetail> getTaskData()
        {
            // The blocking API call runs off the UI thread; the result is then awaited back on the
            // caller's context before widgets are updated.
            return await Task.Factory.StartNew(() =>
            {
                // A new API client is made on each call with the current server, and the
                // authentication ticket is read again each time.
                ApiTrack api = new ApiTrack(getServer());
                // The detail is requested per enrollment, keyed by EnrollDate, so history views
                // can show past enrollments of the same track.
                return api.GetTrackDetail(new DataAuthentication().GetAuthentication().Ticket, track.TrackId, track.EnrollDate);
            });
        }

        /// <summary>
        /// May return an empty list. Callers take FirstOrDefault through a null-conditional, so
        /// both an empty and a null list fall back to the next lookup.
        /// </summary>
        protected virtual async Task<List<Track>> getTaskTrack(int trackId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack apiTrack = new ApiTrack(getServer());
                // Only the first record is requested (offset 0, count 1), across History, Enrolled
                // and Available, to find the track's current state after a change.
                return apiTrack.GetListTrack(new DataAuthentication().GetAuthentication().Ticket,
                    trackId,
                    null,
                    new[] { TrackStatus.History, TrackStatus.Enrolled, TrackStatus.Available },
                    0, 1);
            });
        }

        /// <summary>
        /// Returns the first Available match or null. LoadData shows re-enroll only on a non-null
        /// result.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackAvailable(int trackId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetListTrack(new DataAuthentication().GetAuthentication().Ticket,
                    trackId,
                    null,
                    new[] { TrackStatus.Available },
                    0, 1)
                  .FirstOrDefault();
            });
        }

        /// <summary>
        /// With null ticks the item is looked up without an enroll date. With ticks it targets one
        /// enrollment, as cancel and finish do after their change.
        /// </summary>
        protected virtual async Task<Track> getTaskTrackItem(int trackId, long? enrollDateTicks)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.GetTrackItem(new DataAuthentication().GetAuthentication().Ticket,
                    enrollDateTicks, trackId);
            });
        }

        /// <summary>
        /// Returns the server's text. Callers treat null or empty as success and anything else as a
        /// message for the learner.
        /// </summary>
        protected virtual async Task<string> getTaskTrackEnroll()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack api = new ApiTrack(getServer());

                if (Functionality.ValidateFunctionality(TypeFunctionality.SubTrack))
                {
                    // When SubTrack is enabled, the parent track id is also sent; 0 stands for no
                    // parent when the page was opened without trackMain.
                    return api.TrackEnroll(new DataAuthentication().GetAuthentication().Ticket, trackMain == null ? 0 : trackMain.TrackId, track.TrackId);
                }
                else
                {
                    return api.TrackEnroll(new DataAuthentication().GetAuthentication().Ticket, track.TrackId);
                }
            });
        }

        /// <summary>
        /// Identifies the enrollment by track id and the enroll date of the track currently held,
        /// and returns text under the same success rule as enroll.
        /// </summary>
        protected virtual async Task<string> getTaskTrackCancel()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.TrackCancel(
                    new DataAuthentication().GetAuthentication().Ticket,
                    track.TrackId,
                    track.EnrollDate);
            });
        }

        /// <summary>
        /// Same key and result rule as cancel, but sent to the close endpoint.
        /// </summary>
        protected virtual async Task<string> getTaskTrackClose()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiTrack api = new ApiTrack(getServer());
                return api.TrackClose(
                    new DataAuthentication().GetAuthentication().Ticket,
                    track.TrackId,
                    track.EnrollDate);
            });
        }
        #endregion
    }
}
