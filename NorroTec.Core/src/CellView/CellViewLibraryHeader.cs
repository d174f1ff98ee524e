/*
 * Builds a fixed 55-unit section header cell that shows the bound LibraryDescription in bold gray
 * on 80% opaque white. Under the dark theme it uses white text on a transparent background
 * instead.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using System;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewLibraryHeader : ViewCell
    {
        public CellViewLibraryHeader()
        {
            Height = 55;

            var lblType = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };
            // The text passes through ConverterStringToUpper before it is displayed.
            lblType.SetBinding(Label.TextProperty, new Binding("LibraryDescription", converter: new Converter.ConverterStringToUpper()));
            var header = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.MultiplyAlpha(0.8),
                Padding = new Thickness(10, 0, 20, 10),
                Children =
                {
                    lblType
                }
            };
            if (Client.theme == "dark")
            {
                lblType.TextColor = Color.White;
                header.BackgroundColor = Color.Transparent;
            }
            View = header;
        }
    }
}
