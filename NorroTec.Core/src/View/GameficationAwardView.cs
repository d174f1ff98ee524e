/*
 * Builds a fixed-height card, 110 units tall, whose values all come from data binding against
 * whatever object is set as its BindingContext. An 80-unit tinted icon sits on the left, and
 * beside it a row holds a formatted position text and an HTML description. The card has no
 * behavior of its own. Binding paths are plain strings resolved by name at runtime, so a renamed
 * model property leaves its element at its default value instead of failing to compile.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Extension;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class GameficationAwardView : ContentView
    {
        public GameficationAwardView()
        {
            var imgIcon = new TintedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                WidthRequest = 80
            };
            imgIcon.SetBinding(TintedImage.SourceProperty, "Image");
            imgIcon.SetBinding(TintedImage.TintColorProperty, "Tint");

            var lbDetails = new LabelCustom()
            {
                MaxLines = 3,
            };
            // The bound value feeds the formatted-text property rather than Text. MaxLines caps
            // the rendered position text at three lines.
            lbDetails.SetBinding(LabelCustom.FormattedTextProperty, "PositionDescription");

            var labelwinner = new Label()
            {
                Text = AppResource.GameficationAwardWinner,
                FontAttributes = FontAttributes.Bold,
            };
            labelwinner.SetBinding(Label.TextColorProperty, "TintText");

            var lbWinners = new Label();
            lbWinners.SetBinding(Label.TextProperty, "Winners");
            lbWinners.SetBinding(Label.TextColorProperty, "TintText");

            var stackWinner = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = { labelwinner, lbWinners }
            };

            var labelDescription = new LabelHtmlCustom();
            labelDescription.SetBinding(Label.TextProperty, "Description");
            labelDescription.SetBinding(Label.TextColorProperty, "TintText");

            var stackDescription = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lbDetails, labelDescription }
            };

            var stack = new StackLayout()
            {
                HeightRequest = 110,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(10, 5, 5, 5),
                Children = { imgIcon, stackDescription },
            };

            // The outer view repeats the 110 height that the inner stack requests, so the card
            // reserves the same height wherever it is placed.
            HeightRequest = 110;
            Content = stack;
        }
    }
}
