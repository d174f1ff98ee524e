using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    /// <summary>
    /// Image clipped to a circle, with a border in BorderColor (see the platform renderer).
    /// </summary>
    public class ImageCircle : Image
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ImageCircle), Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
