/*
 * Builds a list cell that shows one notification (sender name, post date, subject, a text preview
 * and a read-state icon) by binding labels to properties of the cell's BindingContext. Theme and
 * the NotificationAppSetClicked functionality flag are read once, when the cell is built, so cells
 * that already exist keep their colours and layout when either changes. A tap on the cell hands
 * the bound object to the ICellViewNotification passed to the constructor.
 */
using System;
using Xamarin.Forms;

namespace NorroTec.Core.CellView
{
    public class CellViewNotification : ViewCell
    {
        /// <summary>
        /// The tap handler calls this without a null check, so the constructor's caller must supply
        /// a non-null instance or every tap will throw.
        /// </summary>
        private ICellViewNotification delegateCellViewNotification;

        public CellViewNotification(ICellViewNotification delegateCellViewNotification)
        {
            this.delegateCellViewNotification = delegateCellViewNotification;

            Label lblSenderName = new Label
            {
                FontFamily = Base.Skin.FontNameDefault,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Gray
            };
            // Binding paths are resolved by name at runtime against the BindingContext; a path
            // with no matching property leaves the label empty rather than failing.
            lblSenderName.SetBinding(Label.TextProperty, "SenderName");
            // Dark theme switches the secondary labels from gray to black; any other theme keeps
            // gray.
            if (Base.Client.theme == "dark")
            {
                lblSenderName.TextColor = Color.Black;
            }

            Label lblPostDate = new Label
            {
                FontFamily = Base.Skin.FontNameDefault,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Gray
            };
            // The bound PostDate passes through ConverterStringDateTime before it becomes the
            // label text.
            lblPostDate.SetBinding(Label.TextProperty, "PostDate", converter: new Converter.ConverterStringDateTime());
            if (Base.Client.theme == "dark")
            {
                lblPostDate.TextColor = Color.Black;
            }

            Label lblSubject = new Label
            {
                FontFamily = Base.Skin.FontNameDefault,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black
            };
            lblSubject.SetBinding(Label.TextProperty, "Subject");

            Label lblContentFormatted = new Label
            {
                FontFamily = Base.Skin.FontNameDefault,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Gray
            };
            // The bound ContentFormatted passes through ConverterStringStripTags first, so the
            // preview shows the converter's output rather than the raw property.
            lblContentFormatted.SetBinding(Label.TextProperty, "ContentFormatted", converter: new Converter.ConverterStringStripTags());

            Image icArrow = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                Source = ImageSource.FromFile("ic_arrow_right.png"),
                Aspect = Aspect.AspectFill
            };

            // Visibility comes from the same functionality check that sets the grid's left margin,
            // so the two stay in step.
            Font.FontAwesomeLabel lblIconRead = new Font.FontAwesomeLabel
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 20,
                WidthRequest = 58,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = Base.Functionality.ValidateFunctionality(Enum.TypeFunctionality.NotificationAppSetClicked)
            };
            lblIconRead.SetBinding(Label.TextProperty, "IconRead");

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Base.Functionality.ValidateFunctionality(Enum.TypeFunctionality.NotificationAppSetClicked) ? 0 : 10, 5, 10, 5),
                RowSpacing = 1,
                ColumnSpacing = 1,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(38, GridUnitType.Absolute) }
                }
            };
            // Layout is 3 rows by 4 columns: icon in column 0, sender and date sharing row 0
            // across the two star columns, and the arrow in the 38-unit column 3.
            grid.Children.Add(lblIconRead, 0, 0);
            grid.Children.Add(icArrow, 3, 0);
            grid.Children.Add(lblSenderName, 1, 0);
            grid.Children.Add(lblPostDate, 2, 0);
            grid.Children.Add(lblSubject, 1, 1);
            grid.Children.Add(lblContentFormatted, 1, 2);
            // The icon and arrow span all three rows so they sit vertically centred beside the
            // text block.
            Grid.SetRowSpan(lblIconRead, 3);
            Grid.SetRowSpan(icArrow, 3);
            // Subject and preview span both star columns, using the width that sender and date
            // split in the header row.
            Grid.SetColumnSpan(lblSubject, 2);
            Grid.SetColumnSpan(lblContentFormatted, 2);
            // Dark theme gives the grid the skin's box background and "transparent" clears it; any
            // other theme value leaves the default background.
            if (Base.Client.theme == "dark")
            {
                grid.BackgroundColor = Base.Skin.backgroundBoxWhite;
            }
            else if (Base.Client.theme == "transparent")
            {
                grid.BackgroundColor = Color.Transparent;
            }
            View = grid;

            // The whole cell is the tap target; there is no separate gesture on the arrow.
            Tapped += CellViewNotification_Tapped;
        }

        void CellViewNotification_Tapped(object sender, EventArgs e)
        {
            // The cast requires the BindingContext to be a Model.NotificationApp: another type
            // throws InvalidCastException, while null is passed on as null.
            Model.NotificationApp notificationApp = (Model.NotificationApp)BindingContext;
            delegateCellViewNotification.NotificationSelected(notificationApp);
        }

        /// <summary>
        /// Callback contract for the page that owns the list; NotificationSelected receives the
        /// tapped item.
        /// </summary>
        public interface ICellViewNotification
        {
            void NotificationSelected(Model.NotificationApp item);
        }
    }
}
