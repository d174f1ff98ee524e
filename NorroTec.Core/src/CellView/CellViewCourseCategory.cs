/*
 * Builds a single-line list row that shows the BindingContext's CategoryName beside a fixed 38x38
 * right-arrow image, with 20 units of left padding. The cell wires no tap handling of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseCategory : ViewCell
    {
        public CellViewCourseCategory()
        {

            // MaxLines 1 with tail truncation keeps long names on one line. FillAndExpand gives
            // the label all the width not taken by the image.
            Label lblCell = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = 16,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            lblCell.SetBinding(Label.TextProperty, "CategoryName");


            Image imgCell = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38, WidthRequest = 38,
                Source = ImageSource.FromFile("ic_arrow_right.png"),
                Aspect = Aspect.AspectFit
            };

            StackLayout stackCell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(20, 8, 10, 8),
                Children = {
                    lblCell, imgCell
                }
            };

            View = stackCell;
        }
    }
}
