/*
 * Applies TintedImage's TintColor to the native image as a color filter. SetTint runs when an
 * element is attached and again on each TintColor change. It does nothing until both the native
 * control and the element exist.
 */
using Android.Graphics;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TintedImage), typeof(TintedImageRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class TintedImageRenderer : ImageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            SetTint();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == TintedImage.TintColorProperty.PropertyName)
            {
                SetTint();
            }
        }

        void SetTint()
        {
            if (Control == null || Element == null)
            {
                return;
            }

            // Transparent means no tint: any existing filter is removed and no new one is added.
            if (((TintedImage)Element).TintColor.Equals(Xamarin.Forms.Color.Transparent))
            {
                if (this.Control.ColorFilter != null)
                {
                    this.Control.ClearColorFilter();
                }
                return;
            }

            // Screen blend mode lightens the image toward the tint color rather than replacing its
            // pixels.
            var filter = new PorterDuffColorFilter(((TintedImage)Element).TintColor.ToAndroid(), PorterDuff.Mode.Screen);
            Control.SetColorFilter(filter);
        }
    }
}
