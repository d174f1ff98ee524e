/*
 * Builds a tappable home-screen tile that shows an icon above a bold title and, when tapped, hands
 * its TargetType (plus Filter when set) to the IHomePage given at construction. The constructor
 * builds the view tree once and keeps the image, label and outer stack in fields, which the Icon,
 * TextColor and Text properties read and write directly. TargetType and Filter are read only at
 * tap time, so they can be set any time before the user taps.
 */
using System;

using Xamarin.Forms;

using static NorroTec.Core.Page.HomePage;

namespace NorroTec.View
{
	public class HomeButtonCustomView : ContentView
    {
        /// <summary>
        /// Forwards straight to the image built in the constructor, so it can be set in an object
        /// initializer after construction.
        /// </summary>
        public ImageSource Icon
        {
            get => this.imgIcon.Source;
            set => this.imgIcon.Source = value;
        }
        public Color TextColor
        {
            get => this.lblTitle.TextColor;
            set => this.lblTitle.TextColor = value;
        }
        public string Text
        {
            get => this.lblTitle.Text;
            set => this.lblTitle.Text = value;
        }
        public Type TargetType { get; set; }
        public string Filter { get; set; }

        private Image imgIcon;
        private Label lblTitle;
        private StackLayout layContent;
        public HomeButtonCustomView(IHomePage delegateHomePage, Color borderColor)
        {
            this.Content = this.GetHomeButtonCustomView(delegateHomePage: delegateHomePage, borderColor: borderColor);
        }

        public Xamarin.Forms.View GetHomeButtonCustomView(IHomePage delegateHomePage, Color borderColor)
        {
            this.imgIcon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 120,
                WidthRequest = 120
            };

            this.lblTitle = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
            };

            // The padded outer stack fills the tile, while the inner stack centers the image and
            // label together as one group.
            this.layContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(3),
                Children = {
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = Color.Transparent,
                        Children = {
                            this.imgIcon,
                            this.lblTitle
                        }
                    }
                }
            };

            var tapGesture = new TapGestureRecognizer();
            // Dims the whole content to half opacity for 50 ms as press feedback, then restores
            // it. Navigation starts only after that delay.
            tapGesture.Tapped += async (sender, e) =>
            {
                this.layContent.Opacity = 0.5;
                await System.Threading.Tasks.Task.Delay(50);
                this.layContent.Opacity = 1;
                this.OpenPage(delegateHomePage: delegateHomePage);
            };
            // The recognizer sits on the outer stack, which is the tile's entire content.
            this.layContent.GestureRecognizers.Add(tapGesture);

            return this.layContent;
        }

        private Xamarin.Forms.View GetBorder(Color backgroundColor)
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor
            };
        }

        /// <summary>
        /// With TargetType null nothing happens, even if Filter is set. For example, TargetType set
        /// and Filter null calls the single-argument overload.
        /// </summary>
        private void OpenPage(IHomePage delegateHomePage)
        {
            if (this.TargetType != null && this.Filter != null)
            {
                delegateHomePage.OpenPage(this.TargetType, this.Filter);
            }
            else if (this.TargetType != null)
            {
                delegateHomePage.OpenPage(this.TargetType);
            }
        }
    }
}
