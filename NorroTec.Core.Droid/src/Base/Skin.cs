/*
 * Gives static style values to the UI: a fixed default font name, Xamarin.Forms named sizes for
 * Label on the current device, and colors. The color getters read Client.theme on every access, so
 * a theme change shows on the next read. Only the exact value "dark" changes a result; any other
 * value, null included, gives the light-theme defaults.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Class de definição do layout
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// Returned as-is; nothing here checks that the font exists on the device.
        /// </summary>
        public static string FontNameDefault
        {
            get
            {
                return "HelveticaNeue-Medium";
            }
        }

        /// <summary>
        /// Computed on each read by Device.GetNamedSize for Label, so the number varies by
        /// platform.
        /// </summary>
        public static double FontSizeSmall
        {
            get
            {
                return Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }
        }

        public static double FontSizeLarge
        {
            get
            {
                return Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }
        }

        public static double FontSizeMedium
        {
            get
            {
                return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            }
        }

        /// <summary>
        /// Transparent outside the dark theme; in dark, white with its alpha multiplied by 0.7.
        /// </summary>
        public static Color backgroundBoxWhite
        {
            get
            {
                Color valorReturn = Color.Transparent;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.White.MultiplyAlpha(0.7);
                }

                return valorReturn;
            }
        }

        /// <summary>
        /// Both branches give White, so the result is the same in every theme.
        /// </summary>
        public static Color buttonWhiteColor
        {
            get
            {
                Color valorReturn = Color.White;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.White;
                }

                return valorReturn;
            }
        }

        /// <summary>
        /// Black by default, switched to White when the theme is "dark".
        /// </summary>
        public static Color buttonBlackColor
        {
            get
            {
                Color valorReturn = Color.Black;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.White;
                }

                return valorReturn;
            }
        }

        /// <summary>
        /// Both branches give White, so the result does not depend on the theme.
        /// </summary>
        public static Color labelWhiteColor
        {
            get
            {
                Color valorReturn = Color.White;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.White;
                }

                return valorReturn;
            }
        }

        /// <summary>
        /// Same rule as buttonBlackColor: Black, or White under "dark".
        /// </summary>
        public static Color labelBlackColor
        {
            get
            {
                Color valorReturn = Color.Black;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.White;
                }

                return valorReturn;
            }
        }

        /// <summary>
        /// Gray in every theme, since the dark branch assigns the same color.
        /// </summary>
        public static Color labelGrayColor
        {
            get
            {
                Color valorReturn = Color.Gray;

                if (Client.theme == "dark")
                {
                    valorReturn = Color.Gray;
                }

                return valorReturn;
            }
        }

        public static Color SeparatorListViewColorDefault
        {
            get
            {
                // "#000" is black; MultiplyAlpha(0.5) halves its alpha, independent of the theme.
                return Color.FromHex("#000").MultiplyAlpha(0.5);
            }
        }
    }
}
