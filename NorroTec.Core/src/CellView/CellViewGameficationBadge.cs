/*
 * Builds a fixed-height list row: a bound image with a count badge laid over its top-right corner,
 * and beside it a column with a name, a points badge and a conquest line. Every value comes from a
 * binding on the cell's BindingContext (Image, IsGrouped, TotalBadges, Name, TintText,
 * PointsDescription, ConquestDescription). A property the item lacks just leaves that control at
 * its default. The image and the count badge share the one cell of an 80x80 grid, so the badge
 * overlaps the image rather than sitting next to it.
 */
using NorroTec.Core.Custom;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationBadge : ViewCell
    {
        public CellViewGameficationBadge()
        {

            var image = new TintedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(3),
                HeightRequest = 75,
                WidthRequest = 75,
            }; image.SetBinding(Image.SourceProperty, "Image");

            // The count badge appears only while IsGrouped is true, and its text is TotalBadges,
            // so ungrouped items show the bare image.
            var badge = new View.Badge(28, 10)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                TextColor = Xamarin.Forms.Color.White,
                BoxColor = Xamarin.Forms.Color.FromHex("#b10000"),
            }; badge.SetBinding(VisualElement.IsVisibleProperty, "IsGrouped");
            badge.SetBinding(NorroTec.Core.View.Badge.TextProperty, "TotalBadges");

            var name = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2,
            }; name.SetBinding(Label.TextProperty, "Name");
            // TintText colors the name text here and also the points badge box below, so both
            // always share one tint.
            name.SetBinding(Label.TextColorProperty, "TintText");

            var pointDescriptionBadge = new View.Badge(28, 12)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 24,
                TextColor = Xamarin.Forms.Color.White
            }; pointDescriptionBadge.SetBinding(NorroTec.Core.View.Badge.BoxColorProperty, "TintText");
            pointDescriptionBadge.SetBinding(NorroTec.Core.View.Badge.TextProperty, "PointsDescription");

            var conquestDescription = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                TextColor = Xamarin.Forms.Color.Green,
                FontSize = 10
            }; conquestDescription.SetBinding(Label.TextProperty, "ConquestDescription");

            var content = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = {
					name,
					pointDescriptionBadge,
					conquestDescription
				}
            };

            // The grid has no row or column definitions, so both children land in the single cell;
            // the badge is added second and draws above the image.
            var grid = new Grid()
            {
                HeightRequest = 80,
                WidthRequest = 80,
            };

            grid.Children.Add(image);
            grid.Children.Add(badge);

            var stack = new StackLayout()
            {
                Spacing = 10,
                HeightRequest = 110,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children = {
					grid,
					content
				}
            };

            // Matches the outer stack's 110 HeightRequest; ViewCell.Height is only honoured when
            // the list allows uneven rows.
            this.Height = 110;
            View = stack;
        }
    }
}
