// Stand-in for XFShapeView (ShapeView, ShapeType): a ContentView that carries the shape's settings and its progress (0 to 100) for a renderer.
using Xamarin.Forms;

namespace XFShapeView
{
    /// <summary>
    /// Only two shape types exist here; the XFShapeView library also defines others, such as
    /// Circle, Triangle, Star, Oval, Diamond, Heart and Path, so code using them will not build
    /// against this stub.
    /// </summary>
    public enum ShapeType
    {
        Box,
        ProgressCircle
    }

    public class ShapeView : ContentView
    {
        public static readonly BindableProperty ShapeTypeProperty =
            BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ShapeView), ShapeType.Box);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ShapeView), 0f);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ShapeView), Color.Default);

        public static readonly BindableProperty ProgressBorderWidthProperty =
            BindableProperty.Create(nameof(ProgressBorderWidth), typeof(float), typeof(ShapeView), 0f);

        public static readonly BindableProperty ProgressBorderColorProperty =
            BindableProperty.Create(nameof(ProgressBorderColor), typeof(Color), typeof(ShapeView), Color.Default);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(float), typeof(ShapeView), 0f);

        public ShapeType ShapeType
        {
            get => (ShapeType)GetValue(ShapeTypeProperty);
            set => SetValue(ShapeTypeProperty, value);
        }

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public float ProgressBorderWidth
        {
            get => (float)GetValue(ProgressBorderWidthProperty);
            set => SetValue(ProgressBorderWidthProperty, value);
        }

        public Color ProgressBorderColor
        {
            get => (Color)GetValue(ProgressBorderColorProperty);
            set => SetValue(ProgressBorderColorProperty, value);
        }

        public float Progress
        {
            get => (float)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }
    }
}
