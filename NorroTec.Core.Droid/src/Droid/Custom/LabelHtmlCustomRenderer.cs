/*
 * Shows a label's text as HTML with clickable links, parsing it on attach and again whenever Text
 * changes.
 */
using System.ComponentModel;
using Android.Text;
using Android.Text.Method;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LabelHtml), typeof(LabelHtmlCustomRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class LabelHtmlCustomRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.LinksClickable = true;
                // LinkMovementMethod is what makes link spans react to taps; LinksClickable alone
                // does not route touches to them.
                Control.MovementMethod = LinkMovementMethod.Instance;
                Control.TextFormatted = Html.FromHtml(Control.Text);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The base call writes the new Text to Control first, so the markup is parsed from it
            // and replaces the plain text.
            if (Control != null && e.PropertyName == Label.TextProperty.PropertyName)
            {
                Control.TextFormatted = Html.FromHtml(Control.Text);
            }
        }
    }
}
