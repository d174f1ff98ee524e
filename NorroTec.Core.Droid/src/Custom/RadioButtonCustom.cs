using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    /// <summary>
    /// One radio option with a text; BindableRadioGroup keeps one of them checked.
    /// </summary>
    public class RadioButtonCustom : Xamarin.Forms.View
    {
        /// <summary>
        /// Text defaults to an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButtonCustom), string.Empty);

        /// <summary>
        /// TwoWay by default, so a binding on Checked receives changes made by the native radio or
        /// by the group.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(RadioButtonCustom), false, BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}
