/*
 * Builds a subcategory list row: a small bold gray CategoryName line above the black
 * SubCategoryName, with a fixed 38x38 right-arrow image on the right. Both texts are bound to the
 * BindingContext, and the cell wires no tap handling.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseSubCategory : ViewCell
    {
        public CellViewCourseSubCategory()
        {

            // This label sets neither MaxLines nor a truncation mode, so a long category name can
            // wrap. Only the subcategory line below is held to one line.
            Label lblCategoryPath = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Gray,
            };

            lblCategoryPath.SetBinding(Label.TextProperty, "CategoryName");

            Label lblCell = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontSize = 16,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            lblCell.SetBinding(Label.TextProperty, "SubCategoryName");

            // The stack leaves Spacing at its default, so there is a gap between the two lines.
            // The course list row sets that gap to 0.
            StackLayout stackLabels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    lblCategoryPath, lblCell
                }
            };

            // Sized and sourced the same as the arrows in the other list cells, so the rows line
            // up visually.
            Image imgCell = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                Source = ImageSource.FromFile("ic_arrow_right.png"),
                Aspect = Aspect.AspectFit
            };

            // The 20-unit left padding matches the category row.
            StackLayout stackCell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(20, 8, 10, 8),
                Children = {
                    stackLabels, imgCell
                }
            };

            View = stackCell;
        }
    }
}
