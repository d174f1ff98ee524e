/*
 * Registers this class through the assembly ExportRenderer attribute as the Android renderer for
 * CustomCarouselView. It derives from the carousel plugin's renderer, and its OnAttachedToWindow
 * override only forwards to the base.
 */
using Android.Content;
using CarouselView.FormsPlugin.Android;
using NorroTec.Core.View;
using NorroTec.Core.Droid.Custom;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomCarouselView), typeof(CustomCarouselViewRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class CustomCarouselViewRenderer : CarouselViewRenderer
    {

        public CustomCarouselViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }
    }
}
