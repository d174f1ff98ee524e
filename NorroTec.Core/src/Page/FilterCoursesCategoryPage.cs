/*
 * Presents a searchable list of course categories, fetched from the course API on a background
 * task, with an "All" entry of id 0 prepended. The category the user taps is reported through the
 * Selected event, and the page then pops itself off the navigation stack. Search text filters the
 * cached list in memory by case-insensitive substring, without another API call. The searchText
 * flag keeps the refresh command that BeginRefresh triggers from reloading data during a filter.
 * The constructor runs PreInit and then Initialize, which builds the controls and starts the first
 * load.
 */
namespace NorroTec.Core.Page
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using NorroTec.Core.Api;
    using NorroTec.Core.Base;
    using NorroTec.Core.Data;
    using NorroTec.Core.Model;
    using NorroTec.Core.Resource;

    using Xamarin.Forms;

    public class FilterCoursesCategoryPage : ContentPageBase
    {
        private static InstancesController<FilterCoursesCategoryPage> ictrl = new InstancesController<FilterCoursesCategoryPage>();
        /// <summary>
        /// Builds the page directly unless ictrl reports a custom registration; in that case ictrl
        /// creates it with index 0, the same 0 that tags the constructor, passing the category id
        /// through.
        /// </summary>
        public static FilterCoursesCategoryPage GetInstance(int categoryIdSelected)
        {
            if (!ictrl.HasCustom())
            {
                return new FilterCoursesCategoryPage(categoryIdSelected);
            }
            return ictrl.GetInstance(0, categoryIdSelected);
        }

        /// <summary>
        /// Receives the tapped category's id and name; id 0 stands for the "All" entry.
        /// </summary>
        public System.EventHandler<(int id, string name)> Selected;

        /// <summary>
        /// Used to preselect the list row; it must be 0 or an id the API returns, since otherwise
        /// First throws and the generic error alert appears.
        /// </summary>
        protected int categoryIdSelected;
        /// <summary>
        /// Set by every search text change and cleared by the next run of the refresh command, so a
        /// refresh caused by filtering skips LoadData.
        /// </summary>
        protected bool searchText;
        protected bool isAppearing;
        protected List<CourseCategory> list;

        protected SearchBar searchBar;
        protected ListView lstCategories;
        protected Label lblDataNotFound;

        [IoCConstructor(0)]
        protected FilterCoursesCategoryPage(int categoryIdSelected)
        {
            this.categoryIdSelected = categoryIdSelected;
            PreInit();
            Initialize();
            this.TrackAppPage("FilterCoursesCategoryPage");
        }

        public virtual void PreInit()
        {
            this.Title = AppResource.SelectCategory;
            this.BackgroundColor = Color.White;
        }

        public virtual void Initialize()
        {
            searchText = false;

            this.searchBar = new SearchBar
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45
            };
            this.searchBar.TextChanged += searchBar_TextChanged;

            this.lstCategories = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => { return new Core.CellView.CellViewCourseCategory(); }),
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent,
            };
            // A user pull-to-refresh reloads from the API; when the refresh came from the search
            // handler, only the flag is reset.
            this.lstCategories.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    LoadData();
                    this.lstCategories.IsRefreshing = false;
                }
                searchText = false;
            });
            this.lstCategories.ItemTapped += lstCategories_ItemTapped;

            this.lblDataNotFound = new Label
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResource.DataNotFound
            };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                     this.searchBar,
                     this.lstCategories,
                     this.lblDataNotFound
                }
            };

            isAppearing = true;
            createLayout(layout);
            LoadData();
        }

        /// <summary>
        /// Runs as async void, so callers do not wait; each failure is shown as an alert chosen by
        /// exception type, and IsLoading is always cleared in finally.
        /// </summary>
        private async void LoadData()
        {
            IsLoading = true;
            try
            {
                list = await getTaskData();
                // Added on every load after the fetch, so the "All" option is always first and the
                // preselect can find id 0.
                list.Insert(0, new CourseCategory { CategoryID = 0, CategoryName = AppResource.All });
                this.lstCategories.ItemsSource = list;
                this.lblDataNotFound.IsVisible = list.Count == 0;
                this.lstCategories.IsVisible = list.Count != 0;
                this.lstCategories.SelectedItem = list.First(item => item.CategoryID == categoryIdSelected);
            }
            catch (ExceptionBase ex)
            {
                await DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (System.Net.WebException ex)
            {
                await DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Moves the blocking API call off the UI thread and passes the ticket of the current
        /// stored authentication.
        /// </summary>
        private async Task<List<CourseCategory>> getTaskData()
        {
            return await Task.Factory.StartNew(() =>
            {
                var json = new ApiCourse(getServer());
                return json.GetListCourseCategories(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (list != null)
            {
                // Filtering always starts from the full cached list, so deleting characters widens
                // the result again.
                List<CourseCategory> listLocal = new List<CourseCategory>();
                searchText = true;
                try
                {
                    this.lstCategories.BeginRefresh();
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // Empty or whitespace text shows the full list again, "All" entry
                        // included.
                        listLocal = list;
                    }
                    else
                    {
                        // Both sides are upper-cased, so for example "mat" and "MATH" match; the
                        // "All" entry is filtered like any other.
                        var text = e.NewTextValue.ToUpper();
                        listLocal = list.FindAll(s => s.CategoryName.ToUpper().Contains(text));
                    }
                    this.lstCategories.ItemsSource = listLocal;
                }
                finally
                {
                    this.lstCategories.EndRefresh();
                }

                // Jumps without animation to the first match, so results are visible from the top.
                if (listLocal != null && listLocal.Count > 0)
                {
                    this.lstCategories.ScrollTo(listLocal[0], ScrollToPosition.Start, false);
                }
            }
        }

        private void lstCategories_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items of any other type are ignored; Selected fires before PopAsync, which is not
            // awaited.
            if (e.Item is CourseCategory item)
            {
                var itemRet = (item.CategoryID, item.CategoryName);
                this.Selected?.Invoke(this, itemRet);
                this.Navigation.PopAsync();
            }
        }
    }
}
