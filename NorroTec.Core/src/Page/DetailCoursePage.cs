/*
 * Shows one course's details on a page: a header with its icon, name, subcategory and description;
 * an enrollment panel or an enroll button; and a grouped list of assessments and earlier
 * enrollments. The public constructor runs PreInit and then Initialize. Initialize builds the
 * header through GetHeader and GetDetails and then starts LoadData, which fetches data in the
 * background and fills the icon, the buttons and the list groups. Refresh reloads the course and
 * its enrollment from the server, swaps the Details view inside the header layout and calls
 * LoadData again. Event handlers and cell callbacks run blocking ApiCourse calls through
 * Task.Factory.StartNew wrappers that share the cached server field. They set the shared
 * CourseCommom.Refresh flag, which OnAppearing checks to reload the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Font;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// The page implements the cell interface so that it can hand itself to every
    /// CellViewEnrollClass made by the list's item template as that cell's delegate.
    /// </summary>
    public class DetailCoursePage : ContentPageBase, CellViewEnrollClass.ICellViewEnrollClass
    {
        #region Controller Instance

        /// <summary>
        /// Holds an optional registered subclass; when none is registered GetInstance builds this
        /// class directly, so both paths must accept the same arguments.
        /// </summary>
        static InstancesController<DetailCoursePage> ictrl = new InstancesController<DetailCoursePage>();

        /// <summary>
        /// Builds a bare page through the protected constructor, so neither PreInit nor Initialize
        /// runs and every data field stays unset until Initialize is called; index 0 with no
        /// arguments selects the constructor tagged IoCConstructor(0).
        /// </summary>
        public static DetailCoursePage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return (new DetailCoursePage());
            }
            return ictrl.GetInstance(0, null);
        }

        #endregion

        /// <summary>
        /// The course being shown; Refresh replaces it with the first course the server returns, so
        /// handlers that read the field see the reloaded course.
        /// </summary>
        protected Course course;
        /// <summary>
        /// The enrollment being shown. It may be null, and then GetDetails builds the enroll button
        /// and LoadData skips every step that needs an enrollment.
        /// </summary>
        protected EnrollClass enrollClass;
        /// <summary>
        /// Decides whether the classes toolbar item is added, and on OnAppearing whether the same
        /// enrollment (false) or the course's last one (true) is reloaded; the access button clears
        /// it.
        /// </summary>
        protected bool showListClass;
        /// <summary>
        /// Passed unchanged to the business-layer open calls and to the enrollments query in
        /// getTaskCourse.
        /// </summary>
        protected bool isTrackOrGamification;
        /// <summary>
        /// The groups last bound to the list; LoadData builds a new list on each run and assigns it
        /// here only after all its awaits have finished.
        /// </summary>
        protected List<EnrollClassHeader> listEnrollClassHeader;

        /// <summary>
        /// A grouped ListView whose header scrolls with the items; its ItemsSource must be a list
        /// of EnrollClassHeader groups.
        /// </summary>
        protected ListView lstEnrollClassHistory;
        protected Image imgCourse;
        /// <summary>
        /// Holds the outer header layout returned by GetHeader, the parent that Refresh removes
        /// Details from and adds it back to.
        /// </summary>
        protected StackLayout layHeader;
        /// <summary>
        /// These two buttons are created only when GetDetails takes the enrollment branch, so they
        /// stay null while enrollClass is null.
        /// </summary>
        protected Button btnCourseFileDownload;
        protected Button btnCertificate;
        /// <summary>
        /// The view currently shown under the description; Refresh removes it by this reference
        /// before building a new one.
        /// </summary>
        protected Xamarin.Forms.View Details;

        #region Constructor

        /// <summary>
        /// Does nothing beyond the base constructor; it is the direct target of the parameterless
        /// GetInstance and the first step of the public constructor.
        /// </summary>
        [IoCConstructor(0)]
        protected DetailCoursePage() : base() { }

        /// <summary>
        /// Builds a fully initialized page, either directly or through a registered subclass, with
        /// the same four arguments in both cases.
        /// </summary>
        public static DetailCoursePage GetInstance(Course course, EnrollClass enrollClass, bool showListClass, bool isTrackOrGamification = false)
        {
            if (!ictrl.HasCustom())
            {
                return (new DetailCoursePage(course, enrollClass, showListClass, isTrackOrGamification));
            }
            // The argument order must match the constructor tagged IoCConstructor(1).
            return ictrl.GetInstance(1, new object[] { course, enrollClass, showListClass, isTrackOrGamification });
        }

        /// <summary>
        /// Chains to this() so the base page setup runs before any field here is set.
        /// </summary>
        [IoCConstructor(1)]
        public DetailCoursePage(Course course, EnrollClass enrollClass, bool showListClass, bool isTrackOrGamification = false) : this()
        {
            // Stored before Initialize because the enroll button, the toolbar command and
            // getTaskCourse read this field.
            this.isTrackOrGamification = isTrackOrGamification;

            // PreInit runs before Initialize so subclasses can set page properties before the
            // layout is built.
            PreInit();
            Initialize(course, enrollClass, showListClass);

            // Reached only after Initialize has returned, so LoadData has already started its
            // background work when the page visit is recorded under the course id.
            TrackAppPage("DetailCoursePage", course.CourseID, "CourseId");
        }

        #endregion

        #region Init View

        /// <summary>
        /// Virtual so that a subclass can change the look of the page; the base version sets a
        /// white background, the localized title and no icon.
        /// </summary>
        public virtual void PreInit()
        {
            BackgroundColor = Color.White;
            Title = AppResource.Detail;
            Icon = null;
        }

        /// <summary>
        /// Stores the three arguments before anything else because GetHeader and GetDetails read
        /// the fields. It then builds the list, whose header comes from GetHeader, adds the
        /// optional toolbar item, lays out the page and starts LoadData last, since LoadData writes
        /// to views created here.
        /// </summary>
        public virtual void Initialize(Course course, EnrollClass enrollClass, bool showListClass)
        {
            this.course = course;
            this.enrollClass = enrollClass;
            this.showListClass = showListClass;

            // GetHeader runs inside this initializer, so imgCourse, layHeader, Details and the
            // button fields all exist once the list is built.
            lstEnrollClassHistory = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Header = GetHeader(),
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() => { return new CellViewEnrollClassHeader(); }),
                ItemTemplate = new DataTemplate(() => { return new CellViewEnrollClass { delegateCellViewEnrollClass = this }; }),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };

            // Refresh is async void and returns at its first await, so IsRefreshing is cleared
            // right away while the page's own loading indicator covers the reload.
            lstEnrollClassHistory.RefreshCommand = new Command(() =>
            {
                // True reloads the enrollment already shown, provided it is not waiting approval.
                Refresh(true);
                lstEnrollClassHistory.IsRefreshing = false;
            });

            // The classes toolbar item is added only when the page was opened to show the class
            // list.
            if (showListClass)
            {
                // The icon variant follows the navigation bar customization: the light icon when
                // NavigationBarLightColor is set, otherwise the dark one.
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_classes_light.png" : "ic_action_classes_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command((() =>
                    {
                        // The lambda captures Initialize's course parameter, so this command opens
                        // the class list of the course the page was built with, even after Refresh
                        // has replaced the field.
                        CourseBusiness.GetInstance(this).OpenListClass(course, false, isTrackOrGamification);
                    }))
                });
            }

            // Hands the list to createLayout, inherited from the base page, which places it on
            // screen.
            createLayout(lstEnrollClassHistory);

            // Started last because it writes to imgCourse, to the download and certificate buttons
            // and to the list's ItemsSource, all of which are created above.
            LoadData();
        }

        /// <summary>
        /// Returns a new view on each call because a view can have only one parent, and both
        /// GetHeader and GetDetails place separators.
        /// </summary>
        protected Xamarin.Forms.View GetLineSeparator()
        {
            return new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#c4c4c4")
            };
        }

        /// <summary>
        /// Builds the list header and stores it in layHeader so Refresh can swap the Details view
        /// inside it; imgCourse is filled later by LoadData.
        /// </summary>
        StackLayout GetHeader()
        {
            // Starts with no source; LoadData sets the downloaded icon or the bundled fallback on
            // the main thread.
            imgCourse = new Image
            {
                 HorizontalOptions = LayoutOptions.Start,
                 VerticalOptions = LayoutOptions.Start,
                 Aspect = Aspect.AspectFill,
                 HeightRequest = 64,
                 WidthRequest = 64,
            };

            // LabelCustom is used here for MaxLines, so a long short name wraps to at most three
            // lines.
            LabelCustom lblCourseName = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                MaxLines = 3,
                Text = course.CourseShortName
            };

            Label lblSubCategoryName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                Text = course.SubCategoryDescription
            };

            // Hidden unless the CourseCoverInfo functionality is enabled; its click handler is
            // wired either way.
            ImageButton btnCoverInfo = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                HeightRequest = 48,
                WidthRequest = 48,
                Source = "ic_info.png",
                BackgroundColor = Color.Transparent,
                IsVisible = Functionality.ValidateFunctionality(Enum.TypeFunctionality.CourseCoverInfo)
            };
            btnCoverInfo.Clicked += btnCoverInfo_Clicked;

            // This local row of icon, names and info button shares the field's name, but the field
            // receives the outer layout built below, not this row.
            StackLayout layHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 10, 10),
                Children =
                {
                    imgCourse, 
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(5, 0, 0, 0),
                        Spacing = 0,
                        Children =
                        {
                            lblCourseName,
                            lblSubCategoryName
                        }
                    },
                    btnCoverInfo
                }
            };

            Label lblDescription = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Center,
                FontSize = 14,
                Text = course.Description
            };

            // Stored in the field before being placed in the layout, so Refresh can later remove
            // exactly this instance.
            Details = GetDetails();

            // The children are, in order, the row, a separator, the description and Details;
            // keeping Details last means Refresh's remove-then-add puts the rebuilt view back in
            // the same place.
            StackLayout layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15, 15, 15, 5),
                Children =
                {
                    layHeader,
                    GetLineSeparator(),
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(0, 10),
                        Children =
                        {
                            lblDescription
                        }
                    },
                    Details                
                }
            };

            // The field holds the outer layout, not the local layHeader row, because Details is a
            // child of the outer layout.
            this.layHeader = layout;

            return this.layHeader;
        }


        /// <summary>
        /// Reads the course field at click time, so after a Refresh the cover info shown belongs to
        /// the reloaded course.
        /// </summary>
        async void btnCoverInfo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(DetailCourseCoverInfo.GetInstance(course));
        }

        /// <summary>
        /// Returns the enrollment panel when an enrollment exists, otherwise an enroll button;
        /// button fields used by LoadData are created only in the first case.
        /// </summary>
        protected virtual Xamarin.Forms.View GetDetails()
        {
            // The branch follows enrollClass as it is at call time, so Refresh can switch between
            // the enrollment panel and the enroll button.
            if (enrollClass != null)
            {
                LabelCustom lblClass = new LabelCustom
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Text = enrollClass.ClassDescription
                };

                // When the status description equals the localized waiting-approval text, that
                // text is passed to EnrollmentStatusColor in place of the status code. For
                // example, a pending enrollment is colored by WaitingApproval rather than by its
                // EnrollmentStatusCode.
                Label lblEntollStatus = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Utility.EnrollmentStatusColor(enrollClass.StatusDescription.Equals(AppResource.WaitingApproval) ? AppResource.WaitingApproval : enrollClass.EnrollmentStatusCode),
                    Text = enrollClass.StatusDescription,
                };

                StackLayout layHeader = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10, 10, 10, 10),
                    Children =
                    {
                        lblClass,
                        lblEntollStatus
                    }
                };

                // Phones get a 39x74 badge with size 14 text; other idioms get 48x96 with size 18.
                // A progress of 42 formats as "42%", which PadLeft(4) widens to " 42%", while
                // "100%" is already four characters and stays as it is.
                Badge bCustom = new Badge
                (
                    Device.Idiom == TargetIdiom.Phone ? new Size(39, 74) : new Size(48, 96),
                    Device.Idiom == TargetIdiom.Phone ? 14 : 18,
                    "HelveticaNeue-Medium"
                )
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Text = string.Format("{0}%", enrollClass.ProgressPercent.ToString("N0")).PadLeft(4, ' '),
                    BoxColor = enrollClass.ProgressColor,
                    TextColor = enrollClass.ProgressTextColor
                };

                StackLayout layProgress = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(Device.Idiom == TargetIdiom.Phone ? 5 : 10),
                    Children =
                    {
                        bCustom,
                        new Label { FontAttributes= FontAttributes.Bold, XAlign = TextAlignment.Center, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 14, Text = AppResource.Progress }
                    }
                };

                // The variable is reused for the profit badge; the progress badge is already a
                // child of layProgress, so reassigning it does not affect that badge.
                bCustom = new Badge
                (
                    Device.Idiom == TargetIdiom.Phone ? new Size(39, 74) : new Size(48, 96),
                    Device.Idiom == TargetIdiom.Phone ? 14 : 18,
                    "HelveticaNeue-Medium"
                )
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Text = string.Format("{0}%", enrollClass.ProfitPercent.ToString("N0")).PadLeft(4, ' '),
                    BoxColor = enrollClass.ProfitColor,
                    TextColor = enrollClass.ProfitTextColor
                };

                StackLayout layProfit = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(Device.Idiom == TargetIdiom.Phone ? 5 : 10),
                    Children =
                    {
                        bCustom,
                        new Label { FontAttributes= FontAttributes.Bold, XAlign = TextAlignment.Center, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 14, Text = AppResource.Profit }
                    }
                };

                // Width and height are equal and the corner radius is half of them (74 and 37 on
                // phones, 96 and 48 elsewhere), which makes the button a circle showing a
                // FontAwesome caret.
                Button btnAccess = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                    TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor,
                    WidthRequest = Device.Idiom == TargetIdiom.Phone ? 74 : 96,
                    HeightRequest = Device.Idiom == TargetIdiom.Phone ? 74 : 96,
					CornerRadius = Device.Idiom == TargetIdiom.Phone ? 37 : 48,
                    Text = FontAwesome.FACaretRight,
                    FontFamily = FontAwesome.GetAwesomeFont()
                };
                // The handler reads the enrollClass field when clicked; since Refresh rebuilds
                // this button with each new Details, it always matches the enrollment on screen.
                btnAccess.Clicked += async (object o, EventArgs e) =>
                {
                    // Cleared so that on return OnAppearing refreshes this same enrollment rather
                    // than the course's last one.
                    showListClass = false;

                    await CourseBusiness.GetInstance(this).OpenEnrollment(course, enrollClass.EnrollmentID);
                };

                StackLayout layExecute = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(Device.Idiom == TargetIdiom.Phone ? 5 : 10),
                    Children =
                    {
                        btnAccess,
                        new Label { FontAttributes= FontAttributes.Bold, XAlign = TextAlignment.Center, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 14, Text = AppResource.Execute }
                    }
                };

                // The restriction badge is square (74 on phones, 96 elsewhere) with a yellow fill
                // and a black "!".
                bCustom = new Badge
                (
                    Device.Idiom == TargetIdiom.Phone ? new Size(74, 74) : new Size(96, 96),
                    Device.Idiom == TargetIdiom.Phone ? 16 : 26,
                    "HelveticaNeue-Medium"
                )
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Text = "!",
                    BoxColor = Color.FromHex("#ffde00"),
                    TextColor = Color.Black
                };

                StackLayout layConstraint = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(Device.Idiom == TargetIdiom.Phone ? 5 : 10),
                    Children =
                    {
                        bCustom,
                        new Label { FontAttributes= FontAttributes.Bold, XAlign = TextAlignment.Center, FontSize = Device.Idiom == TargetIdiom.Phone ? 12 : 14, Text = AppResource.Restriction }
                    }
                };

                // Progress and profit are added unconditionally; at most one of the restriction
                // and execute cells follows them.
                StackLayout layDetails = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 0, 0)
                };

                // Progress always comes first and profit second in the badges row.
                layDetails.Children.Add(layProgress);
                layDetails.Children.Add(layProfit);

                // Shows the restriction badge only when a not-enroll message exists and the status
                // is none of AP, RP, EX, NV, BL or X; the comparison is against string.Empty, so a
                // null message also passes this test.
                if (enrollClass.NotEnrollMessage != string.Empty && !enrollClass.EnrollmentStatusCode.Equals("AP") && !enrollClass.EnrollmentStatusCode.Equals("RP") && !enrollClass.EnrollmentStatusCode.Equals("EX") && !enrollClass.EnrollmentStatusCode.Equals("NV") && !enrollClass.EnrollmentStatusCode.Equals("BL") && !enrollClass.EnrollmentStatusCode.Equals("X"))
                {
                    // Example: a status of "DO" with a non-empty message satisfies the test above
                    // and shows the restriction badge, so the execute button below is not reached
                    // for it.
                    layDetails.Children.Add(layConstraint);
                }
                else if (enrollClass.EnrollmentStatusCode.Equals("DO") || enrollClass.EnrollmentStatusCode.Equals("NS") || enrollClass.EnrollmentStatusCode.Equals("UN")
                    || (enrollClass.EnrollmentStatusCode.Equals("AP") // AP == Finalized, But... LMS Rules...
                        && Functionality.ValidateFunctionality(Enum.TypeFunctionality.CanCourseStart) // Empresas que podem reiniciar turmas Finalizadas
                        && enrollClass.CanCourseStart)) // Reinicia o curso caso os requisitos de conclusão do curso não foram atingidos
                {
                    // Reached only when the restriction test fails. Example: "AP" always fails
                    // that test, so a finalized enrollment gets the execute button only when both
                    // the CanCourseStart functionality and the enrollment's CanCourseStart flag
                    // are true.
                    layDetails.Children.Add(layExecute);
                }

                // Scrolls sideways so that the row of up to three badge cells stays reachable on a
                // narrow screen.
                ScrollView scrollView = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = ScrollOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 0, 0),
                    Content = layDetails
                };

                // Built in every case but added to the page only for a waiting-approval enrollment
                // that has a message.
                StackLayout layEnrollmentMessage = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 10, 10, 10),
                    Children =
                    {
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            XAlign = TextAlignment.Center,
                            FontSize = 14,
                            TextColor = Color.Black,
                            Text = enrollClass.NotEnrollMessage
                        }
                    }
                };

                // The second date line is empty for status priorities 3 and 4. Otherwise statuses
                // "AP" and "RP" show FinalizationDate and any other status shows CreateDate, each
                // in the "g" short date and time format.
                StackLayout layEnrollmentDates = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10, 10, 10, 10),
                    Children =
                    {
                        new LabelCustom
                        {
                            VerticalOptions = LayoutOptions.Center,
                            XAlign = TextAlignment.Center,
                            FontSize = 14,
                            MaxLines = 2,
                            TextColor = Color.FromHex("9F9F9F"),
                            Text = string.Format("{0} {1}", AppResource.valid, Utility.DateRange(enrollClass.StartDate, enrollClass.ExpireDate))
                        },
                        new LabelCustom
                        {
                            VerticalOptions = LayoutOptions.Center,
                            XAlign = TextAlignment.Center,
                            FontSize = 14,
                            MaxLines = 2,
                            TextColor = Color.FromHex("9F9F9F"),
                            Text = enrollClass.EnrollmentStatusPriority == 3 || enrollClass.EnrollmentStatusPriority == 4 ? "" :
                                    enrollClass.EnrollmentStatusCode.Equals("AP") || enrollClass.EnrollmentStatusCode.Equals("RP") ? 
                                        string.Format("{0} {1:g}", AppResource.FinalizedIn, enrollClass.FinalizationDate) : string.Format("{0} {1:g}", AppResource.EnrolledIn, enrollClass.CreateDate)
                        }
                    }
                };

                // Starts hidden; LoadData shows it only when the functionality is enabled and the
                // server reports files for this class.
                btnCourseFileDownload = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Text = AppResource.CourseFileDownload,
                    WidthRequest = 200,
                    IsVisible = false
                };
                btnCourseFileDownload.Clicked += btnCourseFileDownload_Clicked;

                // Starts hidden; LoadData shows it when the certificate functionality is enabled
                // and the enrollment has a certificate.
                btnCertificate = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#daa520"),
                    TextColor = Color.FromHex("#323232"),
                    Text = AppResource.Certificate,
                    WidthRequest = 200,
                    IsVisible = false
                };
                btnCertificate.Clicked += btnCertificate_Clicked;

                // Visibility comes directly from the enrollment's CanCancel flag and is not
                // changed by LoadData.
                Button btnCancel = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Text = AppResource.CancelEnroll,
                    WidthRequest = 200,
                    IsVisible = enrollClass.CanCancel
                };
                btnCancel.Clicked += btnEnrollCancel_Clicked;

                // Also shown for "DO" or "RE" enrollments that have pending requirements text, and
                // in that case btnEnrollClose_Clicked only lists the pending requirements instead
                // of closing.
                Button btnClose = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Text = AppResource.CloseEnroll,
                    WidthRequest = 200,
                    IsVisible =
                        enrollClass.CanCourseTerminate ||
                        ((enrollClass.EnrollmentStatusCode.Equals("DO") || enrollClass.EnrollmentStatusCode.Equals("RE")) && !String.IsNullOrEmpty(enrollClass.CourseTerminatePendingsToVerbose))
                };
                btnClose.Clicked += btnEnrollClose_Clicked;

                // Phones stack the four action buttons vertically and other idioms put them side
                // by side, 10 units apart; hidden buttons take no space.
                StackLayout layDownloadCertificate = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = (Device.Idiom == TargetIdiom.Phone ? StackOrientation.Vertical : StackOrientation.Horizontal),
                    Padding = new Thickness(20, 10, 20, 0),
                    Spacing = 10,
                    Children =
                    {
                        btnCourseFileDownload,
                        btnCertificate,
                        btnCancel,
                        btnClose
                    }
                };

                // The class and status block built at the top of this branch always comes first;
                // the badges or the waiting message, the dates and the buttons follow it.
                StackLayout layCourse = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, 0, 0, 0),
                    Children =
                    {
                        layHeader
                    }
                };

                // A waiting-approval enrollment with a message shows that message in place of the
                // badges row.
                if (enrollClass.WaitingApproval && !string.IsNullOrEmpty(enrollClass.NotEnrollMessage))
                {
                    layCourse.Children.Add(layEnrollmentMessage);
                }
                else
                {
                    layCourse.Children.Add(scrollView);
                }
                // Dates and action buttons come after either the message or the badges row.
                layCourse.Children.Add(layEnrollmentDates);
                layCourse.Children.Add(layDownloadCertificate);

                // Returned as the new Details view: a separator followed by the enrollment block.
                var content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        GetLineSeparator(),
                        layCourse
                    }
                };

                return content;
            }
            else
            {
                // The enroll button shown when no enrollment exists; its handler enrolls and then
                // reloads the page.
                Button btnEnroll = new Button
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 150,
                    Text = AppResource.Enrollement
                };
                btnEnroll.Clicked += async (object sender, EventArgs e) =>
                {
                    // Kept in a variable because the enroll id is read back from this same
                    // instance after OpenCourse returns.
                    var courseBusiness = CourseBusiness.GetInstance(this);

                    // Opens the enrollment only when the business layer asks for that redirect;
                    // the page refreshes afterwards either way, with a fresh last enrollment.
                    if (await courseBusiness.OpenCourse(course, null, isTrackOrGamification, true) == CourseBusiness.CourseBusinessAction.CreateEnrollmentSuccess)
                    {
                        // Reads the enroll field of the same CourseBusiness instance that
                        // OpenCourse ran on, and opens that new enrollment.
                        await courseBusiness.OpenEnrollment(course, courseBusiness.enroll.EnrollID);
                    }

                    // enrollClass is still null in this branch, so Refresh asks the server without
                    // an enrollment id and receives the course's last enrollment, which may be the
                    // one just created.
                    Refresh(false);
                };

                // Wraps the single enroll button with 20 units of padding on each side.
                StackLayout laybtnEnroll = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(20, 20, 20, 20),
                    Children =
                    {
                        btnEnroll
                    }
                };

                StackLayout content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        GetLineSeparator(),
                        laybtnEnroll
                    }
                };

                return content;
            }
        }

        /// <summary>
        /// async void, so no caller can await it or see its errors; every failure is reported here
        /// as an alert, and the finally clears the loading indicator.
        /// </summary>
        async void LoadData()
        {
            try
            {
                // A list of this load's own: a Refresh may start another load while this one
                // awaits, and a list already shown must not change under the ListView.
                var listEnrollClassHeader = new List<EnrollClassHeader>();

                // Runs on every Refresh as well as at start, and rebuilds the group list from
                // empty each time.
                IsLoading = true;

                // server is shared with Refresh and the handlers and is fetched only once, on
                // first use.
                if (server == null)
                {
                    server = await getServerAsync();
                }

                // The icon loads on the main thread because it sets imgCourse.Source; a null
                // source falls back to the bundled course icon.
                Device.BeginInvokeOnMainThread(async () => {
                    // The icon address joins the server instance from a new DataServer with the
                    // course's relative icon path, separated by "/".
                    ImageSource imageSource = await ImageUtility.SourceAsync(Utility.GetServerInstance(new DataServer().GetServer(), false, true) + "/" + course.CourseIconUrl);

                    imgCourse.Source = imageSource != null ? imageSource : "ic_course.png";
                });

                // The download button stays hidden unless both the functionality is enabled and
                // the server reports files for this class.
                if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.CourseFileDownload))
                {
                    // The button exists only when GetDetails ran with an enrollment, which is the
                    // same enrollClass checked here.
                    if (enrollClass != null)
                    {
                        btnCourseFileDownload.IsVisible = await IsCourseFileDownloadsVisibleAsync();
                    }
                }

                if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.CourseCertificate))
                {
                    if (enrollClass != null)
                    {
                        // No server call is made here; the flag comes from the enrollment loaded
                        // with the course.
                        btnCertificate.IsVisible = enrollClass.HasCertificate;
                    }
                }

                // Assessments are added before history, so their group appears first in the list.
                if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.AssessmentInDetailsOfCourses))
                {
                    // Avaliações dentro de detalhes de cursos
                    if (enrollClass != null && enrollClass.CanVisiblePosTest == true && enrollClass.CanRealizePosTest == true)
                    {
                        // Fetched for the enrollment shown, and only when both CanVisiblePosTest
                        // and CanRealizePosTest are true.
                        var enrollmentAssessmentList = await getTaskListEnrollAssessment();

                        var headerEnrollClassesDone = new EnrollClassHeader();
                        headerEnrollClassesDone.Title = AppResource.Assessments;
                        headerEnrollClassesDone.AddRange(enrollmentAssessmentList);
                        listEnrollClassHeader.Add(headerEnrollClassesDone);
                    }
                }

                // The enrollment history of the course is fetched on every load, with or without
                // an enrollment.
                var listEnrollClassHistory = await getTaskListEnrollClassHistory();
                if (listEnrollClassHistory != null && listEnrollClassHistory.Count > 0)
                {
                    #region Lista de histórico de matrículas
                    // With an enrollment shown at the top, it is left out of the history group so
                    // it is not listed twice; the rest is sorted newest first.
                    var listClasses = (enrollClass == null ? listEnrollClassHistory.OrderByDescending(O => O.Date).ToList() : listEnrollClassHistory.Where(e => e.EnrollmentID != enrollClass.EnrollmentID).OrderByDescending(O => O.Date).ToList());

                    // The filter can leave nothing behind. For example, a history whose only entry
                    // is the enrollment shown yields an empty list, and no History group is added.
                    if (listClasses != null && listClasses.Count > 0)
                    {
                        var headerEnrollClassesDone = new EnrollClassHeader();
                        headerEnrollClassesDone.Title = AppResource.History;
                        headerEnrollClassesDone.AddRange(listClasses);
                        listEnrollClassHeader.Add(headerEnrollClassesDone);
                    }
                    #endregion
                }

                // ItemsSource is replaced with a new list, so the ListView rebuilds from scratch
                // on each load.
                lstEnrollClassHistory.ItemsSource = this.listEnrollClassHeader = listEnrollClassHeader;
            }
            catch (ExceptionBase e)
            {
                // ExceptionBase and WebException are caught before Exception, so their specific
                // messages take precedence over the generic one.
                await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
            }
            catch (WebException)
            {
                // A WebException from any of the awaited calls shows the localized connection
                // error.
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Runs after success and after every handled error, so the indicator never stays
                // on after a load.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reloads the course from the server, rebuilds Details and then reloads the list through
        /// LoadData; sameEnrollment chooses between the enrollment shown and the course's last one.
        /// </summary>
        public async void Refresh(bool sameEnrollment)
        {
            try
            {
                // Set at once, before the first await, so the indicator appears while the course
                // is being fetched.
                IsLoading = true;

                if (server == null)
                {
                    server = await getServerAsync();
                }

                // Passes the current enrollment id only when an enrollment exists, is not waiting
                // approval and the caller asked for the same enrollment; otherwise null lets the
                // server pick the course's last enrollment.
                var listCourse = await getTaskCourse(course.CourseID, enrollClass != null && !enrollClass.WaitingApproval && sameEnrollment ? enrollClass.EnrollmentID : default(int?));
                // An empty or null result keeps the current course and enrollment, but Details is
                // still rebuilt and LoadData still runs.
                if (listCourse != null && listCourse.Count > 0)
                {
                    // Only the first course of the result is used; the page reloads the course and
                    // takes its LastEnroll as the enrollment to show.
                    course = listCourse[0];
                    // In both branches enrollClass becomes the first course's LastEnroll; a null
                    // LastEnroll makes GetDetails show the enroll button instead of the panel.
                    if (enrollClass == null)
                    {
                        enrollClass = listCourse[0].LastEnroll;
                    }
                    else
                    {
                        enrollClass = listCourse[0].LastEnroll;
                    }
                }

                // Details must be removed from layHeader before GetDetails replaces the field,
                // since Remove matches by reference and the old view would otherwise stay on
                // screen.
                layHeader.Children.Remove(this.Details);
                // GetDetails reads the updated enrollClass, so it can switch between the
                // enrollment panel and the enroll button.
                Details = GetDetails();
                // Added at the end of the outer header layout, which is the position the old
                // Details held.
                layHeader.Children.Add(Details);

                // LoadData resets listEnrollClassHeader and sets IsLoading itself, so IsLoading is
                // cleared in its finally rather than here on success; the catch blocks below clear
                // it because LoadData is not reached on failure.
                LoadData();
            }
            catch (ExceptionBase e)
            {
                // Each handler clears IsLoading itself because LoadData, which would clear it, is
                // never reached after a failure.
                await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
                IsLoading = false;
            }
            catch (WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                IsLoading = false;
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                IsLoading = false;
            }
        }

        /// <summary>
        /// Keeps the list order, so the action sheet shows reasons in server order; descriptions
        /// are later matched back by text, so duplicate descriptions resolve to the first.
        /// </summary>
        string[] GetCancellationReasons(List<Item> list)
        {
            // Produces one entry per reason, holding only its description, for the action sheet
            // buttons.
            List<string> result = new List<string>();

            foreach (Item item in list)
            {
                result.Add(item.Description);
            }

            return result.ToArray();
        }

        #endregion

        #region Task

        /// <summary>
        /// Each wrapper below runs a blocking ApiCourse call on a pool thread and reads the
        /// authentication ticket when it runs. All of them need the server field set first, and
        /// each caller checks it. This one reads enrollClass.EnrollmentID when the task runs.
        /// </summary>
        async Task<List<EnrollAssessment>> getTaskListEnrollAssessment()
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.GetListEnrollmentAssessment(new DataAuthentication().GetAuthentication().Ticket, enrollClass.EnrollmentID);
            });
        }

        /// <summary>
        /// Passes through the assessment, enrollment, GUID and class values given by
        /// EnrollAssessmentCardViewOnClick; the result is the container address, and an empty value
        /// is treated as a failure by the caller.
        /// </summary>
        async Task<string> GetEnrollmentAssessmentTestContainer(string assessmentID, int enrollmentID, string enrollmentGuid, int classID)
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.GetEnrollmentAssessmentTestContainer(new DataAuthentication().GetAuthentication().Ticket, assessmentID, enrollmentID, enrollmentGuid, classID);
            });
        }

        /// <summary>
        /// Reads enrollClass.ClassID when the task runs, so enrollClass must be non-null; LoadData
        /// checks it before calling.
        /// </summary>
        async Task<bool> IsCourseFileDownloadsVisibleAsync()
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.IsCourseFileDownloadsVisible(new DataAuthentication().GetAuthentication().Ticket, enrollClass.ClassID);
            });
        }

        /// <summary>
        /// Asks for the enrollment history of the course field as it is when the task runs, which
        /// after a Refresh is the reloaded course.
        /// </summary>
        async Task<List<EnrollClass>> getTaskListEnrollClassHistory()
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.GetListClassEnrollmentHistory(new DataAuthentication().GetAuthentication().Ticket, course.CourseID);
            });
        }

        /// <summary>
        /// Fetches the configured cancellation reasons; an empty or null result makes the cancel
        /// handler cancel without a reason.
        /// </summary>
        async Task<List<Item>> getTaskListCancellationReasons()
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.GetListCancellationReasons(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// cancelCode is null when no reasons exist, or else the Id of the reason the user picked.
        /// </summary>
        async Task<Result> TaskCancelEnroll(int enrollmentId, int? cancelCode)
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.CancelEnrollment(new DataAuthentication().GetAuthentication().Ticket, enrollmentId, cancelCode);
            });
        }

        /// <summary>
        /// Asks the server to terminate the given enrollment and returns its Result, whose Message
        /// is shown to the user.
        /// </summary>
        async Task<Result> TaskCloseEnroll(int enrollmentId)
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                return api.TerminateCourse(new DataAuthentication().GetAuthentication().Ticket, enrollmentId);
            });
        }

        /// <summary>
        /// Virtual so that a subclass can change how the course is fetched; Refresh depends on the
        /// first returned course carrying LastEnroll.
        /// </summary>
        protected virtual async Task<List<Course>> getTaskCourse(int courseId, int? enrollmentId)
        {
            return await Task.Factory.StartNew(() =>
            {
                // A new ApiCourse is built for each call from the shared server field.
                var api = new ApiCourse(server);

                // Zero and 999 are passed as page start and page size, so up to 999 enrollments of
                // this course come back in one call.
                return api.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0 /* limit */, 999 /* itens per page */, null /* sort by anything */,
                            isTrackOrGamification, 0, 0);
            });
        }

        #endregion

        #region Event

        public async void btnCourseFileDownload_Clicked(object sender, EventArgs e)
        {
            // Uses the enrollment currently shown on this page.
            await Navigation.PushAsync(CourseFileDownloadPage.GetInstance(course.CourseID, enrollClass.ClassID, enrollClass.EnrollmentID));
        }
		
        /// <summary>
        /// Delegates to CourseBusiness with the course and enrollment fields as they are when
        /// clicked.
        /// </summary>
        public async void btnCertificate_Clicked(object sender, EventArgs e)
        {
            CourseBusiness.GetInstance(this).OpenCertificate(course, enrollClass);
        }

        /// <summary>
        /// Asks for confirmation, then loads the cancellation reasons. With no reasons it cancels
        /// at once; otherwise it asks for a reason first. A successful cancel flags the shared
        /// refresh and closes this page.
        /// </summary>
        public async void btnEnrollCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A "No" answer ends the handler without any server call.
                if (await DisplayAlert(AppResource.Confirm, AppResource.CancelEnrollConfirm, AppResource.Yes, AppResource.No))
                {
                    IsLoading = true;

                    if (server == null)
                    {
                        server = await getServerAsync();
                    }

                    // Loaded on each cancel attempt, so changes to the reasons on the server
                    // appear without reopening the page.
                    var reasons = await getTaskListCancellationReasons();
                    // With no reasons configured the enrollment is cancelled with a null reason
                    // code after the single confirmation.
                    if (reasons == null || reasons.Count == 0)
                    {
                        Result result = await TaskCancelEnroll(enrollClass.EnrollmentID, null);

                        // Cleared before the result alert, so the indicator is not shown while the
                        // alert waits for the user.
                        IsLoading = false;

                        // Set so the previous page reloads its list when it appears again after
                        // this page is popped.
                        CourseCommom.Refresh = true;

                        await DisplayAlert(AppResource.CancelEnroll, result.Message, AppResource.OK);

                        // The page is closed after a cancel, since the enrollment it showed no
                        // longer applies.
                        await Navigation.PopAsync(true);
                    }
                    else
                    {
                        // The title is the FilterCourseType resource text, the cancel button is
                        // the localized Cancel and there is no destructive button; each reason
                        // description becomes one option.
                        string action = await DisplayActionSheet(AppResource.FilterCourseType, AppResource.Cancel, null, GetCancellationReasons(reasons));

                        // A dismissed sheet or the Cancel choice leaves the enrollment untouched.
                        if (!string.IsNullOrEmpty(action) && !action.Equals(AppResource.Cancel))
                        {
                            // Matches by exact description text; if two reasons share a
                            // description, the first one's Id is sent.
                            Item reasonSelected = reasons.Where(c => c.Description.Equals(action)).FirstOrDefault();

                            // null only when no reason matches the chosen text, and then nothing
                            // is sent.
                            if (reasonSelected != null)
                            {
                                IsLoading = true;

                                if (server == null)
                                {
                                    server = await getServerAsync();
                                }

                                // Sends the selected reason's Id as the cancel code for the
                                // enrollment shown.
                                Result result = await TaskCancelEnroll(enrollClass.EnrollmentID, reasonSelected.Id);

                                IsLoading = false;

                                CourseCommom.Refresh = true;

                                await DisplayAlert(AppResource.CancelEnroll, result.Message, AppResource.OK);

                                // Closes the page after the user has seen the server's result
                                // message.
                                await Navigation.PopAsync(true);
                            }
                        }
                    }
                }
            }
            catch (ExceptionBase ex)
            {
                // The finally below clears IsLoading on every path, including errors.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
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
            }
        }

        /// <summary>
        /// Either closes the enrollment after a confirmation and reloads it, or, when pending
        /// requirements exist, only shows them.
        /// </summary>
        public async void btnEnrollClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With pending requirements the close action only lists them; escaped "\n"
                // sequences from the server become real line breaks.
                if (String.IsNullOrEmpty(enrollClass.CourseTerminatePendingsToVerbose))
                {
                    // "No" returns without any server call, and IsLoading is never set on that
                    // path.
                    if (await DisplayAlert(AppResource.Confirm, AppResource.CloseEnrollConfirm, AppResource.Yes, AppResource.No))
                    {
                        IsLoading = true;

                        if (server == null)
                        {
                            server = await getServerAsync();
                        }

                        // Terminates the enrollment shown on this page.
                        Result result = await TaskCloseEnroll(enrollClass.EnrollmentID);

                        // Set so the previous page also reloads when it appears again.
                        CourseCommom.Refresh = true;

                        // The server's message is shown before the reload begins.
                        await DisplayAlert(AppResource.CloseEnroll, result.Message, AppResource.OK);

                        // The page stays open after closing, and the same enrollment is reloaded
                        // to show its new status.
                        Refresh(true);
                    }
                }
                else
                {
                    await DisplayAlert(AppResource.CloseEnroll, enrollClass.CourseTerminatePendingsToVerbose.Replace("\\n", Environment.NewLine), AppResource.OK);
                }
            }
            catch (ExceptionBase ex)
            {
                // The loading indicator is cleared only here, with no finally, because Refresh
                // sets IsLoading before its first await; a finally would run after that and hide
                // Refresh's indicator while it is still loading.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
                IsLoading = false;
            }
            catch (WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                IsLoading = false;
            }
            catch (Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                IsLoading = false;
            }
        }

        #endregion

        protected override void OnAppearing()
        {
            // The shared flag is set by actions here and on pages opened from here; it is not
            // cleared on this page, so every later appearance refreshes while it stays true.
            if (CourseCommom.Refresh)
            {
                // When the class list is shown the last enrollment is loaded, otherwise the
                // enrollment already displayed.
                Refresh(!showListClass);
            }
        }

		/// <summary>
		/// Called when an assessment card in the list is tapped. It opens the assessment's test
		/// container in a web page, or, when the assessment cannot be taken yet, shows which one is
		/// pending.
		/// </summary>
		public async void EnrollAssessmentCardViewOnClick(EnrollAssessment enrollAssessment)
        {
            try
            {
                // A test container is requested only for the current assessment or one already
                // tried; others only show which assessment is pending.
                if (enrollAssessment.IsCurrentAssessment || enrollAssessment.LastTryNumber > 0)
                {
                    // The finally clears this on every path, including after the web page has been
                    // pushed.
                    IsLoading = true;

                    // Set before leaving so this page reloads progress when the assessment page is
                    // closed.
                    CourseCommom.Refresh = true;
                    // The server returns the container address for the assessment within this
                    // enrollment and class.
                    var containerRender = await GetEnrollmentAssessmentTestContainer(enrollAssessment.AssessmentID, enrollClass.EnrollmentID, enrollAssessment.EnrollmentGuid, enrollClass.ClassID);
                    // An empty address means no container is available, and an error alert is
                    // shown instead.
                    if (!string.IsNullOrEmpty(containerRender))
                    {
                        // The visit is recorded under the assessment id before the web page opens.
                        TrackAppPage("AssessmentView", enrollAssessment.AssessmentID, "AssessmentID", false, true);

                        // The tick count gives each opening a distinct URL so a cached container
                        // page is not reused.
                        string complementUrl = "&tmp=" + DateTime.Now.Ticks.ToString();

                        // The container address and the tick parameter go to WebPage separately,
                        // with the assessment description as the title.
                        WebPage webPage = WebPage.GetInstance(
                            urlPage: containerRender,
                            urlParams: complementUrl,
                            title: enrollAssessment.Description,
                            fitPage: false
                        );

                        // Pushed after CourseCommom.Refresh was set, so this page reloads when the
                        // user comes back.
                        await Navigation.PushAsync(webPage);
                    }
                    else
                    {
                        await DisplayAlert(AppResource.ASS, AppResource.ErrorEnrollApp, AppResource.OK);
                    }
                }
                else
                {
                    // If has a current assessment (type is not Pré-teste | Pós-teste for example), only shows the message that does not have a test.
                    await DisplayAlert(
                        AppResource.ASS, 
                        $"{AppResource.AssessmentWarningPending}:{Environment.NewLine}{Environment.NewLine}● {enrollAssessment.CurrentAssessment}{Environment.NewLine}",
                        AppResource.OK
                    );
                }
            }
            catch (ExceptionBase ex)
            {
                // Connection errors from the container request are reported with their own
                // message.
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (System.Exception)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                // Clears the indicator set above, even when the alert path was taken.
                IsLoading = false;
            }
		}

		/// <summary>
		/// Called when a history card is tapped. For an enrollment with a certificate, it opens the
		/// certificate viewer with a share action that downloads and shares the PDF.
		/// </summary>
		public async void EnrollClassHistoryCardViewOnClick(EnrollClass enrollClassHistory)
		{
			// Items without HasCertificate skip the whole block.
			if (enrollClassHistory.HasCertificate)
            {
                // History items without a certificate do nothing on tap.
                string urlCertificate = Utility.GetServerInstance(getServer(), true, true) + "/" + enrollClassHistory.CertificateContentURL;

                // The viewer gets the certificate content address and is titled with the course
                // short name.
                WebPage webPage = WebPage.GetInstance(urlCertificate, null, course.CourseShortName, true, true);

                // The ids are joined to match the joined names. For example, course 12 and
                // enrollment 345 are recorded as "12,345" under "CourseID,EnrollmentID".
                TrackAppPage("CourseCertificateViewer", string.Join(",", course.CourseID, enrollClassHistory.EnrollmentID), "CourseID,EnrollmentID");

                // The share item is added before the page is pushed, so it appears in the viewer's
                // toolbar.
                webPage.ToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_share_light.png" : "ic_action_share_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command((async () =>
                    {
                        // Storage write permission is asked before the file is written; if refused
                        // nothing happens.
                        if (await Permissions<Permissions.StorageWrite>.GetPermissionAsync())
                        {
                            // The viewer's own indicator is used because this page is hidden
                            // beneath the viewer.
                            webPage.IsLoading = true;

                            try
                            {
                                // A new client is created on each share tap, with the session
                                // ticket in the Authorization header.
                                HttpClient http = new HttpClient();
                                // The ticket is read when the share is tapped, not when the viewer
                                // opened.
                                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ValberioToken", new DataAuthentication().GetAuthentication().Ticket);
                                // Thirty minutes, allowing large certificate files on slow links.
                                http.Timeout = new TimeSpan(0, 30, 0);

                                // The file name comes from the localized label and the course
                                // name, so it is the same for every enrollment of a course; the
                                // old file is deleted so a stale copy is never shared.
                                var downloadFile = Path.Combine(FileSystem.CacheDirectory, AppResource.Certificate + " - " + course.CourseShortName + ".pdf");

                                // Deleting first means that a failed download leaves no old file
                                // at that path.
                                if (File.Exists(downloadFile))
                                {
                                    File.Delete(downloadFile);
                                }

                                // The download uses CertificateDownloadURL, a different address
                                // from the CertificateContentURL shown in the viewer.
                                using (var result = await http.GetAsync(Utility.GetServerInstance(getServer(), true, true) + "/" + enrollClassHistory.CertificateDownloadURL))
                                {
                                    // Only a successful reply is written as the certificate.
                                    result.EnsureSuccessStatusCode();
                                    // The whole body is read into memory and then written to the
                                    // cache file in a single call.
                                    var bytes = await result.Content.ReadAsByteArrayAsync();
                                    await File.WriteAllBytesAsync(downloadFile, bytes);
                                }

                                // The system share sheet gets the file, titled with the course
                                // short name.
                                await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest()
                                {
                                    Title = course.CourseShortName,
                                    File = new ShareFile(downloadFile)
                                });

                                // Recorded only after the share request returns without an
                                // exception.
                                TrackAppPage("CourseCertificateDownload", string.Join(",", course.CourseID, enrollClassHistory.EnrollmentID), "CourseID,EnrollmentID");
                            }
                            catch (ExceptionBase e)
                            {
                                await DisplayAlert(AppResource.Connection, e.Message, AppResource.OK);
                            }
                            catch (WebException)
                            {
                                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
                            }
                            catch (Exception e)
                            {
                                // The exception is written to the console before the generic error
                                // alert.
                                Console.WriteLine(e);
                                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
                            }
                            finally
                            {
                                // Always clears the viewer's indicator, whether the share
                                // succeeded or failed.
                                webPage.IsLoading = false;
                            }
                        }
                    }))
                });

                // The viewer is pushed with animation once its toolbar item is ready.
                await Navigation.PushAsync(webPage, true);
            }
		}
	}
}
