/*
 * Android renderer for ElrotraPicker, registered through the ExportRenderer attribute. After base
 * property handling, it maps the element's TextAlignment to native gravity and applies the
 * background color. Init has an empty body.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elrotra.UI;
using Elrotra.Renderers;

using System.ComponentModel;

[assembly: ExportRenderer(typeof(ElrotraPicker), typeof(ElrotraPickerRenderer))]
namespace Elrotra.Renderers
{
    public class ElrotraPickerRenderer : PickerRenderer
    {
        public static void Init()
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Skips the native updates while Control is null, since each one writes to it.
            if(this.Control != null)
            {
                switch (((ElrotraPicker)Element).TextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = Android.Views.GravityFlags.Left;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = Android.Views.GravityFlags.Right;
                        break;
                    case Xamarin.Forms.TextAlignment.Center:
                    // Center shares this branch with any alignment value not listed above.
                    default:
                        Control.Gravity = Android.Views.GravityFlags.Center;
                        break;
                }

                // An unset (Default) background is replaced with transparent; an explicit color is
                // converted with ToAndroid and used directly.
                Control.SetBackgroundColor((((ElrotraPicker)Element).BackgroundColor == Xamarin.Forms.Color.Default) ? Xamarin.Forms.Color.Transparent.ToAndroid() : ((ElrotraPicker)Element).BackgroundColor.ToAndroid());
            }
        }
    }
}
