/*
 * Shows the signed-in user's avatar, name and miles score, with loading and retry states. The
 * constructor runs DefineStyle, Initialize and LoadData in that order. Style fields must be filled
 * before Initialize copies them into the controls, and LoadData toggles layouts that Initialize
 * creates. LoadData first resolves the server into a field, and the two worker-thread fetches that
 * follow read that field. Three layouts share one grid cell, and LoadData keeps only one of them
 * visible. Tapping the score badge opens the miles list, and tapping the refresh image runs
 * LoadData again.
 */
using System;
using System.Threading.Tasks;
using NorroTec.Core.Api;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class MilesScoreView : ContentView
    {
        /// <summary>
        /// Assigned by LoadData before GetTaskUserMobile and getTaskUserMilesScore run; both build
        /// their API clients from it.
        /// </summary>
        Server server;


        protected ImageCircle imgAvatar;
        protected Label lblUserName;
        protected Badge badMilesScore;
        protected StackLayout layUser;
        protected StackLayout layLoading;
        protected StackLayout layButtonRefresh;

        protected Color styleBackgroundColor;
        protected Color styleFontColor;
        /// <summary>
        /// DefineStyle does not assign this one, so an override must set it for the spinner to get
        /// a chosen color.
        /// </summary>
        protected Color styleLoadingColor;

        protected Color styleBadgeColor;
        protected string styleFontFamily;
        protected int styleHeightRequest;
        protected string styleImageRefresh;
        protected FontAttributes styleFontAttributes;

        /// <summary>
        /// Private registry consulted by GetInstance to choose between this class and a registered
        /// custom subclass.
        /// </summary>
        private static InstancesController<MilesScoreView> ictrl = new InstancesController<MilesScoreView>();

        public static MilesScoreView GetInstance()
        {
            if (!ictrl.HasCustom()) return new MilesScoreView();
            return ictrl.GetInstance();
        }

        [IoCConstructor]
        protected MilesScoreView()
        {
            // Order matters: Initialize reads the style fields, and LoadData touches layUser,
            // layLoading and layButtonRefresh, which would still be null if it ran earlier.
            DefineStyle();
            Initialize();
            LoadData();
        }

        protected virtual void DefineStyle()
        {
            styleBackgroundColor = Color.White;
            styleFontColor = Color.Black;
            styleBadgeColor = Color.Black;
            // Null lets the labels use the platform default font.
            styleFontFamily = null;
            styleHeightRequest = 85;
            styleImageRefresh = "ic_refresh.png";
            styleFontAttributes = FontAttributes.Bold;
        }

        protected virtual void Initialize()
        {
            imgAvatar = new ImageCircle
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                HeightRequest = 60,
                WidthRequest = 60
            };

            lblUserName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                FontFamily = styleFontFamily,
                TextColor = styleFontColor,
                FontSize = 16,
                FontAttributes = styleFontAttributes,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            badMilesScore = new Badge(25, 25, 14)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = styleFontFamily,
                TextColor = styleFontColor,
                BoxColor = styleBadgeColor,
                FontAttributes = styleFontAttributes
            };

            TapGestureRecognizer tapBadMilesScore = new TapGestureRecognizer();
            // Dims the badge for 50 ms as tap feedback, then pushes the miles list onto the
            // navigation stack of this view's Content.
            tapBadMilesScore.Tapped += async (sender, e) =>
            {
                this.badMilesScore.Opacity = 0.5;
                await Task.Delay(50);
                this.badMilesScore.Opacity = 1;

                await this.Content.Navigation.PushAsync(ListMilesPage.GetInstance());
            };
            badMilesScore.GestureRecognizers.Add(tapBadMilesScore);

            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                WidthRequest = 60,
                HeightRequest = 60,
                Color = styleLoadingColor,
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            layLoading = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 12),
                IsVisible = false,
                Children =
                {
                    activityIndicator,
                }
            };

            var imgRefresh = new Image
            {
                WidthRequest = 60,
                HeightRequest = 60,
                Source = styleImageRefresh,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            layButtonRefresh = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 12),
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    imgRefresh,
                }
            };
            var tapRefresh = new TapGestureRecognizer();
            // Runs the full load again; LoadData hides this button itself, so repeated taps only
            // start new loads.
            tapRefresh.Tapped += async (object sender, EventArgs e) =>
            {
                this.layButtonRefresh.Opacity = 0.5;
                await Task.Delay(50);
                this.layButtonRefresh.Opacity = 1;

                this.LoadData();
            };
            this.layButtonRefresh.GestureRecognizers.Add(tapRefresh);


            this.layUser = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 12, 10, 12),
                Margin = new Thickness(0),
                Spacing = 10,
                IsVisible = false,
                Children =
                {
                    imgAvatar,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        Children =
                        {
                            lblUserName,
                            badMilesScore
                        }
                    }
                }
            };


            // The grid has no row or column definitions, so all three layouts overlap in a single
            // cell, and their IsVisible flags decide which one shows.
            this.Content = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = this.styleBackgroundColor,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Children =
                {
                    layUser,
                    layLoading,
                    layButtonRefresh
                }
            };

        }

        Xamarin.Forms.View GetBorder(Color backgroundColor)
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
            };
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. Any failure in the three fetches
        /// or in the image load lands in the catch and shows the retry button, and finally always
        /// hides the spinner. The net result is that either the user panel or the retry button ends
        /// visible.
        /// </summary>
        protected virtual async void LoadData()
        {
            layUser.IsVisible = false;
            layLoading.IsVisible = true;
            layButtonRefresh.IsVisible = false;

            try
            {
                // Must finish before the next two calls, because they read the server field.
                server = await getTaskServer();
                UserMobile user = await this.GetTaskUserMobile();
                int score = await this.getTaskUserMilesScore();

                imgAvatar.Source = await ImageUtility.SourceAsync(user.AvatarUrl);
                lblUserName.Text = user.Name;
                // The "000" format pads to three digits: 7 becomes "Pontos: 007" and 42 becomes
                // "042". Longer values such as 1234 print in full.
                badMilesScore.Text = $"Pontos: {score.ToString("000")}";

                layUser.IsVisible = true;
            }
            catch (Exception)
            {
                layButtonRefresh.IsVisible = true;
            }
            finally
            {
                layLoading.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs the blocking API call on a worker thread, using the stored server and the ticket
        /// read from DataAuthentication at call time.
        /// </summary>
        protected async Task<UserMobile> GetTaskUserMobile()
        {
            return await Task<UserMobile>.Factory.StartNew(() =>
            {
                ApiUser api = new ApiUser(server);
                return api.GetUserMobile(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Same pattern as GetTaskUserMobile, but for the score; it is virtual so a subclass can
        /// change where the score comes from.
        /// </summary>
        protected virtual async Task<int> getTaskUserMilesScore()
        {
            return await Task<int>.Factory.StartNew(() =>
            {
                ApiMiles api = new ApiMiles(server);
                return api.GetUserMilesScore(new DataAuthentication().GetAuthentication().Ticket);
            });
        }

        /// <summary>
        /// Reads the configured server on a worker thread; LoadData stores the result for the calls
        /// that follow.
        /// </summary>
        protected virtual async Task<Server> getTaskServer()
        {
            return await Task<Server>.Factory.StartNew(() =>
            {
                DataServer data = new DataServer();
                return data.GetServer();
            });
        }
    }
}
