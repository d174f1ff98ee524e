/*
 * Lays out the home screen: a video thumbnail player above a two-by-two grid of navigation
 * buttons, over a white backdrop that fills the page. The phone and tablet overrides differ only
 * in the thumbnail height they pass to SetLayout, which builds the view tree and hands it to
 * createLayout. Buttons are built through the virtual GetHomeButtonCustom, so a subclass can
 * change them. Four helpers query ApiHistoricCategory for permission flags, each on a background
 * task with a freshly read server and ticket.
 */
using NorroTec.CellView;
using NorroTec.Api;
using NorroTec.Core.Base;
using Xamarin.Forms;
using NorroTec.Core.Data;
using NorroTec.Model;
using NorroTec.Core.Page;
using NorroTec.Core.Resource;
using NorroTec.View;
using System;
using System.Threading.Tasks;

namespace NorroTec.Page
{
    /// <summary>
    /// Responsável pela exibição da tela inicial do aplicativo.
    /// </summary>
    public class HomePage : Core.Page.HomePage
    {
        /// <summary>
        /// Overrides the inherited flag with false for this page.
        /// </summary>
        protected override bool IsHomeNew
        {
            get { return false; }
        }

        /// <summary>
        /// Runs only the base constructor, so unlike the delegate overload it does not call PreInit
        /// or Initialize or record page tracking.
        /// </summary>
        public HomePage():base(){}

        public HomePage(IHomePage delegateHomePage) : base()
        {
            // PreInit runs before Initialize, and tracking is recorded only after both have
            // finished.
            this.PreInit();
            this.Initialize(delegateHomePage);
            TrackAppPage("HomePage");
        }

        /// <summary>
        /// Phones get a 200-unit thumbnail player; the tablet override passes 350, which is the
        /// only difference between the two.
        /// </summary>
        protected override void TargetIdiomPhone(IHomePage delegateHomePage)
        {
            this.SetLayout(delegateHomePage, 200);
        }

        protected override void TargetIdiomTablet(IHomePage delegateHomePage)
        {
            this.SetLayout(delegateHomePage, 350);
        }

        /// <summary>
        /// Splits the four buttons into two horizontal rows. The top row ends-and-expands and the
        /// bottom row starts-and-expands, which draws the two rows toward each other in the middle
        /// of their stack, 30 units apart.
        /// </summary>
        private async void SetLayout(Core.Page.HomePage.IHomePage delegateHomePage, int heightThumbnailPlayerView)
        {
            var cBackground = Color.White;
            var cButtonBackground = Color.FromHex("#0268ab");

            var topLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                    GetHomeButtonCustom(delegateHomePage, typeof(ListCoursesCustomPage), cButtonBackground, "ic_course_home.png", ListCoursesCustomPage.TitleCustomPage),
                    GetHomeButtonCustom(delegateHomePage, typeof(ListTrackPage), cButtonBackground, "ic_track_home.png", ListTrackPage.TitlePage)
                }
            };

            var botLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                    GetHomeButtonCustom(delegateHomePage, typeof(ListCoursesCertificateCustomPage), cButtonBackground, ListCoursesCertificateCustomPage.IconNameHome, ListCoursesCertificateCustomPage.TitlePage),
                    GetHomeButtonCustom(delegateHomePage, typeof(VideosPage), cButtonBackground, VideosPage.IconNameHome, VideosPage.TitlePage)
                }
            };

            // A ScrollView keeps the thumbnail and both rows reachable when the screen is shorter
            // than their combined height. On a tablet that height is 350 + 140 + 140 + 20 padding
            // + 30 spacing = 680 units.
            var scrollButtons = new ScrollView();
            scrollButtons.Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    ThumbnailPlayerView.GetInstance("logo.png", AppResource.Videos, typeof(VideosPage), heightThumbnailPlayerView, null, "Custom.Mobile.LibraryTag.MobileVideos", ThumbnailPlayerView.TypeMediaDetail.Center),
                    new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding= new Thickness(0, 10,0, 10 ),
                        Spacing = 30,
                        Children = { topLayout, botLayout}
                    }
                }
            };

            // An image with only a background colour, used as a full-size backdrop.
            var back = new Image()
            {
                Aspect = Aspect.Fill,
                BackgroundColor = cBackground
            };

            // Both children get the same constraints: origin 0,0 with the parent's width and
            // height. The scroll view is added second, so it draws over the backdrop.
            var relativeLayout = new RelativeLayout();

            relativeLayout.Children.Add(back,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
                );

            relativeLayout.Children.Add(
                scrollButtons,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
                );

            this.createLayout(relativeLayout);

        }

        /// <summary>
        /// Every button is a fixed 140 by 140 with black text on white, and the filter is null
        /// unless the caller passes one.
        /// </summary>
        protected virtual HomeButtonCustomView GetHomeButtonCustom(IHomePage delegateHomePage, Type targetType, Color textColor, string iconName, string text, string filter = null)
        {
            var btn = new HomeButtonCustomView(delegateHomePage, Color.White)
            {
                HeightRequest = 140,
                WidthRequest = 140,
                Icon = iconName,
                Text = text,
                TextColor = Color.Black,
                TargetType = targetType,
                Filter = filter
            };
            return btn;
        }

        /// <summary>
        /// Each of the four helpers here follows one pattern: a new ApiHistoricCategory on the
        /// server from DataServer, the ticket from stored authentication, and a blocking call run
        /// through Task.Factory.StartNew so the awaiting caller is not held.
        /// </summary>
        protected async Task<bool> GetTaskHasHistoricCategoryAdmin()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                ApiHistoricCategory api = new ApiHistoricCategory(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.HasTaskHasHistoricCategoryAdmin(ticket);
            });
        }

        protected async Task<bool> GetTaskHasHistoricCategoryConsult()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                ApiHistoricCategory api = new ApiHistoricCategory(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.HasTaskHistoricCategoryConsult(ticket);
            });
        }

        /// <summary>
        /// Returns whatever IsManager reports for the current ticket.
        /// </summary>
        protected async Task<bool> GetIsManager()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                ApiHistoricCategory api = new ApiHistoricCategory(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.IsManager(ticket);
            });
        }

        /// <summary>
        /// Returns whatever HasAccess reports for the current ticket.
        /// </summary>
        protected async Task<bool> GetHasAccess()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                ApiHistoricCategory api = new ApiHistoricCategory(new DataServer().GetServer());
                string ticket = new DataAuthentication().GetAuthentication().Ticket;
                return api.HasAccess(ticket);
            });
        }
    }
}
