/*
 * Builds a tappable home-screen tile with an icon and a caption, laid out either as a horizontal
 * list row or as a centered square, chosen at construction. The constructor calls one builder
 * method, and that method creates the image, label and layout fields that the Icon, Text,
 * TextColor and Color properties read and write. Those properties therefore work only after the
 * builder has run. A tap briefly dims the tile and then asks the supplied home page to open
 * TargetType, if one is set.
 */
using static NorroTec.Core.Page.HomePage;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class HomeButtonView : ContentView
    {
        /// <summary>
        /// Picks the layout the constructor builds. Only Square is tested, so List and any other
        /// value give the list layout.
        /// </summary>
        public enum TypeScreen
        {
            List = 1,
            Square = 2
        }

        /// <summary>
        /// Assigned by whichever builder method the constructor calls. The properties below pass
        /// straight through to these controls.
        /// </summary>
        Image imgIcon;
        Label lblTitle;
        StackLayout layContent;

        public ImageSource Icon
        {
            get { return imgIcon.Source; }
            set { imgIcon.Source = value; }
        }


        /// <summary>
        /// Colors the whole tile by setting the background of the outermost stack, which is the one
        /// returned as Content.
        /// </summary>
        public Color Color
        {
            get { return layContent.BackgroundColor; }
            set { layContent.BackgroundColor = value; }
        }

        public Color TextColor
        {
            get { return lblTitle.TextColor; }
            set { lblTitle.TextColor = value; }
        }

        public string Text
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }


        /// <summary>
        /// The page type handed to the home page on tap. While it is null, a tap only gives the
        /// dimming feedback.
        /// </summary>
        public Type TargetType { get; set; }


        public HomeButtonView(IHomePage delegateHomePage, TypeScreen typeScreen)
        {
            if (typeScreen == TypeScreen.Square)
            {
                this.Content = GetHomeButtonViewSquare(delegateHomePage);
            }
            else
            {
                this.Content = GetHomeButtonViewList(delegateHomePage);
            }
        }

        /// <summary>
        /// Puts an 80-wide icon before a caption that fills the remaining row width. The 20-unit
        /// left padding sets the row's content in from the left edge.
        /// </summary>
        public Xamarin.Forms.View GetHomeButtonViewList(IHomePage delegateHomePage)
        {
            imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 80,
                Aspect = Aspect.AspectFit
            };

            lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center
            };

            layContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 5, 5, 5),
                Children = { imgIcon, lblTitle }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The row drops to half opacity for 50 ms as press feedback and is restored before
            // navigation is requested, so it is back at full opacity when the page opens.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                this.layContent.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.layContent.Opacity = 1;

                OpenPage(delegateHomePage);
            };
            this.layContent.GestureRecognizers.Add(tapGestureRecognizer);

            return layContent;
        }

        /// <summary>
        /// Stacks a 60 by 60 icon above the caption inside an inner stack that is centered within
        /// the outer one. This keeps the pair in the middle of whatever size the square is given.
        /// </summary>
        public Xamarin.Forms.View GetHomeButtonViewSquare(IHomePage delegateHomePage)
        {
            imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 60,
                WidthRequest = 60,
                Aspect = Aspect.AspectFit
            };

            lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            layContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, Children = { imgIcon, lblTitle } } }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                this.layContent.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.layContent.Opacity = 1;

                OpenPage(delegateHomePage);
            };
            this.layContent.GestureRecognizers.Add(tapGestureRecognizer);

            return layContent;
        }

        /// <summary>
        /// Shared by the tap handlers of both layouts. It forwards TargetType to the home page,
        /// which performs the navigation itself.
        /// </summary>
        void OpenPage(IHomePage delegateHomePage)
        {
            if (TargetType != null)
            {
                delegateHomePage.OpenPage(TargetType);
            }
        }

    }
}
