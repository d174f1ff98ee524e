// Stand-in for CarouselView.FormsPlugin.Android's CarouselViewRenderer (Init, the Context constructor; OnAttachedToWindow comes from Android.Views.View):
// a renderer of the stand-in CarouselViewControl over a plain native view.
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms.Platform.Android;

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer : ViewRenderer<CarouselViewControl, global::Android.Views.View>
    {
        public CarouselViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public static void Init()
        {
        }
    }
}
