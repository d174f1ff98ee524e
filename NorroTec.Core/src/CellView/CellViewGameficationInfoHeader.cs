/*
 * Builds a 65-unit section header row: a FontAwesome glyph bound to Symbol, followed by the Title
 * text converted to upper case. Both are dark grey, bold for the title, on a white strip at 80%
 * opacity.
 */
using NorroTec.Core.Converter;
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationInfoHeader : ViewCell
    {
        public CellViewGameficationInfoHeader()
        {
            this.Height = 65;

            var actionsIcone = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                FontFamily = FontAwesome.GetAwesomeFont(),
                TextColor = Xamarin.Forms.Color.FromHex("#5c5c5c"),
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }; actionsIcone.SetBinding(Label.TextProperty, "Symbol");

            // FillAndExpand makes the title take all width the icon leaves, and
            // ConverterStringToUpper turns a bound title like "Badges" into "BADGES".
            var title = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                TextColor = Xamarin.Forms.Color.FromHex("#5c5c5c"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            }; title.SetBinding(Label.TextProperty, "Title", converter: new ConverterStringToUpper());

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Xamarin.Forms.Color.White.MultiplyAlpha(0.8),
                Padding = new Thickness(10, 0, 20, 10),
                Children = {
					actionsIcone,
					title
				}
            };

            View = content;
        }
    }
}
