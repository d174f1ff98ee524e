/*
 * Builds a list header cell for enrolled classes. It shows the bound item's Title in upper case
 * above its Description. A bound flag can hide the description. The cell has a fixed height over a
 * partly transparent white background.
 */
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Converter;
using NorroTec.Core.Model;
using NorroTec.Core.Resource;

namespace NorroTec.Core.CellView
{
    public class CellViewEnrollClassHeader : ViewCell
    {
        public CellViewEnrollClassHeader()
        {
            Label scheduleText = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                TextColor = Color.Gray,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Title passes through ConverterStringToUpper, so the header always shows in capitals
            // whatever case the model holds.
            scheduleText.SetBinding(Label.TextProperty, nameof(EnrollClassHeader.Title), converter: new ConverterStringToUpper());

            Label descriptionText = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontFamily = Skin.FontNameDefault,
                FontSize = 11,
                TextColor = Color.Black,
            };
            descriptionText.SetBinding(Label.TextProperty, nameof(EnrollClassHeader.Description));
            // DescriptionVisible lets the model hide this label, leaving only the title in the
            // cell.
            descriptionText.SetBinding(VisualElement.IsVisibleProperty, nameof(EnrollClassHeader.DescriptionVisible));

            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White.MultiplyAlpha(0.8),
                Padding = new Thickness(10, 0, 20, 10),
                Spacing = 2,
                Children =
                {
                    scheduleText,
                    descriptionText
                }
            };

            // Fixed at 55, the same height as the meeting header cell, so both header kinds line
            // up in a list.
            Height = 55;
        }
    }
}
