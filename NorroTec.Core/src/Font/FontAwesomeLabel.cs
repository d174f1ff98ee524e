/*
 * Label whose font family comes from FontAwesome.GetAwesomeFont and which can show the given icon
 * text.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Font
{
    public class FontAwesomeLabel : Label
    {
        /// <summary>
        /// Chosen for new FontAwesomeLabel(), which leaves Text unset.
        /// </summary>
        public FontAwesomeLabel()
        {
            FontFamily = FontAwesome.GetAwesomeFont();
        }

        public FontAwesomeLabel(string fontAwesomeIcon = null)
        {
            FontFamily = FontAwesome.GetAwesomeFont();
            Text = fontAwesomeIcon;
        }
    }
}
