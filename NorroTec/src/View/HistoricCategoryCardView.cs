using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.View
{
    /// <summary>
    /// Card for one historic item: name, finalization and expiration dates, and the status in the
    /// status colour (a hex string such as "#2E7D32").
    /// </summary>
    public class HistoricCategoryCardView : ContentView
    {
        /// <summary>
        /// Each callback writes straight into its view and runs only when the value changes. The
        /// constructor must therefore leave every view as the "" default would: empty name and
        /// status, dates hidden, strip uncoloured.
        /// </summary>
        public static readonly BindableProperty CourseNameProperty = BindableProperty.Create(nameof(CourseName), typeof(string), typeof(HistoricCategoryCardView), "",
            propertyChanged: (b, o, n) => ((HistoricCategoryCardView)b).lblCourseName.Text = (string)n);

        public static readonly BindableProperty FinishedDateProperty = BindableProperty.Create(nameof(FinishedDate), typeof(string), typeof(HistoricCategoryCardView), "",
            propertyChanged: (b, o, n) => SetDate(((HistoricCategoryCardView)b).lblFinishedDate, AppResource.DateFinalizationIn, (string)n));

        public static readonly BindableProperty ExpirationDateProperty = BindableProperty.Create(nameof(ExpirationDate), typeof(string), typeof(HistoricCategoryCardView), "",
            propertyChanged: (b, o, n) => SetDate(((HistoricCategoryCardView)b).lblExpirationDate, AppResource.DateExpirationIn, (string)n));

        public static readonly BindableProperty ItemStatusProperty = BindableProperty.Create(nameof(ItemStatus), typeof(string), typeof(HistoricCategoryCardView), "",
            propertyChanged: (b, o, n) => ((HistoricCategoryCardView)b).lblItemStatus.Text = (string)n);

        public static readonly BindableProperty ItemStatusColorProperty = BindableProperty.Create(nameof(ItemStatusColor), typeof(string), typeof(HistoricCategoryCardView), "",
            propertyChanged: (b, o, n) => ((HistoricCategoryCardView)b).SetStatusColor((string)n));

        public string CourseName
        {
            get => (string)GetValue(CourseNameProperty);
            set => SetValue(CourseNameProperty, value);
        }

        public string FinishedDate
        {
            get => (string)GetValue(FinishedDateProperty);
            set => SetValue(FinishedDateProperty, value);
        }

        public string ExpirationDate
        {
            get => (string)GetValue(ExpirationDateProperty);
            set => SetValue(ExpirationDateProperty, value);
        }

        public string ItemStatus
        {
            get => (string)GetValue(ItemStatusProperty);
            set => SetValue(ItemStatusProperty, value);
        }

        public string ItemStatusColor
        {
            get => (string)GetValue(ItemStatusColorProperty);
            set => SetValue(ItemStatusColorProperty, value);
        }

        private readonly BoxView boxStatusColor;
        private readonly Label lblCourseName;
        private readonly Label lblFinishedDate;
        private readonly Label lblExpirationDate;
        private readonly Label lblItemStatus;

        public HistoricCategoryCardView()
        {
            // The 4-unit strip fills the card's height and carries the status colour.
            boxStatusColor = new BoxView { WidthRequest = 4, VerticalOptions = LayoutOptions.Fill, BackgroundColor = Color.Transparent };
            // Long names are cut with an ellipsis, so the name stays on one line.
            lblCourseName = new Label { TextColor = Skin.labelBlackColor, FontSize = Skin.FontSizeMedium, LineBreakMode = LineBreakMode.TailTruncation };
            lblFinishedDate = new Label { TextColor = Skin.labelGrayColor, FontSize = Skin.FontSizeSmall, IsVisible = false };
            lblExpirationDate = new Label { TextColor = Skin.labelGrayColor, FontSize = Skin.FontSizeSmall, IsVisible = false };
            lblItemStatus = new Label { TextColor = Skin.labelBlackColor, FontSize = Skin.FontSizeSmall };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 5, 10, 5),
                Spacing = 10,
                Children =
                {
                    boxStatusColor,
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 2,
                        Children = { lblCourseName, lblFinishedDate, lblExpirationDate, lblItemStatus }
                    }
                }
            };
        }

        /// <summary>
        /// An empty date hides its line; otherwise the line reads e.g. "Finalizado em 01/02/2024".
        /// </summary>
        private static void SetDate(Label label, string format, string date)
        {
            // IsVisible is set first because the text chosen next depends on it.
            label.IsVisible = !string.IsNullOrEmpty(date);
            // The resource string is used as a composite format with the date as {0}, so stray
            // braces in it make string.Format throw.
            label.Text = label.IsVisible ? string.Format(format, date) : "";
        }

        /// <summary>
        /// A missing or malformed hex colour leaves the strip and the status text uncoloured.
        /// </summary>
        private void SetStatusColor(string hexColor)
        {
            Color color = Color.Default;
            try
            {
                // Null or empty skips parsing, and any exception from FromHex is swallowed, so the
                // colour stays Default.
                if (!string.IsNullOrEmpty(hexColor)) color = Color.FromHex(hexColor);
            }
            catch { }

            // Default maps back to the constructor's look, so clearing the colour later undoes an
            // earlier one.
            boxStatusColor.BackgroundColor = color.IsDefault ? Color.Transparent : color;
            lblItemStatus.TextColor = color.IsDefault ? Skin.labelBlackColor : color;
        }
    }
}
