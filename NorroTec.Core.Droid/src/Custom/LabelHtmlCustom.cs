/*
 * Adds a bindable Url string to an HTML label, stored in the Xamarin.Forms bindable property
 * system so that data bindings and styles can read and set it.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    public class LabelHtmlCustom : LabelHtml
    {
        public LabelHtmlCustom()
        {
        }

        /// <summary>
        /// Url has no backing field: reads and writes go through UrlProperty, so code and a bound
        /// source work on the same stored value.
        /// </summary>
        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        /// <summary>
        /// Url binds two-way by default and starts as an empty string.
        /// </summary>
        public static BindableProperty UrlProperty = BindableProperty.Create<LabelHtmlCustom, string>(ctrl => ctrl.Url, string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanging: (bindable, oldValue, newValue) =>
        {
            (bindable as LabelHtmlCustom).Url = newValue;
        });

    }
}
