/*
 * Builds a 55-high group header that shows the bound CourseTypeDescription, passed through
 * ConverterStringToUpper, bottom-aligned on a translucent white strip. Colours are picked once, in
 * the constructor, from Client.theme. A theme change therefore does not restyle headers that
 * already exist.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Converter;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseHeader : ViewCell
    {
        public CellViewCourseHeader()
        {
            Height = 55;

            Label lblPath = new Label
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

            // The binding goes through a converter, so the shown text is whatever
            // ConverterStringToUpper returns for the raw description.
            lblPath.SetBinding(Label.TextProperty, "CourseTypeDescription", BindingMode.Default, new ConverterStringToUpper());

            StackLayout stackHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White.MultiplyAlpha(0.8),
                Padding = new Thickness(10, 0, 20, 10),
                Children = {
                    lblPath
                }
            };

            // stackCell is the same object as stackHeader, so the theme checks below change the
            // header itself.
            StackLayout stackCell = stackHeader;

            // The comparison is exact and case-sensitive. "dark" makes the text white and removes
            // the background, "transparent" removes only the background, and any other value keeps
            // gray text on the translucent white strip.
            if (Client.theme == "dark")
            {
                lblPath.TextColor = Color.White;
                stackCell.BackgroundColor = Color.Transparent;
            }
            else if (Client.theme == "transparent")
            {
                stackCell.BackgroundColor = Color.Transparent;
            }

            View = stackCell;
        }
    }
}
