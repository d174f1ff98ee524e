/*
 * A reusable content view that builds a list-section header bar and a list cell template for a
 * library screen. Instances come from GetInstance, which builds a plain LibraryTopView unless the
 * shared InstancesController reports a custom registration, and then passes title and pageList on
 * to it. The constructor only calls the virtual Initialize, which is empty here, so the view has
 * no Content of its own. Bar and Cell are protected virtual builders that this class never calls
 * itself; a subclass is expected to put them together into Content.
 */
using System;
using System.Reflection;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class LibraryTopView : ContentView
    {
        /// <summary>
        /// One controller shared by every LibraryTopView; whether it holds a custom registration
        /// decides what GetInstance returns.
        /// </summary>
        protected static InstancesController<LibraryTopView> ictrl = new InstancesController<LibraryTopView>();

        /// <summary>
        /// With no custom registration it constructs directly; otherwise the controller creates the
        /// instance from the same two arguments.
        /// </summary>
        public static LibraryTopView GetInstance(string title, Type pageList)
        {
            if (!ictrl.HasCustom()) return new LibraryTopView(title, pageList);
            return ictrl.GetInstance(title, pageList);
        }

        [IoCConstructor]
        public LibraryTopView(string title, Type pageList)
        {
            Initialize(title, pageList);
        }


        /// <summary>
        /// Runs from the base constructor, so in an override, fields assigned in a derived
        /// constructor body are not yet set.
        /// </summary>
        protected virtual void Initialize(string title, Type pageList)
        {
        }

        /// <summary>
        /// Returns a horizontal strip with a 60% opaque black background. The title sits on the
        /// left and a "see all" button on the right, and that button opens the page named by
        /// pageList.
        /// </summary>
        protected virtual Xamarin.Forms.View Bar(string title, Type pageList)
        {

            var lblTitle = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = title,
                TextColor = Color.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
            };

            var btnMore = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Text = "+ VER TODOS",
                TextColor = Color.White,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
            };
            btnMore.Clicked += async (sender, e) =>
            {
                // Reflection finds a public static GetInstance on pageList, and FlattenHierarchy
                // lets it be inherited from a base class. It is invoked with no arguments, and the
                // "this" target is ignored for a static method. If the method is missing,
                // GetMethod returns null and Invoke throws. Overloads make the lookup ambiguous,
                // and a method that needs parameters throws a parameter count error.
                var page = ((Xamarin.Forms.Page)pageList.GetMethod("GetInstance", BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static).Invoke(this, null));
                // Navigates through Content, so Content must have been assigned and be inside a
                // navigation-capable page before the button is tapped.
                await Content.Navigation.PushAsync(page);
            };

            var layLblTitle = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 0, 0),
                Children =
                {
                    lblTitle
                }
            };

            var layBtnMore = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                Children =
                {
                    btnMore,
                }
            };

            // StartAndExpand on the title stack and EndAndExpand on the button stack split the
            // free width between them, which pushes the two to opposite ends.
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.6),
                Children =
                {
                        layLblTitle,
                        layBtnMore
                    }
            };
        }

        /// <summary>
        /// Builds a two-column grid. A fixed 50-unit column holds a 38x38 image, and a star column
        /// holds the title in row 0 and the description in row 1. No text or image source is set
        /// here.
        /// </summary>
        protected virtual Xamarin.Forms.View Cell()
        {
            var img = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                MinimumHeightRequest = 38,
                MinimumWidthRequest = 38,
                Aspect = Aspect.AspectFill,
            };

            LabelCustom lblTitle = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Skin.FontNameDefault,
                FontSize = 14,
                MaxLines = 1,
                TextColor = Color.Black,
            };


            LabelCustom lblDescription = new LabelCustom
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                MaxLines = 5
            };

            var grid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(50) },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Star },
                    new RowDefinition{ Height = GridLength.Star }
                }
            };

            grid.Children.Add(img, 0, 0);
            grid.Children.Add(lblTitle, 1, 0);
            grid.Children.Add(lblDescription, 1, 1);

            // The span is applied after adding, so the image is centred across both rows instead
            // of only the title row.
            Grid.SetRowSpan(img, 2);

            return grid;
        }

    }
}
