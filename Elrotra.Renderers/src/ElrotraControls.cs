using Xamarin.Forms;

namespace Elrotra.UI
{
    /// <summary>
    /// A Picker whose text alignment the Android renderer applies to the native field.
    /// </summary>
    public class ElrotraPicker : Picker
    {
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(Xamarin.Forms.TextAlignment), typeof(ElrotraPicker), Xamarin.Forms.TextAlignment.Start);

        public Xamarin.Forms.TextAlignment TextAlignment
        {
            get { return (Xamarin.Forms.TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
    }

    /// <summary>
    /// A DatePicker whose text alignment the Android renderer applies to the native field.
    /// </summary>
    public class ElrotraDatePicker : DatePicker
    {
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(Xamarin.Forms.TextAlignment), typeof(ElrotraDatePicker), Xamarin.Forms.TextAlignment.Start);

        public Xamarin.Forms.TextAlignment TextAlignment
        {
            get { return (Xamarin.Forms.TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
    }
}
