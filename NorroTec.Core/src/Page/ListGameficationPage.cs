/*
 * Shows the top-level gamification list and routes a tapped item to registration, an agreement
 * page or the game page. The constructor runs PreInit, then Initialize, which builds the search
 * bar, the list through SetLstGame and the empty-state label, then starts LoadData. LoadData
 * fetches all games through ApiGame.ListGames and switches between the list and the empty label.
 * The list reloads on pull-to-refresh and whenever the page reappears after a first load. A tap
 * first checks the access period and storage-write permission. It then registers or accepts the
 * agreement through a background API call and pushes GameficationPage.
 */
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.CellView;
using NorroTec.Core.Data;
using NorroTec.Core.Helpers;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace NorroTec.Core.Page
{
    public class ListGameficationPage : ContentPageBase
    {
        private static InstancesController<ListGameficationPage> ictrl = new InstancesController<ListGameficationPage>();
        private List<GameficationItem> list;
        protected SearchBar searchBar;
        /// <summary>
        /// Set by the search handler and consumed by RefreshCommand, so the BeginRefresh inside a
        /// search does not start a server reload.
        /// </summary>
        private bool searchText = false;
        private bool isAppearing;
        /// <summary>
        /// Becomes true once the first LoadData finishes, whether it succeeded or failed;
        /// OnAppearing reloads only after that.
        /// </summary>
        private bool hasLoad;
        protected ListView lstGame;
        protected StackLayout content;
        protected Label lblDataNotFound;

        public static String TitlePage
        {
            get { return AppResource.Gamefication; }
        }

        /// <summary>
        /// Passes both a light and a dark icon name to Utility.GetResourceNavigationBar, which
        /// picks the one to use; IconNameHome does the same through Utility.GetResourceHome.
        /// </summary>
        public static String IconNamePage
        {
            get { return Utility.GetResourceNavigationBar("ic_gamefication_light.png", "ic_gamefication_dark.png"); }
        }

        public static String IconNameMenu
        {
            get { return "ic_gamefication_light.png"; }
        }

        public static String IconNameHome
        {
            get { return Utility.GetResourceHome("ic_gamefication_light.png", "ic_gamefication_dark.png"); }
        }

        /// <summary>
        /// Builds the page directly unless ictrl.HasCustom() is true; then ictrl builds it through
        /// constructor index 0 with no arguments.
        /// </summary>
        public static ListGameficationPage GetInstance()
        {
            if (!ictrl.HasCustom())
            {
                return new ListGameficationPage();
            }

            return ictrl.GetInstance(0, null);
        }

        [IoCConstructor(0)]
        protected ListGameficationPage() : base()
        {
            this.PreInit();

            this.Initialize();

            this.TrackAppPage("ListGamefication");
        }

        public virtual void PreInit()
        {
            this.Title = ListGameficationPage.TitlePage;
            this.Icon = ListGameficationPage.IconNamePage;
            this.BackHome = true;
            this.BackgroundColor = Color.White;
        }

        protected virtual void Initialize()
        {
            this.searchText = false;

            this.searchBar = new SearchBar
            {
                Placeholder = AppResource.Search,
                BackgroundColor = Color.Transparent,
                HeightRequest = 45,
            };

            this.searchBar.TextChanged += this.searchBar_TextChanged;

            this.lblDataNotFound = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Text = "Nenhum registro encontrado.",
            };

            this.content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            this.content.Children.Add(this.searchBar);
            this.content.Children.Add(this.SetLstGame());
            this.content.Children.Add(this.lblDataNotFound);

            this.isAppearing = true;
            this.createLayout(this.content);

            this.LoadData();
        }
        /// <summary>
        /// Overridable hooks for the row template and list header; the default header is an empty
        /// 20-unit-high spacer above the first row.
        /// </summary>
        protected virtual DataTemplate GetCellViewTemplate()
        {
            return new DataTemplate(() => new CellViewGamefication());
        }

        protected virtual Object GetHeaderListView()
        {
            return new StackLayout
            {
                HeightRequest = 20
            };
        }

        /// <summary>
        /// Must run before LoadData, which writes lstGame's ItemsSource, IsVisible and
        /// IsRefreshing; Initialize calls it while filling the layout.
        /// </summary>
        private ListView SetLstGame()
        {
            this.lstGame = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = this.GetCellViewTemplate(),
                SeparatorVisibility = SeparatorVisibility.Default,
                Header = this.GetHeaderListView(),
                IsPullToRefreshEnabled = true,
                BackgroundColor = Color.Transparent
            };

            // In Xamarin.Forms, BeginRefresh also runs RefreshCommand, so the search handler
            // triggers this command. With searchText true it skips the reload and only resets the
            // flag, while a real pull reloads.
            this.lstGame.RefreshCommand = new Command(() =>
            {
                if (!this.searchText)
                {
                    this.LoadData();
                    // LoadData is async void, so this runs as soon as LoadData reaches its first
                    // await; its finally clears IsRefreshing again when loading ends.
                    this.lstGame.IsRefreshing = false;
                }
                this.searchText = false;
            });

            this.lstGame.ItemTapped += this.LstGame_ItemTapped;

            return this.lstGame;
        }

        /// <summary>
        /// Async void: callers such as the constructor, RefreshCommand and OnAppearing do not wait
        /// for it, and errors become alerts here.
        /// </summary>
        protected virtual async void LoadData()
        {
            try
            {
                this.IsLoading = true;

                if (this.server == null)
                {
                    this.server = await this.getServerAsync();
                }

                this.list = await this.getTaskData();
                this.lstGame.ItemsSource = this.list;

                // An empty result shows the label and hides the list; any items do the reverse.
                this.lblDataNotFound.IsVisible = this.list.Count == 0;
                this.lstGame.IsVisible = this.list.Count != 0;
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
                // The finally block marks the first load done and stops both the loading state and
                // the pull-to-refresh spinner, even after an error.
                this.hasLoad = true;
                this.IsLoading = false;
                this.lstGame.IsRefreshing = false;
            }
        }

        protected async Task<List<GameficationItem>> getTaskData()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiGame apiGame = new ApiGame(this.server);
                return apiGame.ListGames(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Runs the registration call on a task-pool thread; exceptions surface at the await in the
        /// caller's catch blocks, as in TaskAcceptAgreement.
        /// </summary>
        protected async Task TaskConfirmRegistration(int gameId)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiGame apiGame = new ApiGame(this.server);
                apiGame.ConfirmRegistration(new DataAuthentication().GetAuthentication().Ticket, gameId);
            });
        }

        protected async Task TaskAcceptAgreement(int gameId)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiGame apiGame = new ApiGame(this.server);
                apiGame.AcceptAgreement(new DataAuthentication().GetAuthentication().Ticket, gameId);
            });
        }

        /// <summary>
        /// Reloads each time the page reappears, e.g. after returning from GameficationPage, so
        /// registration state is refreshed. The first appearance during the initial load does
        /// nothing because hasLoad is still false.
        /// </summary>
        protected override void OnAppearing()
        {
            if (this.hasLoad)
            {
                this.LoadData();
            }
        }

        /// <summary>
        /// Filters by upper-cased Name substring; blank text restores the full list. The label and
        /// list visibility follow the result count: zero matches shows the label.
        /// </summary>
        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.list != null)
            {
                List<GameficationItem> findItems = new List<GameficationItem>();
                this.searchText = true;

                try
                {
                    this.lstGame.BeginRefresh();

                    if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        findItems = this.list;
                    }
                    else
                    {
                        var text = e.NewTextValue.ToUpper();
                        findItems = this.list.FindAll(s => (s.Name.ToUpper().Contains(text)));
                    }

                    this.lstGame.ItemsSource = findItems;

                    this.lblDataNotFound.IsVisible = findItems.Count == 0;
                    this.lstGame.IsVisible = findItems.Count != 0;
                }
                finally
                {
                    this.lstGame.EndRefresh();
                }

                if (findItems != null && findItems.Count > 0)
                {
                    lstGame.ScrollTo(findItems[0], ScrollToPosition.Start, false);
                }
            }
        }

        private async void LstGame_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item == null && !(e.Item is GameficationItem)) return;

                // Each gate returns without a message when the access period is not valid or
                // storage-write permission is not granted.
                if (!await UserBase.GetInstance().IsAccessPeriodValid()) return;

                if (!await Helpers.Permissions<Xamarin.Essentials.Permissions.StorageWrite>.GetPermissionAsync()) return;

                ((ListView)sender).SelectedItem = null;

                GameficationItem item = e.Item as GameficationItem;

                // An unregistered user goes to the agreement page only when ShowAgreement is true
                // and UrlAgreements is non-empty. For example, ShowAgreement true with an empty
                // URL falls through to the confirmation branch. A registered user sees
                // ErrorMessage instead of the game when it is set.
                if (!item.UserIsRegistered && item.ShowAgreement && !String.IsNullOrEmpty(item.UrlAgreements))
                {
                    var page = GameficationAgreementsPage.GetInstance(item);
                    // Registration on this path happens in the accept handler, subscribed on each
                    // new agreement page instance.
                    page.OnClickAccept += this.GameficationAgreementsPage_OnClickAccept;
                    await Navigation.PushAsync(page, true);
                }
                else if (!item.UserIsRegistered)
                {
                    // Answering No ends the tap without any API call; otherwise the loading state
                    // covers the registration call and is cleared in finally.
                    if (!(await DisplayAlert(AppResource.Confirm, AppResource.GameficationConfirmRegistration, AppResource.Yes, AppResource.No))) return;

                    this.IsLoading = true;

                    await this.TaskConfirmRegistration(item.GameID);

                    await Navigation.PushAsync(GameficationPage.GetInstance(item), true);
                }
                else
                {
                    if (!String.IsNullOrEmpty(item.ErrorMessage))
                    {
                        await DisplayAlert(AppResource.Gamefication, item.ErrorMessage, AppResource.OK);
                        return;
                    }

                    await Navigation.PushAsync(GameficationPage.GetInstance(item), true);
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
                this.IsLoading = false;
            }
        }

        /// <summary>
        /// Raised by the agreement page with the chosen item; accepts the agreement through the API
        /// and then opens the game, mapping errors to the same alerts as the tap handler.
        /// </summary>
        private async void GameficationAgreementsPage_OnClickAccept(object sender, GameficationItem e)
        {
            this.IsLoading = true;
            try
            {
                await this.TaskAcceptAgreement(e.GameID);
                await Navigation.PushAsync(GameficationPage.GetInstance(e), true);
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
                this.IsLoading = false;
            }
        }
    }
}
