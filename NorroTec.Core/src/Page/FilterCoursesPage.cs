/*
 * A Xamarin.Forms page for picking course filters: course type, status type, category and
 * subcategory. Each choice is kept as label text or in a FilterCourse. The constructor builds the
 * rows and starts a background load of the server's course-type list. The Filter button turns the
 * labels back into codes and passes the filter to an IFilterCoursesPage delegate, then pops the
 * page. Category and subcategory are picked on pages pushed from here, whose Selected events write
 * straight into the shared filter object.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Api;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Page
{
    /// <summary>
    /// Settings page that edits one FilterCourse in place and reports the result through
    /// IFilterCoursesPage.ApplyFilter, with null meaning the filter was removed.
    /// </summary>
    public class FilterCoursesPage : ContentPageBase
    {
        #region Variables

        /// <summary>
        /// Course-type codes returned by the server. It stays null until LoadData finishes, and it
        /// also stays null if that load failed.
        /// </summary>
        protected List<string> listCourseType;

        /// <summary>
        /// Static, so one controller is shared by every FilterCoursesPage. Both GetInstance
        /// overloads ask it whether a custom registration exists before building the page
        /// themselves.
        /// </summary>
        private static InstancesController<FilterCoursesPage> ictrl = new InstancesController<FilterCoursesPage>();

        private IFilterCoursesPage delegateFilterCoursesPage;
        /// <summary>
        /// Filter being edited. It is either the caller's own object, which is changed in place, or
        /// a default built by LoadDefaultFilter when the caller passed null.
        /// </summary>
        private FilterCourse filter;

        /// <summary>
        /// Value labels for the four rows. Their text is the working state for course and status
        /// type until PopulateFields copies it back into the filter.
        /// </summary>
        private Label lblCourseType, lblStatusType, lblCategory, lblSubCategory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the base GetInstance. With no custom registration it builds the page directly;
        /// otherwise it asks the controller for constructor 0 with no arguments.
        /// </summary>
        public static new FilterCoursesPage GetInstance()
        {
            // The parameterless path never calls Initialize, so a page made this way has no rows
            // or filter until Initialize is called.
            if (!ictrl.HasCustom())
            {
                return new FilterCoursesPage();
            }

            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected FilterCoursesPage() : base() { }

        /// <summary>
        /// Same lookup as the overload above, but it uses constructor 1 and passes the filter and
        /// delegate, in that order, as the argument array.
        /// </summary>
        public static FilterCoursesPage GetInstance(FilterCourse filter, IFilterCoursesPage delegateFilterCoursesPage)
        {
            if (!ictrl.HasCustom())
            {
                return new FilterCoursesPage(filter, delegateFilterCoursesPage);
            }

            // The index 1 and the argument order match the IoCConstructor(1) constructor below.
            return ictrl.GetInstance(1, new object[] { filter, delegateFilterCoursesPage });
        }

        [IoCConstructor(1)]
        protected FilterCoursesPage(FilterCourse filter, IFilterCoursesPage delegateFilterCoursesPage) : base()
        {
            // PreInit runs first so title and background are set before Initialize builds the
            // content and adds the toolbar item.
            PreInit();

            Initialize(filter, delegateFilterCoursesPage);

            TrackAppPage("FilterCoursesPage", null, null, false, false);
        }

        /// <summary>
        /// Virtual, so derived pages can change title, colour or icon before the layout is built.
        /// </summary>
        public virtual void PreInit()
        {
            Title = AppResource.FilterAdvanced;
            BackgroundColor = Color.White;
            Icon = null;
        }

        /// <summary>
        /// Builds four tappable rows: course type, status type, category and subcategory. Each row
        /// has a gray caption over a black value label, with thin separators between rows and a
        /// Filter button under them.
        /// </summary>
        public virtual void Initialize(FilterCourse filter, IFilterCoursesPage delegateFilterCoursesPage)
        {
            this.filter = filter;
            this.delegateFilterCoursesPage = delegateFilterCoursesPage;

            lblCourseType = new Label { TextColor = Color.Black, Text = AppResource.All };
            var courseTypeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 10),
                Children =
                {
                    new Label {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Text = AppResource.FilterCourseType, TextColor = Color.Gray},
                    lblCourseType
                }
            };
            // The tap is on the whole row stack, not just the label, so tapping anywhere in the
            // row opens the picker.
            courseTypeStack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenCourseTypeDialog()) });

            lblStatusType = new Label { TextColor = Color.Black, Text = AppResource.All };
            var statusTypeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 10),
                Children =
                {
                    new Label {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Text = AppResource.FilterStatusType, TextColor = Color.Gray},
                    lblStatusType
                }
            };
            statusTypeStack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenStatusTypeDialog()) });

            lblCategory = new Label { TextColor = Color.Black, Text = AppResource.All };
            var categoryStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 10),
                Children =
                {
                    new Label {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Text = AppResource.Category, TextColor = Color.Gray},
                    lblCategory
                }
            };
            categoryStack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenCategory()) });

            lblSubCategory = new Label { TextColor = Color.Black, Text = AppResource.All };
            var subcategoryStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 10),
                Children =
                {
                    new Label {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Text = AppResource.SubCategory, TextColor = Color.Gray},
                    lblSubCategory
                }
            };
            subcategoryStack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenSubCategory()) });

            var btnFilter = new Xamarin.Forms.Button { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Text = AppResource.Filter };
            btnFilter.Clicked += btnFilter_Clicked;

            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        courseTypeStack,
                        new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#f2f2f2") },
                        statusTypeStack,
                        new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#f2f2f2") },
                        categoryStack,
                        new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#f2f2f2") },
                        subcategoryStack,
                        new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#f2f2f2") },

                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(10),
                            Children =
                            {
                                btnFilter
                            }
                        }
                    }
                }
            };

            createLayout(scrollView);

            // The remove action only appears when the caller passed an existing filter. With a
            // null filter there is nothing to clear.
            if (filter != null)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_remove_light.png" : "ic_action_remove_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() =>
                    {
                        Clean();
                    })
                });
            }

            // LoadData is async void and is not awaited, so LoadFields fills the labels at once
            // while the course-type list is still loading.
            LoadData();

            // LoadFields also swaps a null filter for the default one, so the category handlers
            // below always find a non-null filter.
            LoadFields();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fire-and-forget load of the server and the course-type list. IsLoading is set for the
        /// whole operation and cleared in finally, whether the load succeeds or fails.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                IsLoading = true;

                // The server field must be set before getTaskData runs, because its worker builds
                // the ApiCourse from it.
                server = await this.getServerAsync();

                listCourseType = await getTaskData();
            }
            catch (ExceptionBase ex)
            {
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
        /// Default filter where every field reads "All". Category and subcategory use id 0 with the
        /// "All" text as their description.
        /// </summary>
        private void LoadDefaultFilter()
        {
            this.filter = new FilterCourse
            {
                CourseType = AppResource.All,
                StatusType = AppResource.All,
                Category = (0, AppResource.All),
                SubCategory = (0, AppResource.All)
            };
        }

        /// <summary>
        /// Copies the filter into the labels, turning stored codes into readable text. A label is
        /// bold only when its text differs from "All".
        /// </summary>
        private void LoadFields()
        {
            if (this.filter == null)
            {
                LoadDefaultFilter();
            }

            // With the FilterCourseTypeCode feature on, CourseType holds a code. It is turned into
            // text, and an unknown value such as the "All" text is shown as-is. With the feature
            // off, CourseType already holds the display text.
            lblCourseType.Text = Functionality.ValidateFunctionality(TypeFunctionality.FilterCourseTypeCode) ? GetCourseTypeDescriptionByCode(this.filter.CourseType) ?? this.filter.CourseType : this.filter.CourseType;
            // Status codes with no match, including the "All" text itself, come back as "All".
            lblStatusType.Text = GetStatusTypeDescriptionByCode(this.filter.StatusType);
            lblCategory.Text = this.filter.Category.description;
            lblSubCategory.Text = this.filter.SubCategory.description;

            lblCourseType.FontAttributes = lblCourseType.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
            lblStatusType.FontAttributes = lblStatusType.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
            lblCategory.FontAttributes = lblCategory.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
            lblSubCategory.FontAttributes = lblSubCategory.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
        }

        /// <summary>
        /// Reverse of LoadFields for the two label-held fields. Category and subcategory need no
        /// step here because the selection handlers already wrote them into the filter.
        /// </summary>
        private void PopulateFields()
        {
            // With the feature on, picking the WEB text stores "WEB". Picking "All" maps to no
            // code, so the "All" text itself is stored. With the feature off, the visible text is
            // stored unchanged.
            this.filter.CourseType = Functionality.ValidateFunctionality(TypeFunctionality.FilterCourseTypeCode) ? GetCourseTypeCodeByDescription(lblCourseType.Text) ?? lblCourseType.Text : lblCourseType.Text;
            this.filter.StatusType = GetStatusTypeCodeByDescription(lblStatusType.Text);
        }

        /// <summary>
        /// Shows the course-type action sheet. It does nothing while listCourseType is still null,
        /// which means loading hasn't finished or failed.
        /// </summary>
        private async void OpenCourseTypeDialog()
        {
            if (listCourseType == null)
            {
                return;
            }
            var action = await DisplayActionSheet(AppResource.FilterCourseType, AppResource.Cancel, null, GetListCourseTypeDescription());

            // A null result or Cancel leaves the current choice unchanged.
            if (!string.IsNullOrEmpty(action) && !action.Equals(AppResource.Cancel))
            {
                lblCourseType.Text = action;
            }

            // Bold is recomputed even when nothing was picked, which leaves the label consistent
            // either way.
            lblCourseType.FontAttributes = lblCourseType.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
        }

        /// <summary>
        /// Builds the action-sheet entries: "All" first, then one localized text per server code,
        /// in server order. For ["WEB","VID"] the result is ["All", WEB text, VID text].
        /// </summary>
        protected virtual string[] GetListCourseTypeDescription()
        {
            string[] listCourseTypeDescription = new string[listCourseType.Count + 1];

            listCourseTypeDescription[0] = AppResource.All;

            // Index i in the result maps to listCourseType[i - 1], because slot 0 is taken by
            // "All".
            for (var i = 1; i < listCourseType.Count + 1; i++)
            {
                switch (listCourseType[i - 1])
                {
                    case "ASS":
                    {
                        listCourseTypeDescription[i] = AppResource.ASS;
                        break;
                    }

                    case "COM":
                    {
                        listCourseTypeDescription[i] = AppResource.COM;
                        break;
                    }

                    case "EXT":
                    {
                        listCourseTypeDescription[i] = AppResource.EXT;
                        break;
                    }

                    case "MOB":
                    {
                        listCourseTypeDescription[i] = AppResource.MOB;
                        break;
                    }

                    case "PRC":
                    {
                        listCourseTypeDescription[i] = AppResource.PRC;
                        break;
                    }

                    case "PRE":
                    {
                        listCourseTypeDescription[i] = AppResource.PRE;
                        break;
                    }

                    case "WEB":
                    {
                        listCourseTypeDescription[i] = AppResource.WEB;
                        break;
                    }

                    case "VID":
                    {
                        listCourseTypeDescription[i] = AppResource.VID;
                        break;
                    }

                    case "PPT":
                    {
                        listCourseTypeDescription[i] = AppResource.PPT;
                        break;
                    }
                }
            }

            return listCourseTypeDescription;
        }

        /// <summary>
        /// Code to localized text for the nine known course types. Any other input, including null
        /// or the "All" text, returns null, and callers fall back with ??.
        /// </summary>
        protected virtual string GetCourseTypeDescriptionByCode(string code)
        {
            switch (code)
            {
                case "ASS":
                {
                    return AppResource.ASS;
                }

                case "COM":
                {
                    return AppResource.COM;
                }

                case "EXT":
                {
                    return AppResource.EXT;
                }

                case "MOB":
                {
                    return AppResource.MOB;
                }

                case "PRC":
                {
                    return AppResource.PRC;
                }

                case "PRE":
                {
                    return AppResource.PRE;
                }

                case "WEB":
                {
                    return AppResource.WEB;
                }

                case "VID":
                {
                    return AppResource.VID;
                }

                case "PPT":
                {
                    return AppResource.PPT;
                }
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetCourseTypeDescriptionByCode. The comparisons are checked in order, so if
        /// two resources shared the same text the earlier code would win. Unknown text returns
        /// null.
        /// </summary>
        protected virtual string GetCourseTypeCodeByDescription(string description)
        {
            if (description == AppResource.ASS)
            {
                return "ASS";
            }

            if (description == AppResource.COM)
            {
                return "COM";
            }

            if (description == AppResource.EXT)
            {
                return "EXT";
            }

            if (description == AppResource.MOB)
            {
                return "MOB";
            }

            if (description == AppResource.PRC)
            {
                return "PRC";
            }

            if (description == AppResource.PRE)
            {
                return "PRE";
            }

            if (description == AppResource.WEB)
            {
                return "WEB";
            }

            if (description == AppResource.VID)
            {
                return "VID";
            }

            if (description == AppResource.PPT)
            {
                return "PPT";
            }

            return null;
        }

        private async void OpenStatusTypeDialog()
        {
            // The empty first entry sorts to position 0, because an empty string compares below
            // any non-empty one. After the sort it is replaced with "All", so "All" stays on top
            // and the statuses follow in alphabetical order.
            string[] listStatusTypeDescription = new string[] { string.Empty, AppResource.WaitingApproval, AppResource.AP, AppResource.X, AppResource.Available, AppResource.DO, AppResource.BL, AppResource.EX, AppResource.NS, AppResource.RP, AppResource.NV };

            Array.Sort(listStatusTypeDescription);
            listStatusTypeDescription[0] = AppResource.All;

            var action = await DisplayActionSheet(AppResource.FilterStatusType, AppResource.Cancel, null, listStatusTypeDescription);

            if (!string.IsNullOrEmpty(action) && !action.Equals(AppResource.Cancel))
            {
                lblStatusType.Text = action;
            }

            lblStatusType.FontAttributes = lblStatusType.Text == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
        }

        /// <summary>
        /// Pushes the category picker preselected with the current category id. Its Selected event
        /// is handled by SelectedCategory.
        /// </summary>
        private async void OpenCategory()
        {
            var page = FilterCoursesCategoryPage.GetInstance(filter.Category.id);

            page.Selected += SelectedCategory;

            await Navigation.PushAsync(page, true);
        }

        /// <summary>
        /// The subcategory picker gets the whole current category tuple plus the subcategory id, so
        /// it can list subcategories of that category.
        /// </summary>
        private async void OpenSubCategory()
        {
            var page = FilterCoursesSubCategoryPage.GetInstance(filter.Category, filter.SubCategory.id);

            page.Selected += SelectedSubCategory;

            await Navigation.PushAsync(page, true);
        }

        /// <summary>
        /// Tells the delegate to drop the filter by passing null, then leaves the page without
        /// applying any label changes.
        /// </summary>
        private void Clean()
        {
            this.delegateFilterCoursesPage.ApplyFilter(null);

            Navigation.PopAsync(true);
        }

        /// <summary>
        /// Label text to status code. Available and WaitingApproval have no short code, so their
        /// localized text is stored as the code. Any other text, such as "All", gives the "All"
        /// text.
        /// </summary>
        private string GetStatusTypeCodeByDescription(string description)
        {
            if (description == AppResource.AP)
            {
                return "AP";
            }

            if (description == AppResource.X)
            {
                return "X";
            }

            if (description == AppResource.DO)
            {
                return "DO";
            }

            // MO and UN are mapped here and in the reverse method but are not offered in the
            // status dialog. A filter passed in with those codes still round-trips through the
            // page.
            if (description == AppResource.MO)
            {
                return "MO";
            }

            if (description == AppResource.BL)
            {
                return "BL";
            }

            if (description == AppResource.EX)
            {
                return "EX";
            }

            if (description == AppResource.NS)
            {
                return "NS";
            }

            if (description == AppResource.UN)
            {
                return "UN";
            }

            if (description == AppResource.RP)
            {
                return "RP";
            }

            if (description == AppResource.NV)
            {
                return "NV";
            }

            if (description == AppResource.Available)
            {
                return AppResource.Available;
            }

            if (description == AppResource.WaitingApproval)
            {
                return AppResource.WaitingApproval;
            }

            return AppResource.All;
        }

        /// <summary>
        /// Inverse of GetStatusTypeCodeByDescription. The two text-valued codes, Available and
        /// WaitingApproval, are matched by comparing against the same resource strings, so they map
        /// back to themselves.
        /// </summary>
        private string GetStatusTypeDescriptionByCode(string code)
        {
            if (code == "AP")
            {
                return AppResource.AP;
            }

            if (code == "X")
            {
                return AppResource.X;
            }

            if (code == "DO")
            {
                return AppResource.DO;
            }

            if (code == "MO")
            {
                return AppResource.MO;
            }

            if (code == "BL")
            {
                return AppResource.BL;
            }

            if (code == "EX")
            {
                return AppResource.EX;
            }

            if (code == "NS")
            {
                return AppResource.NS;
            }

            if (code == "UN")
            {
                return AppResource.UN;
            }

            if (code == "RP")
            {
                return AppResource.RP;
            }

            if (code == "NV")
            {
                return AppResource.NV;
            }

            if (code == AppResource.Available)
            {
                return AppResource.Available;
            }

            if (code == AppResource.WaitingApproval)
            {
                return AppResource.WaitingApproval;
            }

            return AppResource.All;
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Runs the blocking API call on a worker task so the UI thread stays free. It uses the
        /// server set just before and the stored authentication ticket.
        /// </summary>
        private async Task<List<string>> getTaskData()
        {
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(server);

                var ticket = new DataAuthentication().GetAuthentication().Ticket;

                return api.GetListCourseType(ticket);
            });
        }

        /// <summary>
        /// Handler for the category picker. A new category resets the subcategory to (0, "All"),
        /// since the old subcategory may not belong to it.
        /// </summary>
        void SelectedCategory(object sender, (int id, string description) e)
        {
            this.filter.Category = e;
            this.filter.SubCategory = (0, AppResource.All);

            lblCategory.Text = this.filter.Category.description;
            lblCategory.FontAttributes = this.filter.Category.description == AppResource.All ? FontAttributes.None : FontAttributes.Bold;

            lblSubCategory.Text = this.filter.SubCategory.description;
            // The reset subcategory is always "All", so its label is never bold here.
            lblSubCategory.FontAttributes = FontAttributes.None;
        }

        /// <summary>
        /// Handler for the subcategory picker. The event carries both category and subcategory, so
        /// the category is replaced too and both labels stay in step.
        /// </summary>
        void SelectedSubCategory(object sender, ((int id, string description) category, (int id, string description) subcategory) e)
        {
            this.filter.Category = e.category;
            this.filter.SubCategory = e.subcategory;

            lblCategory.Text = this.filter.Category.description;
            lblCategory.FontAttributes = this.filter.Category.description == AppResource.All ? FontAttributes.None : FontAttributes.Bold;

            lblSubCategory.Text = this.filter.SubCategory.description;
            lblSubCategory.FontAttributes = this.filter.SubCategory.description == AppResource.All ? FontAttributes.None : FontAttributes.Bold;
        }

        /// <summary>
        /// PopulateFields must run before ApplyFilter, or the delegate would receive course and
        /// status values from before this visit.
        /// </summary>
        void btnFilter_Clicked(object sender, EventArgs e)
        {
            PopulateFields();

            // The delegate gets the same filter instance this page edited. If the caller passed
            // one in, the caller's object has already been changed.
            this.delegateFilterCoursesPage.ApplyFilter(this.filter);

            Navigation.PopAsync(true);
        }

        #endregion

        #region Interface

        /// <summary>
        /// Callback to the page that opened this one. ApplyFilter gets the edited filter from the
        /// Filter button, or null from the remove action.
        /// </summary>
        public interface IFilterCoursesPage
        {
            void ApplyFilter(FilterCourse filter);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Filter state passed between this page and its caller. CourseType is a code or display
        /// text depending on the FilterCourseTypeCode feature. StatusType is a code, the Available
        /// or WaitingApproval text, or the "All" text. Category and SubCategory are id/description
        /// pairs, and the default uses id 0 with the "All" text.
        /// </summary>
        public class FilterCourse
        {
            public string CourseType { get; set; }

            public string StatusType { get; set; }

            public (int id, string description) Category { get; set; }

            public (int id, string description) SubCategory { get; set; }
        }

        #endregion
    }
}
