/*
 * Subclass of the carousel plugin's control that adds no behavior of its own.
 */
using CarouselView.FormsPlugin.Abstractions;

namespace NorroTec.Core.View
{
    public class CustomCarouselView : CarouselViewControl
    {
        public CustomCarouselView()
        {
        }
    }
}
