/*
 * Shows one horizontal, paging carousel of GameficationAwardView items, 120 units tall with
 * indicators. Its ItemsSource is bound to the item's Data property, and the carousel itself is the
 * cell's View.
 */
using CarouselView.FormsPlugin.Abstractions;
using NorroTec.Core.View;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewGameficationCarouselAward : ViewCell
    {
        public CellViewGameficationCarouselAward()
        {

            var carousel = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 120,
                ShowIndicators = true,
                Orientation = CarouselViewOrientation.Horizontal,
                ItemTemplate = new DataTemplate(typeof(GameficationAwardView))
            };

            carousel.SetBinding(CarouselViewControl.ItemsSourceProperty, "Data");

            this.View = carousel;
        }
    }
}
