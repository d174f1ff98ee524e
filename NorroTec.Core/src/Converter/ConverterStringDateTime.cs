/*
 * Formats DateTime values with the general short pattern "g" for display. Other values, null
 * included, pass through unchanged, and so does ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorroTec.Core.Converter
{
    public class ConverterStringDateTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                // The value goes through ToString and Parse under the current thread culture, and
                // the culture argument is never used.
                return DateTime.Parse(value.ToString()).ToString("g");
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
