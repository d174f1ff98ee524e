/*
 * Shows a searchable, grouped list of pending assessments that refreshes on pull and loads more as
 * you scroll, and opens the one the user taps. Initialize builds the search bar, the grouped
 * ListView and an empty-state label, then calls LoadData. LoadData fetches one page through
 * getTaskData on a background task, replaces or merges `list`, and regroups it with SetupList as
 * the ListView source. The search, refresh, text-clear and item-appearing handlers share
 * pageIndex, pageOldId and isAppearing: resets zero the paging state before a fresh load, and
 * reaching the last row advances it for an incremental load. Taps come back through
 * CellViewAssessmentOnClick, which opens either a web page or a course detail.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using NorroTec.Core.Api;
using NorroTec.Core.Model;
using NorroTec.Core.Data;
using NorroTec.Core.Base;
using NorroTec.Core.Business;
using NorroTec.Core.CellView;
using static NorroTec.Core.CellView.CellViewAssessment;
using NorroTec.Core.Resource;
using System.Threading.Tasks;

namespace NorroTec.Core.Page
{
	public class ListAssessmentPage : ContentPageBase, ICellViewAssessment
	{
		#region "Attributes"

		/// <summary>
		/// Accumulated assessments across all loaded pages; a fresh load replaces it and an
		/// incremental load merges into it.
		/// </summary>
		protected List<Model.Assessment> list;
		/// <summary>
		/// When true, pull-to-refresh skips the reload and only clears this flag.
		/// </summary>
		protected bool searchText;
		/// <summary>
		/// Set before each reload so the next ItemAppearing event is ignored, which keeps
		/// rebuilding ItemsSource from requesting another page at once.
		/// </summary>
		protected bool isAppearing;
		protected SearchBar searchBar;
		protected ListView lstAssessment;
		protected Label lblDataNotFound;

		/// <summary>
		/// Zero-based page number passed to the API; it is read when the background task runs, not
		/// when the task is created.
		/// </summary>
		protected int pageIndex;
		/// <summary>
		/// RowNum of the last item that triggered a page request, so the same item appearing again
		/// does not request that page twice.
		/// </summary>
		protected int pageOldId;

		#endregion

		#region "Properties"

		public static string TitlePage
		{
			get
			{
				return AppResource.MyAssessment;
			}
		}

		public static string IconNamePage
		{
			get
			{
				return Utility.GetResourceNavigationBar("ic_assessment_light.png", "ic_assessment_dark.png");
			}
		}

		public static string IconNameMenu
		{
			get
			{
				return "ic_assessment_light.png";
			}
		}

		public static string IconNameHome
		{
			get
			{
				return Utility.GetResourceHome("ic_assessment_light.png", "ic_assessment_dark.png");
			}
		}

		#endregion

		#region Init

		#region GetInstance

		/// <summary>
		/// Returns the instance from ictrl when a custom one is registered, otherwise a plain
		/// ListAssessmentPage.
		/// </summary>
		public static ListAssessmentPage GetInstance()
		{
			if (!ictrl.HasCustom())
			{
				return new ListAssessmentPage();
			}
			else
			{
				return ictrl.GetInstance();
			}
		}

		#endregion

		/// <summary>
		/// Page size sent to the API, and also the threshold for paging: a list shorter than this
		/// never requests a further page.
		/// </summary>
		protected int pageCount = 20;

		#region Constructors

		[IoCConstructor]
		protected ListAssessmentPage()
		{
			// PreInit runs first so the title and icon are set before Initialize builds the layout
			// and starts the first load.
			PreInit();
			Initialize();
			TrackAppPage("ListAssessmentPage");
		}

		#endregion

		#region PreInit

		public virtual void PreInit()
		{
			Title = TitlePage;
			Icon = IconNamePage;

			BackHome = true;

			this.BackgroundColor = Color.White;
		}

		#endregion

		#region Initialize

		public virtual void Initialize()
		{
			searchText = false;

			searchBar = new SearchBar
			{
				Placeholder = AppResource.Search,
				BackgroundColor = Color.White,
				HeightRequest = 45
			};
			searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
			searchBar.TextChanged += searchBar_TextChanged;

			// ListView
			lstAssessment = new ListView()
			{
				HasUnevenRows = true,
				IsGroupingEnabled = true,
				GroupHeaderTemplate = new DataTemplate(() => new CellViewAssessmentHeader()),
				ItemTemplate = new DataTemplate(() => new CellViewAssessment
				{
					delegateCellViewAssessment = this
				}),
				SeparatorColor = Skin.SeparatorListViewColorDefault,
				IsPullToRefreshEnabled = true,
				BackgroundColor = Color.Transparent
			};

			lstAssessment.RefreshCommand = new Command(() =>
			{
				if (!searchText)
				{
					pageIndex = 0;
					pageOldId = 0;
					LoadData(null);

					lstAssessment.IsRefreshing = false;
				}

				searchText = false;
			});

			lstAssessment.ItemAppearing += lstAssessment_ItemAppearing;

			lblDataNotFound = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsVisible = false,
				Text = AppResource.AssessmentNotFound
			};

			// StackLayout
			StackLayout stackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			stackLayout.Children.Add(searchBar);
			stackLayout.Children.Add(lstAssessment);
			stackLayout.Children.Add(lblDataNotFound);

			// Suppresses paging for the first appearing event caused by the initial load.
			isAppearing = true;
			this.createLayout(stackLayout);

			LoadData();
		}

		#endregion

		#region SetList

		/// <summary>
		/// Groups items by AssessmentTypeDescription with a linear Find and keeps groups in
		/// first-seen order; each group's code and course type come from its first item. Example:
		/// descriptions A, B, A give two groups, A with items 1 and 3 and B with item 2. An empty
		/// input gives an empty list.
		/// </summary>
		protected List<AssessmentType> SetupList(List<Model.Assessment> listAssessment)
		{
			List<AssessmentType> assessmentTypes = new List<AssessmentType>();

			for (int i = 0; i < listAssessment.Count; i++)
			{
				Model.Assessment itemAssessment = listAssessment[i];
				AssessmentType result = assessmentTypes.Find(item => item.AssessmentTypeDescription == itemAssessment.AssessmentTypeDescription);

				if (result == null)
				{
					result = new AssessmentType() { AssessmentTypeCode = itemAssessment.AssessmentType, CourseType = itemAssessment.CourseType };
					result.Add(itemAssessment);
					assessmentTypes.Add(result);
				}
				else
				{
					result.Add(itemAssessment);
				}
			}

			return assessmentTypes;
		}

		#endregion

		#region LoadData

		/// <summary>
		/// async void, so callers do not wait for it and every exception is handled here. The
		/// increment flag only chooses between merging and replacing `list`.
		/// </summary>
		public virtual async void LoadData(string searchText = null, bool increment = false)
		{
			try
			{
				if (!increment)
				{
					IsLoading = true;
				}
				else
				{
					IsLoading = true;
				}

				searchBar.Text = searchText;

				// The server is fetched once and then reused by all the API helpers.
				if (this.server == null)
				{
					this.server = await getServerAsync();
				}

				// The fetch starts before `list` is read, so oldList is the list as it was before
				// this page arrives.
				Task<List<Model.Assessment>> task = getTaskData(searchText);

				if (increment && list != null)
				{
					var oldList = list;
					var resultList = await task;

					list = new List<Model.Assessment>();
					list.AddRange(oldList);
					list.AddRange(resultList);
					// Removes duplicate RowNums by keeping the first entry, which is the old one,
					// then sorts by latest expiration first. Example: old rows 1–20 and new rows
					// 20–40 give 40 distinct rows.
					list = list.GroupBy(d => d.RowNum).Select(s => s.First()).OrderByDescending(o => o.ExpirationDate).ToList();
				}
				else
				{
					var resultList = await task;
					list = resultList;
				}

				lstAssessment.ItemsSource = SetupList(list);

				// Exactly one of the label and the list is visible.
				lblDataNotFound.IsVisible = list.Count == 0;
				lstAssessment.IsVisible = list.Count != 0;
			}
			catch (ExceptionBase ex)
			{
                // ExceptionBase carries a message meant for display; other failures get fixed
                // texts.
                DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
			catch (WebException)
			{
				DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
			catch (Exception)
			{
				DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
			finally
			{
				IsLoading = false;
				lstAssessment.IsRefreshing = false;
			}
		}

        /// <summary>
        /// Resets paging and reloads without search text; OnAppearing calls it.
        /// </summary>
        public void Refresh()
        {
            pageIndex = 0;
            pageOldId = 0;
            LoadData();
        }

        /// <summary>
        /// Runs the blocking API call on a pool thread, using the stored authentication ticket
        /// together with the current pageIndex and pageCount.
        /// </summary>
        protected virtual async Task<List<Model.Assessment>> getTaskData(string searchText = null)
		{
			return await Task.Factory.StartNew(() =>
			{
				ApiAssessment apiAssessment = new ApiAssessment(server);
				return apiAssessment.GetListAssessmentPending(new DataAuthentication().GetAuthentication().Ticket, pageIndex, pageCount, searchText);
			});
		}

		protected virtual async Task<List<Model.Course>> getTaskCourse(int courseId, int enrollmentId)
		{
			return await Task.Factory.StartNew(() =>
			{
				ApiCourse apiCourse = new ApiCourse(server);
				// Asks for enrollments of one course and enrollment with page 0 and size 999;
				// callers use only the first result.
				return apiCourse.GetListAllEnrollments(new DataAuthentication().GetAuthentication().Ticket, courseId, enrollmentId, null, null, 0, 999);
			});
		}

        /// <summary>
        /// Returns the test-container URL for the enrollment; callers treat null or empty as
        /// nothing to open.
        /// </summary>
        protected virtual async Task<string> GetEnrollmentAssessmentTestContainer(string assessmentID, int enrollmentID, string enrollmentGuid, int classID)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse apiCourse = new ApiCourse(server);
                return apiCourse.GetEnrollmentAssessmentTestContainer(new DataAuthentication().GetAuthentication().Ticket, assessmentID, enrollmentID, enrollmentGuid, classID);
            });
        }

        #endregion

        #region OnAppearing

        protected override void OnAppearing()
        {
            // The flag is set after a test container page is opened from this list, so returning
            // to the page reloads it once and then clears the flag.
            if (CourseCommom.Refresh)
            {
                Refresh();
                CourseCommom.Refresh = false;
            }
        }

        #endregion

        #region lstAssessment_ItemAppearing

        public void lstAssessment_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			// The type check skips group header objects.
			if (!isAppearing && e.Item is Model.Assessment)
			{
				Model.Assessment assessment = e.Item as Model.Assessment;
                if (assessment != null && list != null)
                {
                    // Loads the next page only when the visible item is the current last row, that
                    // row has not already triggered a request, and the list holds at least a full
                    // page. Example: with 20 items, the last row appearing sets pageIndex to 1 and
                    // pageOldId to that RowNum; with 12 items, nothing happens.
                    if (assessment.RowNum == list[list.Count - 1].RowNum && assessment.RowNum != pageOldId && list.Count >= pageCount)
                    {
                        pageIndex++;
                        pageOldId = assessment.RowNum;
                        LoadData(searchBar.Text?.Trim(), true);
                    }
                }
			}

			// Cleared on every event, so the suppression lasts for one event only.
			isAppearing = false;
		}

		#endregion

		#region searchBar_SearchButtonPressed

		/// <summary>
		/// A new search restarts from the first page with the trimmed text.
		/// </summary>
		public void searchBar_SearchButtonPressed(object sender, EventArgs e)
		{
			pageIndex = 0;
			pageOldId = 0;

			isAppearing = true;
			LoadData(searchBar.Text?.Trim());
		}

		#endregion

		#region searchBar_TextChanged

		protected virtual void searchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Reloads the unfiltered list only when the text goes from non-empty to empty, for
			// example when the clear button is used; typing alone does not search.
			if (e.NewTextValue == string.Empty)
			{
				var oldValue = e.OldTextValue;

				if (!string.IsNullOrEmpty(oldValue) && oldValue.Length >= 1)
				{
					pageIndex = 0;
					pageOldId = 0;

					isAppearing = true;
					LoadData();
				}
			};
		}

		#endregion

		#region CellViewAssessmentOnClick

		public async void CellViewAssessmentOnClick(Model.Assessment assessment)
		{
			try
			{
				IsLoading = true;

                // Returns early when the access period is not valid; finally still clears
                // IsLoading.
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                {
                    return;
                }

				CourseBusiness courseBusiness = CourseBusiness.GetInstance(this);

				// Type "R" asks the server for a container URL for this enrollment and opens it
				// only when one comes back.
				if (assessment.AssessmentType == "R")
				{
					var url = await GetEnrollmentAssessmentTestContainer(assessment.AssessmentID, assessment.EnrollmentID, assessment.EnrollmentGuid, assessment.ClassID);

					if (!string.IsNullOrEmpty(url))
					{
						TrackAppPage("AssessmentView", assessment.AssessmentID, "AssessmentID", false, true);

						// Adds a tmp parameter with the current ticks, so each open gets a
						// different query value.
						var tmp = "&tmp=" + System.DateTime.Now.Ticks.ToString();

						WebPage webPage = WebPage.GetInstance(url, tmp, assessment.CourseShortName, false, false, null, false, true);
						await Navigation.PushAsync(webPage);
					}
				}
				else
				{
					// Course type "ASS" opens the detail of the first enrollment found; nothing
					// opens when none is found.
					if (assessment.CourseType == "ASS")
					{
						var courses = await getTaskCourse(assessment.CourseID, assessment.EnrollmentID);
						var course = courses != null && courses.Count > 0 ? courses[0] : null;

						if (course != null)
						{
							courseBusiness.OpenDetail(course, course.LastEnroll);
						}
					}
					else
					{
						// Without a stored TestContainerUrl it falls back to the course detail;
						// otherwise it opens the URL directly.
						if (string.IsNullOrEmpty(assessment.TestContainerUrl)) {
							var courses = await getTaskCourse(assessment.CourseID, assessment.EnrollmentID);
							var course = courses != null && courses.Count > 0 ? courses[0] : null;

							if (course != null)
							{
                                courseBusiness.OpenDetail(course, course.LastEnroll);
                            }
						}
                        else
                        {
                            TrackAppPage("AssessmentView", assessment.AssessmentID, "AssessmentID", false, true);

                            WebPage webPage = WebPage.GetInstance(assessment.TestContainerUrl, null, assessment.CourseShortName, false, false, null, false, true);
                            await Navigation.PushAsync(webPage);

							// Marks the list for a reload on the next OnAppearing.
							CourseCommom.Refresh = true;
                        }
					}
				}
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

		#endregion

		#endregion

		protected static InstancesController<ListAssessmentPage> ictrl = new InstancesController<ListAssessmentPage>();
	}
}
