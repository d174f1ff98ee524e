/*
 * Upper-cases string values for display. Non-strings and null pass through, and ConvertBack
 * returns its input unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using NorroTec.Core.Base;

namespace NorroTec.Core.Converter
{
    public class ConverterStringToUpper : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                // ToUpper uses the current culture, not the culture argument passed to Convert.
                return value.ToString().ToUpper();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
