/*
 * Builds a bordered card for one bound object. A white header row shows an icon, the object name,
 * a type symbol in the FontAwesome font, a type description and a points badge. Below it, two
 * equal cells show a status text in a bound color and an access text. The grid's E3E3E3 background
 * shows through the one-unit spacing and the one-unit outer rows and columns, which draws thin
 * lines around and between the F6F6F6 and white cells. Nothing here handles input.
 */
using NorroTec.Core.Custom;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class GameficationObjectView : ContentView
    {

        public GameficationObjectView()
        {
            var imgIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 70,
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center
            };
            // Only this binding uses nameof, so renaming IconSource on GameficationObject updates
            // the path as well. The other paths are strings and stop resolving after a rename.
            imgIcon.SetBinding(Image.SourceProperty, nameof(GameficationObject.IconSource));
            
            var lb = new LabelCustom()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                MaxLines = 2
            };
            lb.SetBinding(Label.TextProperty, "ObjectName");

            var badge = new Badge(28, 12)
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25,
                BoxColor = Color.Black,
                TextColor = Color.White
            };
            badge.SetBinding(Badge.TextProperty, "ConquestedPointsDescription");
            
            var labelType = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest=20,
                FontFamily = FontAwesome.GetAwesomeFont()
            };
            labelType.SetBinding(Label.TextProperty, "ObjectTypeSymbol");

            var labelTypeDescription = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 10,
                MinimumWidthRequest=100
            };
            labelTypeDescription.SetBinding(Label.TextProperty, "ObjectTypeResource");

            var stackType = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lb, labelType, labelTypeDescription }
            };

            var stackTitle = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                      stackType,
                     badge,
                }
            };

            var stackBadgeContent = new StackLayout()
            {
                HeightRequest = 88,
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = new Thickness(15, 5),
                Children = { imgIcon, stackTitle },
            };

            var labelStatus = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor=Color.FromHex("F6F6F6"),
                FontAttributes = FontAttributes.Bold
                
            };
            labelStatus.SetBinding(Label.TextProperty, "StatusResource");
            labelStatus.SetBinding(Label.TextColorProperty, "StatusColor");
            
            var lbAcess = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.FromHex("F6F6F6"),
                FontAttributes = FontAttributes.Bold
            };
            lbAcess.SetBinding(Label.TextProperty, "Access");

            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin=new Thickness(10,2),
                ColumnSpacing=1,
                RowSpacing=1,
                BackgroundColor=Color.FromHex("E3E3E3")
            };

            // Rows, top to bottom: a 1-unit top border, a star row that takes the remaining height
            // for the header, a 40-unit row for status and access, and a 1-unit bottom border.
            // RowSpacing of 1 adds a one-unit line between each pair.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });

            // Columns mirror the rows: 1-unit borders on each side around two star columns that
            // split the inner width equally. For example, in a 305-wide grid, 2 units of borders
            // and 3 of spacing leave 300, so each star column gets 150.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Absolute) });


            // Children.Add takes column then row. The header goes into column 1 of row 1, and
            // status and access go into columns 1 and 2 of row 2, leaving the edge rows and
            // columns empty as borders.
            grid.Children.Add(stackBadgeContent, 1, 1);
            grid.Children.Add(labelStatus, 1, 2);
            grid.Children.Add(lbAcess, 2, 2);

            // Spanning two columns lets the header cover both star columns and the spacing between
            // them, so no divider crosses it. Without the span it would fill only the left half.
            Grid.SetColumnSpan(stackBadgeContent, 2);
            Content = grid;
        }
    }
}
