/*
 * Android renderer for ElrotraDatePicker, registered through the ExportRenderer attribute. After
 * the base property handling runs, it copies the element's text alignment onto the native
 * control's gravity and sets the native background color. Init has an empty body.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Elrotra.UI;
using Elrotra.Renderers;

using System.ComponentModel;

[assembly: ExportRenderer(typeof(ElrotraDatePicker), typeof(ElrotraDatePickerRenderer))]
namespace Elrotra.Renderers
{
    public class ElrotraDatePickerRenderer : DatePickerRenderer
    {
        public static void Init()
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Both steps below write to Control, so they are skipped while it is null.
            if (this.Control != null)
            {
                switch (((ElrotraDatePicker)Element).TextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = Android.Views.GravityFlags.Left;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = Android.Views.GravityFlags.Right;
                        break;
                    case Xamarin.Forms.TextAlignment.Center:
                    // Center and any other alignment value fall through to centered gravity.
                    default:
                        Control.Gravity = Android.Views.GravityFlags.Center;
                        break;
                }

                // Color.Default becomes transparent, so an unset background leaves no native fill;
                // any other color is converted with ToAndroid and applied.
                Control.SetBackgroundColor((((ElrotraDatePicker)Element).BackgroundColor == Xamarin.Forms.Color.Default) ? Xamarin.Forms.Color.Transparent.ToAndroid() : ((ElrotraDatePicker)Element).BackgroundColor.ToAndroid());
            }
        }
    }
}
