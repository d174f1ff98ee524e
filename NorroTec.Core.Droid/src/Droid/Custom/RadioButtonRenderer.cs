/*
 * Renders RadioButtonCustom as a native Android RadioButton and keeps the two in step both ways.
 * The native control is created once, and its CheckedChange writes the new state back to the
 * element. The element's Checked and Text changes are pushed to the native control, and the
 * handler moves from the old element to the new one on each element change.
 */
using Android.Content;
using Android.Widget;
using NorroTec.Core.Custom;
using NorroTec.Core.Droid.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RadioButtonCustom), typeof(NorroTec.Core.Droid.Custom.RadioButtonRenderer))]
namespace NorroTec.Core.Droid.Custom
{
    public class RadioButtonRenderer : ViewRenderer<RadioButtonCustom, Android.Widget.RadioButton>
    {

        public RadioButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RadioButtonCustom> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unsubscribing the old element stops its later changes from reaching a control
                // that is now bound to another element.
                e.OldElement.PropertyChanged -= ElementOnPropertyChanged;
            }

            // The native control is created only on first attach and reused after that, so its
            // CheckedChange handler is added only once.
            if (Control == null)
            {
                var radButton = new Android.Widget.RadioButton(Context);
                radButton.CheckedChange += radButton_CheckedChange;
                SetNativeControl(radButton);
            }

            if (e.NewElement == null)
            {
                return;
            }

            // Initial values are copied before subscribing, so the control starts out matching the
            // element.
            Control.Text = e.NewElement.Text;
            Control.Checked = e.NewElement.Checked;

            Element.PropertyChanged += ElementOnPropertyChanged;
        }


        void radButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // A user tap updates the element, which raises PropertyChanged and sets the same
            // Checked value back on the native control.
            Element.Checked = e.IsChecked;
        }

        void ElementOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Checked and Text are mirrored; other property changes are ignored here.
            switch (e.PropertyName)
            {
                case "Checked":
                    this.Control.Checked = Element.Checked;
                    break;
                case "Text":
                    this.Control.Text = Element.Text;
                    break;
            }
        }
    }
}
