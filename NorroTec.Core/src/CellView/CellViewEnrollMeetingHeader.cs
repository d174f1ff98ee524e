/*
 * Builds a fixed section header that always reads the localized Events text, with no bindings, so
 * it looks the same for any item. Its height, padding and partly transparent background match the
 * class header cell.
 */
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;

namespace NorroTec.Core.CellView
{
    public class CellViewEnrollMeetingHeader : ViewCell
    {
        public CellViewEnrollMeetingHeader()
        {
            // The text comes straight from AppResource.Events rather than a binding, so the bound
            // item has no effect on this cell.
            Label scheduleText = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                TextColor = Color.Gray,
                Text = AppResource.Events
            };

            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.MultiplyAlpha(0.8),
                Padding = new Thickness(10, 0, 20, 10),
                Children =
                {
                    scheduleText
                }
            };

            // Fixed at 55 to match the class header cell.
            Height = 55;
        }
    }
}
