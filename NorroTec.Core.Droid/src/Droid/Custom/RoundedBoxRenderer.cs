/*
 * Draws RoundedBoxCustom as a filled rounded rectangle in its background color. Drawing is enabled
 * for the native view when an element is attached, and the view is redrawn whenever CornerRadius
 * changes. Draw converts the corner radius to pixels using the ratio of drawn width to element
 * width.
 */
using Android.Graphics;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RoundedBoxCustom), typeof(RoundedBoxRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class RoundedBoxRenderer : BoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            // SetWillNotDraw(false) makes Android call Draw for this view.
            SetWillNotDraw(false);
            Invalidate();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == RoundedBoxCustom.CornerRadiusProperty.PropertyName)
            {
                Invalidate();
            }
        }

        public override void Draw(Canvas canvas)
        {
            RoundedBoxCustom rbView = Element as RoundedBoxCustom;
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            Paint paint = new Paint
            {
                Color = rbView.BackgroundColor.ToAndroid(),
                AntiAlias = true
            };

            GetDrawingRect(rect);
            // Scales the radius from Xamarin.Forms units to pixels. For example, a 300-pixel rect
            // for a 100-unit-wide element with CornerRadius 10 gives a 30-pixel radius.
            float cornerRadius = (float)((rect.Width() / rbView.Width) * rbView.CornerRadius);
            canvas.DrawRoundRect(new RectF(rect), cornerRadius, cornerRadius, paint);
        }
    }
}
