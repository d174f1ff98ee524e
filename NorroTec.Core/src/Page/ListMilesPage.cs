/*
 * Shows the signed-in user's miles statement as a searchable list with pull-to-refresh and a
 * balance bar under it. Initialize builds the search bar, list, balance bar and not-found label,
 * then calls LoadData. LoadData resolves the server once, fetches the score and the statement on
 * background tasks and binds them. Typing in the search bar filters the loaded list in memory
 * without calling the server. The searchText flag links the two: the filter sets it before forcing
 * a list refresh so the refresh command skips reloading, and the command clears it again.
 */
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

namespace NorroTec.Core.Page
{
    public class ListMilesPage : ContentPageBase
    {
        #region - Variables -

        static InstancesController<ListMilesPage> ictrl = new InstancesController<ListMilesPage>();
        /// <summary>
        /// Full statement from the last successful load. The search filter always works from this
        /// copy, not from what is currently displayed.
        /// </summary>
        protected List<UserMilesStatement> list;
        /// <summary>
        /// True while a search-triggered refresh is in progress; RefreshCommand reads it and resets
        /// it.
        /// </summary>
        protected bool searchText;
        protected bool isAppearing;

        #endregion

        #region - Inicialization -

        public static string TitlePage { get { return AppResource.MilesStatement; } }
        /// <summary>
        /// Each icon property passes a light and a dark file name to Utility, except the menu icon,
        /// which is always the light file.
        /// </summary>
        public new static string IconNamePage => Utility.GetResourceNavigationBar("ic_miles_light.png", "ic_miles_dark.png");
        public static string IconNameMenu => "ic_miles_light.png";
        public static string IconNameHome => Utility.GetResourceHome("ic_miles_light.png", "ic_miles_dark.png");
        protected SearchBar searchBar;
        protected ListView lstMiles;
        protected Xamarin.Forms.Label lblScore;
        protected Xamarin.Forms.Label lblScoreDescription;
        protected StackLayout layScore;
        protected Xamarin.Forms.Label lblDataNotFound;

        /// <summary>
        /// Without a custom registration the page is built directly; otherwise ictrl creates it
        /// through constructor index 0 with no arguments.
        /// </summary>
        public static ListMilesPage GetInstance()
        {
            if (!ictrl.HasCustom())
                return new ListMilesPage();
            else
                return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected ListMilesPage()
        {
            PreInit();
            Initialize();
            TrackAppPage("ListMilesPage", null);
        }

        public virtual void PreInit()
        {
            Title = TitlePage;
            Icon = IconNamePage;
            BackHome = true;
            this.BackgroundColor = Xamarin.Forms.Color.White;
        }

        protected virtual void Initialize()
        {
            searchText = false;
            var custom = CustomizationApp.GetCustomization();

            searchBar = new SearchBar()
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 45,
            };
            searchBar.TextChanged += searchBar_TextChanged;


            // The item template and header come from virtual methods, so a subclass can swap the
            // cell or the top spacer.
            lstMiles = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = GetCellViewTemplate(),
                SeparatorVisibility = SeparatorVisibility.None,
                Header = GetHeaderListView(),
                IsPullToRefreshEnabled = true,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };

            // The BeginRefresh call in the search handler also reaches this command. When
            // searchText is set, the reload is skipped and only the flag is cleared, so filtering
            // never refetches data.
            lstMiles.RefreshCommand = new Command(() =>
            {
                if (!searchText)
                {
                    LoadData();
                    lstMiles.IsRefreshing = false;
                }
                searchText = false;
            });

            lstMiles.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                if (e.Item == null)
                    return;

                ((ListView)sender).SelectedItem = null;
            };

            lblDataNotFound = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = AppResource.DataNotFound
            };

            lblScoreDescription = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = custom.NavigationBarTextColor,
                Text = "Saldo:"
            };

            lblScore = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = custom.NavigationBarTextColor,
            };


            // The balance bar uses the navigation bar colours and stays hidden until a load
            // returns at least one statement row.
            layScore = new StackLayout()
            {
                HeightRequest = 44,
                Padding = new Thickness(15, 0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = custom.NavigationBarBackgroundColor,
                IsVisible = false,
                Children = { lblScoreDescription, lblScore },
            };

            var layPage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { searchBar, lstMiles, layScore, lblDataNotFound },
            };
            isAppearing = true;
            createLayout(layPage);
            LoadData();
        }

        protected virtual DataTemplate GetCellViewTemplate()
        {
            return new DataTemplate(() =>
            {
                return new CellViewMiles();
            });
        }

        /// <summary>
        /// An empty 20-unit-high layout that gives the list some top spacing.
        /// </summary>
        protected virtual object GetHeaderListView()
        {
            return new StackLayout()
            {
                HeightRequest = 20,
            };
        }


        #endregion

        #region - Method -

        protected virtual async void LoadData()
        {
            try
            {
                IsLoading = true;
                // The server is resolved only on the first load, and both API tasks reuse it.
                if (server == null)
                    server = await getServerAsync();

                // The score is awaited before the statement. If fetching the score fails, the
                // statement load is skipped and the previous list stays bound.
                var score = await getTaskScore();

                list = await getTaskData();
                lstMiles.ItemsSource = list;

                // The score text is set even when the list is empty, but the bar holding it stays
                // hidden in that case.
                lblScore.Text = score.ToString();

                // The list and the balance bar share one visibility: both show only for a
                // non-empty statement, and otherwise the not-found label replaces them.
                lstMiles.IsVisible = layScore.IsVisible = list != null && list.Count > 0;
                lblDataNotFound.IsVisible = !(lstMiles.IsVisible);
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
                lstMiles.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Both fetches run the blocking ApiMiles call on a task-pool thread and read the auth
        /// ticket fresh. They use the server field that LoadData resolves, so they rely on it being
        /// set first.
        /// </summary>
        protected async Task<List<UserMilesStatement>> getTaskData()
        {
            return await Task<List<UserMilesStatement>>.Factory.StartNew(() =>
            {
                ApiMiles request = new ApiMiles(server);
                return request.GetUserMilesStatement(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected async Task<int> getTaskScore()
        {
            return await Task<int>.Factory.StartNew(() =>
            {
                ApiMiles request = new ApiMiles(server);
                return request.GetUserMilesScore(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing before the first load finishes does nothing, since there is no list to filter
            // yet.
            if (list != null)
            {
                List<UserMilesStatement> result = new List<UserMilesStatement>();
                // Set before BeginRefresh so that the refresh command it triggers skips LoadData.
                searchText = true;
                try
                {
                    lstMiles.BeginRefresh();
                    // Blank or whitespace text restores the full list. Otherwise matching on
                    // ObjectDescription ignores case because both sides are upper-cased, so "fly"
                    // matches "Flight bonus".
                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                        result = list;
                    else
                    {
                        string text = e.NewTextValue.ToUpper();
                        result = list.FindAll((UserMilesStatement s) => s.ObjectDescription.ToUpper().Contains(text));
                    }
                    lstMiles.ItemsSource = result;
                }
                finally
                {
                    // EndRefresh sits in finally so the spinner stops even if filtering throws.
                    lstMiles.EndRefresh();
                }
                // Jumps to the first match without animation, so the results start at the top of
                // the view.
                if (result != null && result.Count > 0)
                    lstMiles.ScrollTo(result[0], ScrollToPosition.Start, false);
            }
        }


        #endregion
    }
}
