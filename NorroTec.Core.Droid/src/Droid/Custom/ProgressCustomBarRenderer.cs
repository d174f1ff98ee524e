/*
 * Android renderer for ProgressBarCustom that makes the bar thicker by scaling the native progress
 * bar vertically. When an element is attached, its HeightRequest is used directly as the vertical
 * scale factor, so a request of 4 draws the bar at four times its normal height.
 */
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ProgressBarCustom), typeof(ProgressCustomBarRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class ProgressCustomBarRenderer : ProgressBarRenderer
    {
        private ProgressBarCustom progressBarCustom;

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            this.progressBarCustom = e.NewElement as ProgressBarCustom;
            if (this.progressBarCustom != null)
                this.Control.ScaleY = (float)this.progressBarCustom.HeightRequest;
        }
    }

}
