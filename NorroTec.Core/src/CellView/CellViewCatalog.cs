/*
 * Shows one Catalog entry as a tappable row: the course short name above its sub-category
 * description, with a right arrow. The handler comes in through the constructor, and every tap on
 * the cell passes the bound Catalog to its OpenClass method. The row's background and margin
 * depend on Client.theme.
 */
using System;
using NorroTec.Core.Model;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewCatalog : ViewCell
    {
        public interface ICellViewCatalog
        {
            void OpenClass(Catalog catalog);
        }

        /// <summary>
        /// Taps call this without a null check, so callers must pass a non-null handler.
        /// </summary>
        private ICellViewCatalog delegateCellViewCatalog;

        public CellViewCatalog(ICellViewCatalog delegateCellViewCatalog)
        {
            this.delegateCellViewCatalog = delegateCellViewCatalog;

            // Long course names are cut at the end on one line instead of wrapping.
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black
            };

            label.SetBinding(Label.TextProperty, nameof(Catalog.CourseShortName));

            var lblTotal = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 12,
                TextColor = Color.Gray
            };

            lblTotal.SetBinding(Label.TextProperty, nameof(Catalog.SubCategoryDescription));

            var labels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                Orientation = StackOrientation.Vertical,
                Children = {label, lblTotal}
            };

            var arrow = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                Source = ImageSource.FromFile("ic_arrow_right.png"),
                Aspect = Aspect.AspectFit
            };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                Orientation = StackOrientation.Horizontal, 
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(20, 8, 10, 8),
                Children = { labels, arrow}
            };

            // Only the dark and transparent themes add a margin of 10 horizontally and 5
            // vertically. Any other theme value keeps the transparent background and no margin.
            if (Client.theme == "dark")
            {
                layout.BackgroundColor = Skin.backgroundBoxWhite;
                layout.Margin = new Thickness(10, 5);
            }
            else if(Client.theme == "transparent")
            {
                layout.BackgroundColor = Color.Transparent;
                layout.Margin = new Thickness(10, 5);
            }

            View = layout;

            // The handler is subscribed once in the constructor. A recycled cell keeps that single
            // handler and reads whatever BindingContext it holds at tap time.
            Tapped += CellViewLibrary_Tapped;
        }

        void CellViewLibrary_Tapped(object sender, EventArgs e)
        {
            // This is a direct cast: a context that is not a Catalog throws InvalidCastException,
            // while a null context passes null to OpenClass.
            var item = (Catalog)BindingContext;
            delegateCellViewCatalog.OpenClass(item);
        }
    }
}
