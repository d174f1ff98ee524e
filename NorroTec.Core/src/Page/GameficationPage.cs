/*
 * Shows the detail of one gamification game: a header with the game name, a points badge and a
 * carousel of its rankings, above a grouped list of objects, badges and awards fetched from the
 * server. The constructor builds the views and starts LoadData. LoadData resolves the server once,
 * fetches the game info on a background task and turns it into list groups through Setup. After
 * the first load has finished, each OnAppearing reloads the list and, through Refresh, re-reads
 * the game list to update the points badge. Tapping a listed object opens its course or library
 * document, and the optional toolbar button opens the game's help page in a web view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorroTec.Core.Base;
using NorroTec.Core.CellDataTemplate;
using NorroTec.Core.CellView;
using NorroTec.Core.Model;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.View;
using NorroTec.Core.Data;
using NorroTec.Core.Business;
using NorroTec.Core.Api;
using System.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroTec.Core.Resource;
using NorroTec.Core.Font;
using CarouselView.FormsPlugin.Abstractions;

namespace NorroTec.Core.Page
{
    public class GameficationPage : ContentPageBase
    {
        private static InstancesController<GameficationPage> ictrl = new InstancesController<GameficationPage>();
        public static GameficationPage GetInstance(GameficationItem game)
        {
            // When ictrl reports a custom registration, the page is built through the constructor
            // marked IoCConstructors.First with the same game argument; otherwise this class is
            // created directly.
            if (ictrl.HasCustom()) return ictrl.GetInstance((int)IoCConstructors.First, game);
            return new GameficationPage(game);
        }

        /// <summary>
        /// Stays false until the first LoadData reaches its finally block, whether it succeeded or
        /// not; OnAppearing checks it so the first appearance does not start a second load
        /// alongside the one the constructor began.
        /// </summary>
        private bool hasLoad = false;
        /// <summary>
        /// Replaced by Refresh when the server's game list holds an entry with the same GameID, so
        /// later reads of points see the newer object.
        /// </summary>
        private GameficationItem game;
        /// <summary>
        /// Kept as a field so Refresh can change the points text without rebuilding the list
        /// header.
        /// </summary>
        private Badge bdgPoints;
        private ListView listView;

        [IoCConstructor((int)IoCConstructors.First)]
        protected GameficationPage(GameficationItem game)
        {
            this.game = game;
            // Order matters: game must be assigned first, because Initialize reads game.Name and
            // game.UrlHelp to build the header and toolbar and then starts the first load.
            PreInit();
            Initialize();
            this.TrackAppPage("GameficationPage", game.GameID, "GameId");
        }

        private void PreInit()
        {
            this.BackgroundColor = Color.White;
            this.Title = AppResource.Detail;
        }

        private void Initialize()
        {
            // Grouping is enabled, so ItemsSource must be a list of groups; Setup supplies
            // GameficationInfoHeader objects, each rendered with CellViewGameficationInfoHeader as
            // its header.
            this.listView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Header = this.GetListHeader(),
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return new CellViewGameficationInfoHeader();
                }),
                ItemTemplate = new CellDataTemplateGameficationInfo(),
                SeparatorColor = Skin.SeparatorListViewColorDefault,
                IsPullToRefreshEnabled = false,
            };
            // LoadData is async void, so IsRefreshing is reset as soon as the load starts rather
            // than when it ends; the page's IsLoading flag covers the wait.
            listView.RefreshCommand = new Command(() =>
            {
                this.LoadData();
                listView.IsRefreshing = false;
            });
            listView.ItemTapped += ListView_ItemTapped;

            // The help button is added only when the game has a help URL; its icon depends on
            // whether the navigation bar is configured as light.
            if (!string.IsNullOrEmpty(this.game.UrlHelp))
                this.ToolbarItems.Add(new ToolbarItem
                {
                    Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_action_help_light.png" : "ic_action_help_dark.png",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() =>
                    {
                        this.OpenHelp();
                    }),
                });
            this.createLayout(listView);
            // The first load starts only after createLayout has placed the list, so results
            // arriving later have a view to fill.
            this.LoadData();
        }

        /// <summary>
        /// Builds a horizontal bar in the navigation-bar colours: the game name (up to two lines)
        /// stacked over the points badge on the left, and a 100-wide carousel of the game's
        /// rankings on the right, hidden when HasRankings is false. It is built once; afterwards
        /// only bdgPoints changes.
        /// </summary>
        private Xamarin.Forms.View GetListHeader()
        {
            var lblTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = this.game.Name,
                FontSize = 18,
                MaxLines = 2,
                FontAttributes = FontAttributes.Bold,
                TextColor = CustomizationApp.GetCustomization().NavigationBarTextColor,
            };

            this.bdgPoints = new Badge(28, 12)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                BoxColor = Color.Black,
                TextColor = Color.White,
                Text = this.game.PointsDescription,
            };

            var layHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 15, 0, 15),
                Children =
                {
                    lblTitle,
                    this.bdgPoints,
                },
            };
            var carouselView = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100,
                HeightRequest = 120,
                ShowIndicators = true,
                ItemsSource = this.game.Rankings,
                IsVisible = this.game.HasRankings,
                Orientation = CarouselViewOrientation.Horizontal,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new GameficationRankingView(false, this.game.GameID);
                }),
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = CustomizationApp.GetCustomization().NavigationBarBackgroundColor,
                Spacing = 5,
                Padding = new Thickness(10, 5),
                Children =
                {
                    layHeader,
                    carouselView,
                }
            };
        }

        /// <summary>
        /// Fetches the full game list and picks the entry whose GameID matches this page's game. If
        /// one is found, it replaces the stored game and the badge shows its points; if none
        /// matches, nothing changes. Any exception is swallowed, so a failed refresh leaves the
        /// previous points on screen. The title and the rankings carousel keep their
        /// construction-time values.
        /// </summary>
        private async void Refresh()
        {
            try
            {
                var gameFound = (await this.getTaskGame()).Where(x => x.GameID == this.game.GameID).FirstOrDefault();
                if (gameFound != null)
                {
                    this.game = gameFound;
                    this.bdgPoints.Text = this.game.PointsDescription;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Virtual and async void, so callers cannot await it. It shows the loading indicator,
        /// resolves the server only when the field is still null (later loads reuse it), fetches
        /// the game info and replaces the list's ItemsSource with the groups built by Setup.
        /// </summary>
        protected virtual async void LoadData()
        {
            try
            {
                IsLoading = true;
                if (this.server == null)
                    this.server = await this.getServerAsync();
                GameficationInfo item = await this.getTaskData();
                this.listView.ItemsSource = this.Setup(item);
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
                // Set even after an error, so later appearances still trigger reloads.
                this.hasLoad = true;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds the grouped list source in a fixed order: objects, badges, awards. The objects
        /// group is always present; when Objects is null or empty, it holds a single
        /// ItemInformation carrying the "not found" text. The badges and awards groups are added
        /// only when non-empty. Example: 3 objects, no badges and 2 awards give two groups, the
        /// first with 3 rows and the second with one row that wraps both awards. A null item throws
        /// before any group is built.
        /// </summary>
        protected List<GameficationInfoHeader> Setup(GameficationInfo item)
        {
            List<GameficationInfoHeader> result = new List<GameficationInfoHeader>();

            if (item.Objects != null && item.Objects.Count > 0)
            {
                GameficationInfoHeader gfHeader = new GameficationInfoHeader() { Symbol = FontAwesome.FADatabase, Title = AppResource.GameficationObject };
                gfHeader.AddRange(item.Objects);
                result.Add(gfHeader);
            }
            else
            {
                GameficationInfoHeader gfHeader = new GameficationInfoHeader() { Symbol = FontAwesome.FADatabase, Title = AppResource.GameficationObject };
                gfHeader.AddRange(new List<ItemInformation>() { new ItemInformation() { Description = AppResource.GameficationObjectsNotFound } });
                result.Add(gfHeader);
            }

            if (item.Badges != null && item.Badges.Count > 0)
            {
                GameficationInfoHeader gfHeader = new GameficationInfoHeader() { Symbol = FontAwesome.FACubes, Title = AppResource.GameficationBadges };
                // One GameficationInfoGroup wraps the whole badge collection, so the group holds a
                // single row rather than one row per badge.
                var gfGroup = new GameficationInfoGroup<GameficationBadge>() { Data = item.Badges };
                gfHeader.AddRange(new List<GameficationInfoGroup<GameficationBadge>>() { gfGroup });
                result.Add(gfHeader);
            }

            if (item.Awards != null && item.Awards.Count > 0)
            {
                GameficationInfoHeader gfHeader = new GameficationInfoHeader() { Symbol = FontAwesome.FATrophy, Title = AppResource.GameficationAwards };
                var gfGroup = new GameficationInfoGroup<GameficationAward>() { Data = item.Awards };
                gfHeader.AddRange(new List<GameficationInfoGroup<GameficationAward>>() { gfGroup });
                result.Add(gfHeader);
            }

            return result;
        }

        /// <summary>
        /// Records the help view, then opens the help page. Every "~/" is removed from UrlHelp, the
        /// result gets a leading "/" and a trailing "&amp;MobileVisualization=true". Example:
        /// "~/Help.aspx?id=5" becomes "/Help.aspx?id=5&amp;MobileVisualization=true". The page is
        /// pushed on the navigation of the page's content.
        /// </summary>
        private async void OpenHelp()
        {
            this.TrackAppPage("HelpView", game.GameID, "GameID", false, true);
            var pageHelp = WebPage.GetInstance(string.Format("/{0}&MobileVisualization=true", this.game.UrlHelp.Replace("~/","")), "",
                AppResource.Help, false);
            await this.Content.Navigation.PushAsync(pageHelp, true);
        }

        /// <summary>
        /// Looks up the course by ID, uses only the first result and opens its detail with the
        /// latest enrollment; a null or empty result shows an open-failure alert instead.
        /// </summary>
        protected virtual async void OpenCourse(int courseId)
        {
            IsLoading = true;
            try
            {
                var courses = await this.getTaskCourses(courseId);
                if (courses != null && courses.Count > 0)
                {
                    var courseBusiness = CourseBusiness.GetInstance(this);
                    var enrollClass = courses[0].LastEnroll;
                    var course = courses[0];

                    // A course of type WEB, ASS or VID with no enrollment is enrolled
                    // automatically, but only when exactly one class comes back. If
                    // CreateEnrollment returns the enum's default value, the courses are fetched
                    // again so the new enrollment is passed on. With zero or several classes, or
                    // any other result, the detail opens with a null enrollment.
                    if (enrollClass == null && (course.CourseType == "WEB" || course.CourseType == "ASS" || course.CourseType == "VID"))
                    {
                        var classes = await this.getTaskClass(course.CourseID);
                        if (classes?.Count == 1)
                        {
                            var resultCreateEnrollment = await courseBusiness.CreateEnrollment(course, classes[0].ClassID);
                            if (resultCreateEnrollment == default(CourseBusiness.CourseBusinessAction))
                            {
                                courses = await this.getTaskCourses(courseId);
                                // Only the enrollment is taken from the new fetch; course still
                                // refers to the object from the first lookup.
                                enrollClass = courses[0].LastEnroll;
                            }
                        }
                    }
                    courseBusiness.OpenDetail(course, enrollClass, true, true);
                }    
                else
                    await this.DisplayAlert(AppResource.Gamefication, AppResource.GameficationObjectOpenFail, AppResource.OK);
            }
            catch (ExceptionBase ex)
            {
                await this.DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            }
            catch (WebException ex)
            {
                await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                // Unexpected errors here are titled with the authentication caption, unlike
                // LoadData, which uses the generic error caption.
                await this.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Fetches the library document with this ID and hands the first result to LibraryBusiness
        /// to open; a null or empty result shows the same open-failure alert as OpenCourse.
        /// </summary>
        protected virtual async void OpenDocument(int documentId)
        {
            IsLoading = true;
            try
            {
                var documents = await this.getTaskDocuments(documentId);
                if (documents != null && documents.Count > 0)
                {
                    var document = documents[0];
                    LibraryBusiness.GetInstance(this).Open(document);
                }
                else
                    await this.DisplayAlert(AppResource.Gamefication, AppResource.GameficationObjectOpenFail, AppResource.OK);
            }
            catch (ExceptionBase ex)
            {
                await this.DisplayAlert(AppResource.Error, ex.Message, AppResource.OK);
            }
            catch (WebException ex)
            {
                await this.DisplayAlert(AppResource.Connection, AppResource.ConnectionError, AppResource.OK);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(AppResource.Authentication, AppResource.ErrorGenericMessage, AppResource.OK);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Each fetch runs its synchronous API call on a Task.Factory task so the UI thread is not
        /// blocked. The authentication ticket is read inside the task, and this.server must already
        /// have been set by LoadData.
        /// </summary>
        protected async Task<GameficationInfo> getTaskData()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiGame api = new ApiGame(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.GetGameInfo(ticket, this.game.GameID);
            });
        }

        protected async Task<List<GameficationItem>> getTaskGame()
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiGame api = new ApiGame(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.ListGames(ticket);
            });
        }

        protected async Task<List<Course>> getTaskCourses(int courseId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiCourse api = new ApiCourse(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.GetListAllEnrollments(ticket, courseId, null, null, null, 0, 1, null);
            });
        }

        protected async Task<List<DocumentLibrary>> getTaskDocuments(int documentId)
        {
            return await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.GetListDocumentLibrary(ticket, null, null, SortLibraryPage.SortLibraryField.SortByPublishDate, 0, 1, null, documentId);
            });
        }

        /// <summary>
        /// Sends a hit for a document, with the broadcast flag and the given percentage, on a
        /// background task, and returns no result.
        /// </summary>
        protected async Task TaskSaveHit(bool isBroadcast, int documentId, double percentage)
        {
            await Task.Factory.StartNew(() =>
            {
                ApiDocumentsLibrary api = new ApiDocumentsLibrary(this.server);
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                api.SaveHit(ticket, isBroadcast, documentId, percentage);
            });
        }

        protected virtual async Task<List<Class>> getTaskClass(int courseId)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Unlike the other fetches, this one takes its server from a new DataServer
                // instead of the page's server field.
                ApiCourse api = new ApiCourse(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.GetListClasses(ticket, courseId, 0, 2, null, true);
            });
        }

        #region OVERRIDE METHODS

        /// <summary>
        /// Skipped until the first load has finished. After that, Refresh and LoadData both start
        /// without being awaited and run concurrently.
        /// </summary>
        protected override void OnAppearing()
        {
            if (this.hasLoad)
            {
                this.Refresh();
                this.LoadData();
            }

        }

        #endregion

        #region EVENTS METHODS
        /// <summary>
        /// Only GameficationObject rows react. An invalid access period ends the handler before the
        /// selection is cleared.
        /// </summary>
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is GameficationObject)
            {
                if (!await UserBase.GetInstance().IsAccessPeriodValid())
                    return;
                var gamefication = e.Item as GameficationObject;
                // Needs an ObjectID and a status other than NOT_DONE. Type 1 opens a course, type
                // 2 opens a library document, and any other type does nothing.
                if (gamefication.ObjectID != null && gamefication.Status != TypeGameficationObjectStatus.NOT_DONE)
                    switch (gamefication.ObjectType)
                    {
                        case 1: //COURSE
                            this.OpenCourse((int)gamefication.ObjectID);
                            break;
                        case 2: //DOCUMENT LIBRARY
                            this.OpenDocument((int)gamefication.ObjectID);
                            break;
                    }

            }
            ((ListView)sender).SelectedItem = null;

        }
        #endregion
    }
}
