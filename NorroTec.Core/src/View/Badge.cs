using NorroTec.Core.Custom;
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Short text (counter, percentage, points) centred on a rounded box of BoxColor.
    /// </summary>
    public class Badge : Grid
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Badge), string.Empty);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Badge), Color.White);

        public static readonly BindableProperty BoxColorProperty = BindableProperty.Create(nameof(BoxColor), typeof(Color), typeof(Badge), Color.Default);

        protected RoundedBoxCustom box;
        protected Label label;

        /// <summary>
        /// Round badge: height and minimum width are both size.
        /// </summary>
        public Badge(double size, double fontSize) : this(size, size, fontSize)
        {
        }

        /// <summary>
        /// FontFamily writes through to the label, so it can only be set here, after the chained
        /// constructor has created the label.
        /// </summary>
        public Badge(Size size, double fontSize, string fontFamily) : this(size.Width, size.Height, fontSize)
        {
            FontFamily = fontFamily;
        }

        public Badge(double width, double height, double fontSize)
        {
            WidthRequest = width;
            // The minimum width keeps a layout from squeezing the badge below its requested width.
            MinimumWidthRequest = width;
            HeightRequest = height;

            // Half the height rounds the ends fully. A height of 24 gives radius 12, and a 24 by
            // 24 badge is a circle.
            box = new RoundedBoxCustom { CornerRadius = height / 2 };
            box.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BoxColor), source: this));

            label = new Label
            {
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));

            // The label is added after the box so it is drawn on top of it in the same cell.
            Children.Add(box);
            Children.Add(label);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color BoxColor
        {
            get { return (Color)GetValue(BoxColorProperty); }
            set { SetValue(BoxColorProperty, value); }
        }

        public string FontFamily
        {
            get { return label.FontFamily; }
            set { label.FontFamily = value; }
        }

        public FontAttributes FontAttributes
        {
            get { return label.FontAttributes; }
            set { label.FontAttributes = value; }
        }
    }
}
