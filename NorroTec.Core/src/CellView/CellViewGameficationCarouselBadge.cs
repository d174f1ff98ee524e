/*
 * Shows one horizontal carousel of GameficationBadgeView items, 120 units tall with indicators,
 * with ItemsSource bound to the item's Data property. Unlike the award carousel cell, it wraps the
 * carousel in a StackLayout that is the cell's View.
 */
using CarouselView.FormsPlugin.Abstractions;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationCarouselBadge : ViewCell
    {

        public CellViewGameficationCarouselBadge()
        {
            var carousel = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 120,
                ShowIndicators = true,
                Orientation = CarouselViewOrientation.Horizontal,
                ItemTemplate = new DataTemplate(typeof(GameficationBadgeView))
            };

            carousel.SetBinding(CarouselViewControl.ItemsSourceProperty, "Data");

            // Despite the variable name this is a StackLayout, and its 120 height equals the
            // carousel's, so the wrapper adds no extra space.
            var grid = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 120,
            };
            grid.Children.Add(carousel);

            this.View = grid;
        }
    }
}
