using Xamarin.Forms;

namespace NorroTec.Core.View
{
    /// <summary>
    /// Date picker used by DatePickerView.
    /// </summary>
    public class DatePickerNullable : DatePicker
    {
        public DatePickerNullable()
        {
        }
    }
}
