/*
 * Draws a ranking marker: the FontAwesome.FASquare glyph in black, with the bound Region and
 * Position texts overlaid in white and all sizes chosen by isSmall. Every child is
 * InputTransparent, so taps reach the grid's recognizer, which calls OpenUserRanking. That method
 * goes on only if ValidateFunctionality allows the user ranking feature, the context is a
 * RankingsItem and the constructor's gameId is positive. It then dims the view briefly and pushes
 * a GameficationUsersRankingPage for that game and the item's DomainFamily.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Font;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class GameficationRankingView : ContentView
    {
        private int gameId;
        public GameficationRankingView(bool isSmall, int gameId = 0)
        {  
            // The default of 0 disables navigation in OpenUserRanking, so a caller that omits
            // gameId gets a display-only marker.
            this.gameId = gameId;

            // isSmall picks every size in this view. For example, the glyph is 50 instead of 80,
            // the tag label is 35 wide instead of 55, and the grid is 75 wide instead of 100.
            var lbM = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = isSmall ? 50 : 80,
                TextColor = Color.Black,
                Text = FontAwesome.FASquare,
                FontFamily = FontAwesome.GetAwesomeFont(),
                InputTransparent = true
            };

            var lbTag = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = isSmall ? 35 : 55,
                FontSize = isSmall ? 9 : 12,
                TextColor = Color.White,
                MaxLines = 1,
                InputTransparent = true
            };
            lbTag.SetBinding(Label.TextProperty, "Region");

            var lbRank = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = isSmall ? 15 : 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                InputTransparent = true
            };
            lbRank.SetBinding(Label.TextProperty, "Position");

            var stackRank = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = 0,
                Children = { lbTag, lbRank },
                InputTransparent = true
            };

            // lbM and stackRank share the grid's single default cell, so the rank texts are drawn
            // on top of the glyph.
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = isSmall ? LayoutOptions.StartAndExpand : LayoutOptions.CenterAndExpand,
                WidthRequest = isSmall ? 75 : 100,
                ColumnSpacing=0,
                RowSpacing=0,
                Children = {
                    { lbM },
                    { stackRank }
                },
            };
            var grid_tap = new TapGestureRecognizer();
            grid_tap.Tapped += (sender, e) => { OpenUserRanking(); };
            grid.GestureRecognizers.Add(grid_tap);
            Content = grid;
        }

        private async void OpenUserRanking()
        {
            if (Core.Base.Functionality.ValidateFunctionality(TypeFunctionality.GamificationUserRanking))
            {
                var item = BindingContext as RankingsItem;
                // The null check covers both a missing context and one of another type, because
                // the as cast yields null for either.
                if (item != null && gameId > 0)
                {
                    Opacity = 0.5;
                    await Task.Delay(50);
                    Opacity = 1;

                    // gameId is fixed at construction, while DomainFamily is read from the current
                    // item at tap time, so a rebound context navigates with its own family.
                    await getParentPageBase().Navigation.PushAsync(GameficationUsersRankingPage.GetInstance(gameId, item.DomainFamily), true);
                }
            }
        }

        /// <summary>
        /// Same upward search as the badge card: if the view is not inside a ContentPageBase, it
        /// throws a NullReferenceException.
        /// </summary>
        private ContentPageBase getParentPageBase()
        {
            Element parent = Parent;
            while (!(parent is ContentPageBase))
            {
                parent = parent.Parent;
            }
            return (ContentPageBase)parent;
        }
    }
}
