/*
 * Makes LabelCustom labels on Android stop at the element's MaxLines and end with an ellipsis when
 * the text is longer. This is set once, when the element attaches.
 */
using Android.Text;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LabelCustom), typeof(LabelCustomRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class LabelCustomRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                if (e.NewElement is LabelCustom)
                {
                    LabelCustom customType = (LabelCustom)e.NewElement;
                    // Ellipsize End cuts off the last shown line with an ellipsis once MaxLines is
                    // reached.
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                    Control.SetMaxLines(customType.MaxLines);
                }
            }
        }
    }
}
