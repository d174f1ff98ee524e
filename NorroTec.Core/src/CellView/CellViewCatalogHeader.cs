/*
 * Renders a group header, 55 units high, for catalog lists, showing the bound CategoryDescription
 * in upper case, bold and gray.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Converter;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewCatalogHeader : ViewCell
    {
        public CellViewCatalogHeader()
        {
            Height = 55;

            var lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                TextColor = Color.Gray
            };

            // ConverterStringToUpper changes only strings; other values pass through as they are.
            lblTitle.SetBinding(Label.TextProperty, nameof(NorroTec.Core.Model.Catalog.CategoryDescription), converter: new ConverterStringToUpper());

            // EndAndExpand pushes the title toward the bottom of the header, just above the
            // 10-unit bottom padding.
            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 0, 20, 10),
                Children = { lblTitle }
            };

            View = stackLayout;
        }
    }
}
