/*
 * Builds a list row that shows a course's short name above its subcategory description, with a
 * fixed right-arrow image at the right edge. Both labels get their text through bindings, so the
 * row's BindingContext supplies the CourseShortName and SubCategoryDescription values. Tapping the
 * row casts that context to Course and passes it to the SelectedCourse method of the delegate
 * given to the constructor.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorroTec.Core.Base;
using NorroTec.Core.Model;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseAll : ViewCell
    {
        /// <summary>
        /// Set once by the constructor. It must be non-null, because the tap handler calls it
        /// directly.
        /// </summary>
        ICellViewCourseAll delegateCellViewCourseAll;

        /// <summary>
        /// Contract the owner implements to learn which course row was tapped.
        /// </summary>
        public interface ICellViewCourseAll
        {
            void SelectedCourse(Course item);
        }

        public CellViewCourseAll(ICellViewCourseAll delegateCellViewCourseAll)
        {
            this.delegateCellViewCourseAll = delegateCellViewCourseAll;

            // Title label, truncated at its tail so a long name does not crowd out the arrow
            // image.
            Label lblCell = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black
            };

            // The path resolves against the cell's BindingContext, so the text appears only when
            // that object exposes CourseShortName.
            lblCell.SetBinding(Label.TextProperty, "CourseShortName");

            Label lblCell2 = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 12,
                TextColor = Color.Gray
            };

            lblCell2.SetBinding(Label.TextProperty, "SubCategoryDescription");

            // Spacing 0 keeps the smaller description directly under the title.
            StackLayout stackLabels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };

            stackLabels.Children.Add(lblCell);
            stackLabels.Children.Add(lblCell2);



            Image imgCell = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38, WidthRequest = 38,
                Source = ImageSource.FromFile("ic_arrow_right.png"),
                Aspect = Aspect.AspectFit
            };

            // FillAndExpand on both stacks lets the labels take the width left over after the
            // 38x38 arrow, which keeps the arrow at the right edge.
            StackLayout stackCell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 8, 10, 8),
                Children = {
                    stackLabels, imgCell
                }
            };

            View = stackCell;
            // ViewCell.Tapped fires for the whole row, not just the arrow.
            Tapped += new EventHandler(CellViewLibrary_Tapped);
        }

        void CellViewLibrary_Tapped(object sender, EventArgs e)
        {
            // This is a direct cast, so a context that is not a Course throws
            // InvalidCastException, and a null context passes null to the delegate.
            Course item = (Course)BindingContext;
            this.delegateCellViewCourseAll.SelectedCourse(item);
        }

    }
}
