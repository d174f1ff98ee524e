/*
 * Builds a tappable home-screen tile with an icon above a 14-point caption. Both sit centered
 * inside an 8-unit padded stack painted in the color passed to the constructor. The constructor's
 * single builder call creates the image, label and layout fields behind the Icon, Text and
 * TextColor properties. A tap dims the tile for 50 ms, then asks the supplied home page to open
 * TargetType when one is set.
 */
using static NorroTec.Core.Page.HomePage;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class HomeNewButtonView : ContentView
    {
        Image imgIcon;
        Label lblTitle;
        StackLayout layContent;

        public ImageSource Icon
        {
            get { return imgIcon.Source; }
            set { imgIcon.Source = value; }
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
        /// Left null, a tap only flashes the tile and opens nothing.
        /// </summary>
        public Type TargetType { get; set; }


        /// <summary>
        /// borderColor becomes the background of the padded outer stack, which is returned as this
        /// view's Content.
        /// </summary>
        public HomeNewButtonView(IHomePage delegateHomePage, Color borderColor)
        {
            this.Content = GetHomeButtonCustomView(delegateHomePage, borderColor);
        }

        public Xamarin.Forms.View GetHomeButtonCustomView(IHomePage delegateHomePage, Color borderColor)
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
                FontSize = 14
            };

            // Padding of 8 on every side, with zero margin and spacing. The inner stack keeps the
            // icon and caption together in the center as the tile grows to fill its space.
            layContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(8),
                Margin = new Thickness(0),
                Spacing = 0,
                BackgroundColor = borderColor,
                Children = { new StackLayout {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Children = { imgIcon, lblTitle }
                    }
                }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Opacity drops to 0.5 and returns to 1 after the 50 ms delay. Only then is navigation
            // requested, so repeated quick taps each run this sequence separately.
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                this.layContent.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.layContent.Opacity = 1;

                OpenPage(delegateHomePage);
            };
            this.layContent.GestureRecognizers.Add(tapGestureRecognizer);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = 134 },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = 134 },
                },
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // The padded, colored stack is the whole tile; its tap recognizer is attached above.
            return layContent;
        }

        Xamarin.Forms.View GetBorder(Color backgroundColor)
        {
            return new BoxView
            {
                BackgroundColor = backgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
        /// <summary>
        /// Forwards TargetType to the home page, which decides how the page is shown.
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
