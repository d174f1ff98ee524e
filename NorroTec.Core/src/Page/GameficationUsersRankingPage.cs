/*
 * Shows the user ranking for one game, filtered by a domain family, as a list fetched from the
 * server. The constructor builds a pull-to-refresh list and a "data not found" panel in one stack,
 * then starts LoadData. LoadData resolves the server once, fetches the rankings on a background
 * task and shows the list or the empty panel, depending on whether any rows came back. Tapping the
 * empty panel gives brief visual feedback and loads again.
 */
using Xamarin.Forms;
using NorroTec.Core.Resource;
using NorroTec.Core.Base;
using System;
using NorroTec.Core.CellView;
using NorroTec.Core.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using NorroTec.Core.Data;
using NorroTec.Core.Api;
using System.Net;

namespace NorroTec.Core.Page
{
    public class GameficationUsersRankingPage : ContentPageBase
    {
        private static InstancesController<GameficationUsersRankingPage> ictrl = new InstancesController<GameficationUsersRankingPage>();
        public static GameficationUsersRankingPage GetInstance(int gameId, string domainFamily)
        {
            // When ictrl reports a custom registration, the page is built through the constructor
            // marked IoCConstructors.First with the same two arguments; otherwise this class is
            // created directly.
            if (ictrl.HasCustom()) return ictrl.GetInstance((int)IoCConstructors.First, gameId, domainFamily);
            return new GameficationUsersRankingPage(gameId, domainFamily);
        }

        protected int gameId;
        protected string domainFamily;
        private ListView listView;
        private StackLayout layDataNotFound;

        [IoCConstructor((int)IoCConstructors.First)]
        protected GameficationUsersRankingPage(int gameId, string domainFamily)
        {
            this.gameId = gameId;
            this.domainFamily = domainFamily;
            PreInit();
            Initialize();
            this.TrackAppPage("GameficationUsersRankingPage", gameId, "GameId");
        }

        private void PreInit()
        {
            this.BackgroundColor = Color.White;
            this.Title = AppResource.Ranking;
        }

        private void Initialize()
        {
            this.listView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.DarkGray,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new CellViewGamificationUserRanking();
                }),
                IsPullToRefreshEnabled = true,
            };
            // LoadData is async void, so the pull indicator is reset as soon as the reload starts;
            // IsLoading covers the wait.
            listView.RefreshCommand = new Command(() =>
            {
                LoadData();
                listView.IsRefreshing = false;
            });

            // Hidden at first; LoadData makes it visible only when a load returns zero rows, and
            // it then replaces the list on screen.
            this.layDataNotFound = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = AppResource.DataNotFound,
                    },
                }
            };
            var recognizerTag = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            // Dims the whole page to half opacity for 50 ms as tap feedback, then restores it and
            // reloads.
            recognizerTag.Tapped += async (sender, e) =>
            {
                this.Opacity = 0.5;
                await Task.Delay(50);
                this.Opacity = 1;
                this.LoadData();
            };
            layDataNotFound.GestureRecognizers.Add(recognizerTag);

            var layContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    listView,
                    layDataNotFound,
                }
            };

            this.createLayout(layContent);
            this.LoadData();
        }

        /// <summary>
        /// Virtual and async void, so callers cannot await it. The server is resolved only when the
        /// field is still null, and later loads reuse it.
        /// </summary>
        protected virtual async void LoadData()
        {
            try
            {
                IsLoading = true;
                if (this.server == null)
                    this.server = await this.getServerAsync();
                var lstResult = await this.getTaskData();
                this.listView.ItemsSource = lstResult;
                // After a successful load exactly one of the list and the empty panel is visible.
                // A null result throws at Count after ItemsSource was set, and the generic alert
                // is shown while the visibility stays as it was.
                this.listView.IsVisible = lstResult.Count > 0;
                this.layDataNotFound.IsVisible = lstResult.Count == 0;
            }
            catch (ExceptionBase ex)
            {
                // ExceptionBase messages are shown as they are; network failures get a fixed
                // connection message, and anything else a generic error.
                await this.DisplayAlert(AppResource.Connection, ex.Message, AppResource.OK);
            }
            catch (WebException ex)
            {
                await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(AppResource.Error, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        protected async Task<List<GameficationUserRanking>> getTaskData()
        {
            // Runs the synchronous ranking call on a background task with a freshly read ticket;
            // this.server must already be set by LoadData.
            return await Task.Factory.StartNew(() =>
            {
                ApiGame api = new ApiGame(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.ListGamificationUserRankings(ticket, this.gameId, this.domainFamily);
            });
        }
    }
}
