/*
 * Builds a home-screen tile: an icon above a title, centred in a 140-by-140 grid whose outer
 * 3-unit ring is filled with coloured boxes that draw a border. The constructor creates the child
 * controls, so the Icon, TextColor and Text properties forward straight to them. A tap dims the
 * content briefly and then asks the IHomePage passed to the constructor to open a page, using the
 * TargetType and Filter values as they stand at tap time.
 */
using NorroTec.Core.Page.HomePage;
using System;
using Xamarin.Forms;

namespace NorroTec.View
{
    public class HomeButtonCustomView : ContentView
    {
        Image imgIcon;
        Label lblTitle;
        StackLayout layContent;

        public ImageSource Icon {
            get => imgIcon.Source;
            set => imgIcon.Source = value;
        }

        /// <summary>
        /// Forwards to the title label's colour, not to any colour on the tile itself.
        /// </summary>
        public new Color TextColor {
            get => lblTitle.TextColor;
            set => lblTitle.TextColor = value;
        }

        public string Text {
            get => lblTitle.Text;
            set => lblTitle.Text = value;
        }

        /// <summary>
        /// Read only when the tile is tapped, so it can be set after construction; if it is null, a
        /// tap does nothing beyond the dim effect.
        /// </summary>
        public Type TargetType { get; set; }
        /// <summary>
        /// Used only together with a non-null TargetType; on its own it is ignored.
        /// </summary>
        public string Filter { get; set; }

        public HomeButtonCustomView(IHomePage delegateHomePage, Color borderColor)
        {
            Content = GetHomeButtonCustomView(delegateHomePage, borderColor);
        }

        public Xamarin.Forms.View GetHomeButtonCustomView(IHomePage delegateHomePage, Color borderColor)
        {
            imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                WidthRequest = 60
            };

            lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
            };

            layContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(3),
                Children = {
                    new StackLayout{
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Color.Transparent,
                        Children = {
                            imgIcon,
                            lblTitle
                        }
                    }
                }
            };

            var gesture = new TapGestureRecognizer();
            // The page opens only after the 50 ms dim-and-restore, so navigation always follows
            // the visual feedback.
            gesture.Tapped += async (sender, e) =>
            {
                layContent.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                layContent.Opacity = 1;

                OpenPage(delegateHomePage);
            };
            // The recognizer sits on the inner content, so taps on the border cells are not
            // handled.
            layContent.GestureRecognizers.Add(gesture);

            // Rows and columns of 3 + 134 + 3 give a 140-unit square, with the middle cell holding
            // the content and the 3-unit edges forming the border.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0,0,0,0),
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(3) }, 
                    new RowDefinition { Height = new GridLength(134) }, 
                    new RowDefinition { Height = new GridLength(3) },
                },
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(3) },
                    new ColumnDefinition { Width = new GridLength(134) },
                    new ColumnDefinition { Width = new GridLength(3) },
                }
            };

            // Eight of the nine cells get their own border box, since a view can have only one
            // parent; the centre cell (1, 1) takes the content.
            grid.Children.Add(GetBorder(borderColor), 0, 0);
            grid.Children.Add(GetBorder(borderColor), 1, 0);
            grid.Children.Add(GetBorder(borderColor), 2, 0);

            grid.Children.Add(GetBorder(borderColor), 0, 1);
            grid.Children.Add(layContent, 1, 1);
            grid.Children.Add(GetBorder(borderColor), 2, 1);

            grid.Children.Add(GetBorder(borderColor), 0, 2);
            grid.Children.Add(GetBorder(borderColor), 1, 2);
            grid.Children.Add(GetBorder(borderColor), 2, 2);

            return grid;
        }

        Xamarin.Forms.View GetBorder(Color backgroundColor)
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor
            };
        }

        /// <summary>
        /// Chooses the two-argument OpenPage when both values are set, the one-argument form when
        /// only TargetType is set, and makes no call when TargetType is null.
        /// </summary>
        void OpenPage(IHomePage delegateHomePage)
        {
            if (TargetType != null && Filter != null)
            {
                delegateHomePage.OpenPage(TargetType, Filter);
                return;
            }

            if (TargetType != null)
            {
                delegateHomePage.OpenPage(TargetType);
            }
        }
    }
}
