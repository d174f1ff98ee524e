/*
 * Builds a one-row list cell for a leaderboard entry, with the rank on the left, the user name in
 * the middle and a score with a points caption on the right. Every shown value comes from bindings
 * on the cell's binding context, so the item is expected to expose Position, UserName, Points,
 * TextColor and BackgroundColor. The single TextColor binding is applied to all four labels, so
 * one item property recolours the whole row, while the grid's bound background sets the row
 * colour.
 */
#pragma warning disable CS1591
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGamificationUserRanking : ViewCell
    {

        public CellViewGamificationUserRanking()
        {
            var position = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18
            };
            // The format adds an ordinal indicator after the rank, so a Position of 3 is shown as
            // 3º.
            position.SetBinding(Label.TextProperty, "Position",stringFormat:"{0}º");
            position.SetBinding(Label.TextColorProperty, "TextColor");

            // Long names wrap to at most two lines and are cut with a trailing ellipsis, so they
            // stay inside the fixed row height.
            var userName = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            userName.SetBinding(Label.TextProperty, "UserName");
            userName.SetBinding(Label.TextColorProperty, "TextColor");

            var amount = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                FontSize = 16
            };
            // The custom format pads to at least four digits: 7 points is shown as 0007, while
            // 12345 is still shown in full because the pattern sets a minimum width, not a
            // maximum.
            amount.SetBinding(Label.TextProperty, "Points",stringFormat: "{0:0000}");
            amount.SetBinding(Label.TextColorProperty, "TextColor");

            // The caption text comes from the resources and is not bound; only its colour follows
            // the item.
            var points = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                MaxLines = 1,
                FontSize = 12,
                Text = AppResource.Points
            };
            points.SetBinding(Label.TextColorProperty, "TextColor");

            // With zero spacing, the score and its caption read as one block, with the score above
            // the caption.
            var stck = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = { amount, points }
            };

            // The 44-unit first column keeps ranks aligned across rows. The star column gives the
            // name whatever space is left. The auto column sizes itself to the score block so the
            // block is never squeezed.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 15, 0),
                ColumnSpacing = 10,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(68,GridUnitType.Absolute)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(44,GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1,GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1,GridUnitType.Auto)
                    },
                }
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            grid.Children.Add(position,0,0);
            grid.Children.Add(userName,1,0);
            grid.Children.Add(stck, 2, 0);

            // Assigning the grid as the cell's View lets it inherit the cell's binding context,
            // which is what the bindings above resolve against.
            this.View = grid;
        }
    }
}
