using System;
using System.Globalization;
using Xamarin.Forms;
using System.Web;
using NorroTec.Core.Base;

namespace NorroTec.Core.Converter
{
    public class ConverterStringStripTags : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                // Tags are stripped before decoding. Encoded markup such as &lt;b&gt; therefore
                // survives as literal text instead of being removed.
                return HttpUtility.HtmlDecode(Utility.StripTagsRegexCompiled(value.ToString()));
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
