/*
 * Lets the user pick a course subcategory within one fixed category and reports the choice through
 * the Selected event before popping the page. The constructor stores the category and the
 * preselected subcategory, builds a search bar over a list view, and starts LoadData, which
 * fetches the subcategories on a worker task and puts a synthetic "All" row at the top. Typing in
 * the search bar swaps the list's items for a filtered copy of the loaded list, and the searchText
 * flag stops the pull-to-refresh command from reloading during that swap. Tapping a row raises
 * Selected with both the category and the subcategory pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorroTec.Core.Data;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using NorroTec.Core.Model;

namespace NorroTec.Core.Page
{
    public class FilterCoursesSubCategoryPage : ContentPageBase
    {
        /// <summary>
        /// Raised on tap with the tapped row's category pair and subcategory pair; for the "All"
        /// row the subcategory ID is 0.
        /// </summary>
        public EventHandler<((int CategoryID, string CategoryName), (int SubCategoryID, string SubCategoryName))> Selected;

        protected (int CategoryID, string Category) category;
        /// <summary>
        /// A value of 0 preselects the synthetic "All" row that LoadData inserts.
        /// </summary>
        protected int subCategoryIdSelected = 0;

        /// <summary>
        /// Set by searchBar_TextChanged just before it calls BeginRefresh, so the refresh command
        /// knows the refresh came from filtering and skips reloading; the command clears it again.
        /// </summary>
        protected bool searchText;
        protected bool isAppearing;

        protected List<CourseSubCategory> list;

        protected SearchBar searchBar;
        protected ListView lstSubCategories;

        protected Label lblDataNotFound;

        private static InstancesController<FilterCoursesSubCategoryPage> ictrl = new InstancesController<FilterCoursesSubCategoryPage>();
        /// <summary>
        /// Without a custom registration in ictrl the page is built directly; otherwise the
        /// arguments are passed as an array in the constructor's parameter order.
        /// </summary>
        public static FilterCoursesSubCategoryPage GetInstance((int CategoryID, string Category) category, int subCategoryIdSelected)
        {
            if (!ictrl.HasCustom())
                return new FilterCoursesSubCategoryPage(category, subCategoryIdSelected);
            return ictrl.GetInstance(0, new object[] { category, subCategoryIdSelected });
        }

        [IoCConstructor]
        protected FilterCoursesSubCategoryPage((int CategoryID, string Category) category, int subCategoryIdSelected)
        {
            // The fields are set before Initialize runs, because Initialize calls LoadData, which
            // reads both of them.
            this.category = category;
            this.subCategoryIdSelected = subCategoryIdSelected;

            PreInit();
            Initialize();
            TrackAppPage("FilterCoursesSubCategoryPage");
        }

        public virtual void PreInit()
        {
            Title = AppResource.SelectSubCategory;
            BackgroundColor = Color.White;
        }

        public virtual void Initialize()
        {
            searchText = false;

            searchBar = new SearchBar { Placeholder = AppResource.Search, BackgroundColor = Color.Transparent, HeightRequest = 45 };
            searchBar.TextChanged += searchBar_TextChanged;

            lstSubCategories = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(() => { return new CellView.CellViewCourseSubCategory(); }), IsPullToRefreshEnabled = true, BackgroundColor = Color.Transparent };
            lstSubCategories.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    // On a user pull the data is fetched again, and the spinner is cleared only on
                    // this path.
                    LoadData();
                    lstSubCategories.IsRefreshing = false;
                }
                searchText = false;
            });
            lstSubCategories.ItemTapped += lstSubCategories_ItemTapped;

            lblDataNotFound = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, IsVisible = false, Text = AppResource.DataNotFound };

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { searchBar, lstSubCategories, lblDataNotFound }
            };

            isAppearing = true;
            createLayout(content);

            LoadData();
        }

        /// <summary>
        /// Declared async void so it can be started from Initialize and the refresh command without
        /// awaiting. Errors show an alert instead of propagating, and IsLoading is always reset in
        /// finally.
        /// </summary>
        private async void LoadData()
        {
            IsLoading = true;

            try
            {
                list = await getTaskData();
                // The "All" row takes ID 0 and the current category, so it is at index 0 even when
                // the server returns no subcategories.
                list.Insert(0, new CourseSubCategory { CategoryID = category.CategoryID, CategoryName = category.Category, SubCategoryID = 0, SubCategoryName = AppResource.All });
                lstSubCategories.ItemsSource = list;
                lblDataNotFound.IsVisible = list.Count == 0;
                lstSubCategories.IsVisible = list.Count != 0;

                // First throws when no row has the stored ID, and the generic catch then shows the
                // error alert. For example, an ID of 0 selects "All".
                lstSubCategories.SelectedItem = list.First(item => item.SubCategoryID == this.subCategoryIdSelected);
            }
            catch (ExceptionBase ex)
            {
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
            }
        }

        private async Task<List<CourseSubCategory>> getTaskData()
        {
            // Runs the blocking API call on a worker thread. The awaits then resume on the UI
            // context, so LoadData can touch the controls.
            return await Task.Factory.StartNew(() =>
            {
                var api = new ApiCourse(getServer());
                var data = new DataAuthentication();

                return api.GetListCourseSubCategories(data.GetAuthentication().Ticket, this.category.CategoryID);
            });
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (list != null)
            {
                List<CourseSubCategory> lstFilter = new List<CourseSubCategory>();

                this.searchText = true;
                try
                {
                    lstSubCategories.BeginRefresh();

                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // Empty or whitespace text restores the full loaded list, including "All".
                        lstFilter = this.list;
                    }
                    else
                    {
                        // The match ignores case by upper-casing both sides. For example, "mat"
                        // becomes "MAT" and matches "Mathematics".
                        string searchName = e.NewTextValue.ToUpper();
                        lstFilter = list.FindAll(s => s.SubCategoryName.ToUpper().Contains(searchName));

                    }

                    lstSubCategories.ItemsSource = lstFilter;
                }
                finally
                {
                    lstSubCategories.EndRefresh();
                }

                // After filtering, the first match is scrolled to the center without animation.
                if (lstFilter != null && lstFilter.Count > 0)
                {
                    lstSubCategories.ScrollTo(lstFilter[0], ScrollToPosition.Center, false);
                }
            }
        }

        void lstSubCategories_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as CourseSubCategory;
            if (item != null)
            {
                var category = (item.CategoryID, item.CategoryName);
                var subCategory = (item.SubCategoryID, item.SubCategoryName);

                Selected?.Invoke(this, (category, subCategory));

                // The pop is not awaited, so Selected handlers run while this page is still on the
                // stack.
                this.Navigation.PopAsync(true);
            }
        }
    }
}
