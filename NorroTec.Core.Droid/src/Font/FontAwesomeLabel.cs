/*
 * Label whose FontFamily is always set from FontAwesome.GetAwesomeFont; the second constructor
 * also puts the given icon string in Text.
 */
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Font
{
    public class FontAwesomeLabel : Label
    {
        public FontAwesomeLabel()
        {
            FontFamily = FontAwesome.GetAwesomeFont();
        }

        public FontAwesomeLabel(String fontAwesomeIcon = null)
        {
            FontFamily = FontAwesome.GetAwesomeFont();
            Text = fontAwesomeIcon;
        }
    }
}
