/*
 * Builds a bordered card row for one object. The top area holds a 70x70 icon, then the name with a
 * type glyph and type text, then a black points badge. Below that, two equal footer cells hold the
 * status, in its bound colour, and the access text. The border comes from a grid whose light grey
 * background shows through 1-unit edge rows and columns and the 1-unit spacing between cells. All
 * texts, the icon source and the status colour come from bindings on the cell's BindingContext.
 */
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationObject : ViewCell
    {
        public CellViewGameficationObject()
        {

            var icon = new Image()
            {
                HeightRequest = 70,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
            }; icon.SetBinding(Image.SourceProperty, "IconSource");

            var title = new LabelCustom()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                MaxLines = 2
            }; title.SetBinding(Label.TextProperty, "ObjectName");

            var badgeValue = new View.Badge(28, 12)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                BoxColor = Xamarin.Forms.Color.Black,
                TextColor = Xamarin.Forms.Color.White,
            }; badgeValue.SetBinding(NorroTec.Core.View.Badge.TextProperty, "ConquestedPointsDescription");

            var iconType = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 20,
                FontFamily = FontAwesome.GetAwesomeFont()
            }; iconType.SetBinding(Label.TextProperty, "ObjectTypeSymbol");

            var typeObject = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 100,
                FontAttributes = FontAttributes.Bold,
                FontSize = 10,
            }; typeObject.SetBinding(Label.TextProperty, "ObjectTypeResource");

            // The title is FillAndExpand, so in this horizontal stack it takes the spare width and
            // pushes the type glyph and type text to the right end.
            var contentIcone = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
					title,
					iconType,
					typeObject
				}
            };

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
					contentIcone,
					badgeValue
				}
            };


            var stack = new StackLayout
            {
                Spacing = 10,
                HeightRequest = 88,
                BackgroundColor = Xamarin.Forms.Color.White,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 5),
                Children = {
					icon,
					content
				}
            };

            // Text and colour are both bound, so the status picks its own colour per item through
            // StatusColor.
            var statusReward = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Xamarin.Forms.Color.FromHex("F6F6F6"),
                FontAttributes = FontAttributes.Bold
            }; statusReward.SetBinding(Label.TextProperty, "StatusResource");
            statusReward.SetBinding(Label.TextColorProperty, "StatusColor");

            var accessObject = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Xamarin.Forms.Color.FromHex("F6F6F6"),
                FontAttributes = FontAttributes.Bold
            }; accessObject.SetBinding(Label.TextProperty, "Access");

            // The E3E3E3 background only shows in the gaps, drawn by the 1-unit spacing and the
            // edge tracks, and these gaps read as the card's outline.
            var container = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2),
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Xamarin.Forms.Color.FromHex("E3E3E3")
            };

            // Rows are a 1-unit top border, a star content row, a 40-unit footer and a 1-unit
            // bottom border.
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

            // Columns are a 1-unit left border, two equal star columns and a 1-unit right border.
            // At a grid width of 303, each star column is (303 - 2 - 3 spacing) / 2 = 149.
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });

            // The top stack sits at column 1, row 1, and the two footer labels fill the two star
            // columns of row 2.
            container.Children.Add(stack, 1, 1);
            container.Children.Add(statusReward, 1, 2);
            container.Children.Add(accessObject, 2, 2);

            // Spanning columns 1 and 2 makes the top stack cover both star columns; the attached
            // span takes effect even though it is set after Add.
            Grid.SetColumnSpan(stack, 2);

            View = container;
        }
    }
}
