/*
 * Shows a searchable list of badge entries for one badge item passed in by the caller. The
 * constructor first stores the badge and sets the page title in PreInit, then Initialize builds
 * the search bar, list and hidden label and starts LoadData. LoadData resolves the server if
 * needed and fetches the entries on a background task through ApiGame.ListGameBadge, keyed by the
 * badge's Group, GameID and GameBadgeID. The fetched list is kept so that typing in the search bar
 * can filter it locally without another request.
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

namespace NorroTec.Core.Page
{
    public class ListGameficationBadgePage : ContentPageBase
    {
        protected static InstancesController<ListGameficationBadgePage> ictrl = new InstancesController<ListGameficationBadgePage>();
        private GameficationBadge itemBadge;
        private List<GameficationBadge> list;
        private bool searchText = false;
        protected SearchBar searchBar;
        protected ListView lstGame;
        protected StackLayout content;
        protected Label lblDataNotFound;

        /// <summary>
        /// Builds the page directly unless ictrl.HasCustom() is true; then ictrl builds it with
        /// index 0, matching the [IoCConstructor(0)] constructor, and the badge as its only
        /// argument.
        /// </summary>
        public static ListGameficationBadgePage GetInstance(GameficationBadge itemBadge)
        {
            if (!ictrl.HasCustom())
            {
                return new ListGameficationBadgePage(itemBadge);
            }

            return ictrl.GetInstance(0, new Object[] { itemBadge });
        }

        [IoCConstructor(0)]
        protected ListGameficationBadgePage(GameficationBadge itemBadge)
        {
            // PreInit has to come first because LoadData, started at the end of Initialize, reads
            // itemBadge in getTaskData; PreInit also reads itemBadge.Name, so a null badge throws
            // here.
            this.PreInit(itemBadge);
            this.Initialize();

            this.TrackAppPage("ListGameficationBadgePage");
        }

        public virtual void PreInit(GameficationBadge itemBadge)
        {
            this.itemBadge = itemBadge;
            this.Title = itemBadge.Name;
            this.BackHome = false;
            this.BackgroundColor = Color.White;
        }

        public virtual void Initialize()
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

            this.lstGame = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = new DataTemplate(() => new CellViewGameficationBadge()),
                IsPullToRefreshEnabled = false,
                BackgroundColor = Color.Transparent,
            };

            this.lstGame.ItemSelected += this.LstGame_ItemSelected;

            this.content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };

            this.content.Children.Add(this.searchBar);
            this.content.Children.Add(this.lstGame);
            this.content.Children.Add(this.lblDataNotFound);

            this.createLayout(this.content);

            this.LoadData();
        }

        /// <summary>
        /// Being async void, this returns to the constructor at its first await, and every failure
        /// is turned into an alert inside it rather than reaching the caller.
        /// </summary>
        protected virtual async void LoadData()
        {
            try
            {
                this.IsLoading = true;

                // The server is fetched once and reused by later calls, since getTaskData passes
                // it to ApiGame.
                if (this.server == null)
                {
                    this.server = await this.getServerAsync();
                }

                // Until this assignment completes, list stays null and the search handler ignores
                // typing.
                this.list = await this.getTaskData();
                this.lstGame.ItemsSource = list;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase shows its own message, WebException a generic connection message,
                // and anything else a generic error; IsLoading is cleared in every case.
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

        protected async Task<List<GameficationBadge>> getTaskData()
        {
            // Runs the synchronous API call on a task-pool thread so the UI thread is not blocked;
            // the authentication ticket is read when that task runs.
            return await Task.Factory.StartNew(() =>
            {
                ApiGame apiGame = new ApiGame(this.server);
                return apiGame.ListGameBadge(new DataAuthentication().GetAuthentication().Ticket, this.itemBadge.Group, this.itemBadge.GameID, this.itemBadge.GameBadgeID);
            });
        }

        private void LstGame_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection is cleared at once, so tapping a row leaves no highlighted item and the
            // same row can be tapped again.
            this.lstGame.SelectedItem = null;
        }

        /// <summary>
        /// Filters the loaded list by Name; e.g. typing "ouro" becomes "OURO" and keeps every item
        /// whose upper-cased Name contains it.
        /// </summary>
        protected void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.list != null)
            {
                List<GameficationBadge> findItems = new List<GameficationBadge>();
                this.searchText = true;

                try
                {
                    this.lstGame.BeginRefresh();

                    // Empty or whitespace text puts back the full loaded list rather than an empty
                    // filter result.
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
                }
                finally
                {
                    // EndRefresh sits in finally so the refreshing state is ended even if
                    // filtering throws, e.g. on an item whose Name is null.
                    this.lstGame.EndRefresh();
                }

                // Scrolling to the first match runs after the refresh ends, and only when at least
                // one item matched.
                if (findItems != null && findItems.Count > 0)
                {
                    lstGame.ScrollTo(findItems[0], ScrollToPosition.Start, false);
                }
            }
        }
    }
}
