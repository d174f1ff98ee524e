/*
 * Builds a file-download row on a grid with 2 rows and 4 columns. The bound icon spans both rows
 * on the left, the file name sits over the description in the stretching column, and the file size
 * sits over the upload date in an auto-sized column. A FontAwesome right-angle glyph spans both
 * rows at the end. All content comes from bindings to Icon, FileName, Description, FileSize and
 * UploadedDate on the BindingContext, and the cell defines no tap handling.
 */
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using NorroTec.Core.Custom;
using NorroTec.Core.Font;

namespace NorroTec.Core.CellView
{
    public class CellViewCourseFileDownload : ViewCell
    {
        public CellViewCourseFileDownload()
        {
            Image imgCell = new Image
            {
                Margin = new Thickness(6)
            };

            imgCell.SetBinding(Image.SourceProperty, "Icon");

            #region Labels
            // This label goes in row 0 of the text column. Bottom-aligned text sits the name just
            // above the description in row 1.
            LabelCustom lblFileName = new LabelCustom
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 14,
                TextColor = Color.DarkGray,
            };
            lblFileName.SetBinding(Label.TextProperty, "FileName");

            // This bold line fills the fixed 35-unit second row. One line with tail truncation
            // keeps it inside that height.
            Label lblDescription = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.Black,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            lblDescription.SetBinding(Label.TextProperty, "Description");

            LabelCustom lblFileSize = new LabelCustom
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                Margin = new Thickness(8, 0, 0, 0),
                TextColor = Color.DarkGray,
                MaxLines = 1,
                FontSize = 12,
            };
            lblFileSize.SetBinding(Label.TextProperty, "FileSize");

            LabelCustom lblUploadedDate = new LabelCustom
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0),
                TextColor = Color.DarkGray,
                MaxLines = 1,
                FontSize = 12
            };
            // The "{0:d}" format prints only the date part, in the short-date pattern, and drops
            // the time of day.
            lblUploadedDate.SetBinding(Label.TextProperty, "UploadedDate", converter: null, stringFormat: "{0:d}");

            // The size comes from the platform's Large named size for Label instead of a fixed
            // number, so it follows each device's text sizing.
            FontAwesomeLabel lblIconDetail = new FontAwesomeLabel()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(4, 0, 8, 0),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#7a7a7a"),
                Text = FontAwesome.FAAngleRight

            };
            #endregion


            // The glyph is wrapped in a filling stack so it can centre vertically across both rows
            // once the stack spans them.
            StackLayout stackIconDetail = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { lblIconDetail }
            };

            // Rows are fixed at 25 and 35, so the content is 60 high inside 10 units of padding on
            // every side. Column 0 is a fixed 60 wide for the icon. Column 1 takes whatever width
            // is left after the two Auto columns size to their content.
            Grid gridLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
                ColumnSpacing = 10,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) }},
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }}
            };

            // Children.Add takes the column first and then the row. For example, lblFileSize below
            // lands in column 2, row 0.
            gridLayout.Children.Add(imgCell, 0, 0);
            gridLayout.Children.Add(lblFileName, 1, 0);
            gridLayout.Children.Add(lblDescription, 1, 1);
            gridLayout.Children.Add(lblFileSize, 2, 0);
            gridLayout.Children.Add(lblUploadedDate, 2, 1);
            gridLayout.Children.Add(stackIconDetail, 3, 0);

            // The spans are set after adding. Without them, the icon and the glyph would fill only
            // the top 25-unit row.
            Grid.SetRowSpan(imgCell, 2);
            Grid.SetRowSpan(stackIconDetail, 2);

            View = gridLayout;
        }
    }
}
