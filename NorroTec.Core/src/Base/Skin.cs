/*
 * Supplies the font name, named font sizes and colours for the UI, with some colours switching
 * when Client.theme is "dark". Font sizes come from Device.GetNamedSize for Label on each read, so
 * they follow the platform's named sizes.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class Skin
    {
        public static string FontNameDefault
        {
            get
            {
                return "HelveticaNeue-Medium";
            }
        }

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

        public static Color backgroundBoxWhite
        {
            get
            {
                // Transparent in the default theme; white at 70% opacity in the dark theme.
                Color result = Color.Transparent;

                if (Client.theme == "dark")
                    result = Color.White.MultiplyAlpha(0.7);

                return result;
            }

        }

        public static Color buttonWhiteColor
        {
            get
            {
                Color result = Color.White;

                if (Client.theme == "dark")
                    result = Color.White;

                return result;
            }
        }

        public static Color buttonBlackColor
        {
            get
            {
                // Black normally and white when the theme is dark; labelBlackColor follows the
                // same rule.
                Color result = Color.Black;

                if (Client.theme == "dark")
                    result = Color.White;

                return result;
            }
        }

        public static Color labelWhiteColor
        {
            get
            {
                // labelWhiteColor and buttonWhiteColor give white, and labelGrayColor gives gray,
                // whatever the theme.
                Color result = Color.White;

                if (Client.theme == "dark")
                    result = Color.White;

                return result;
            }
        }

        public static Color labelBlackColor
        {
            get
            {
                Color result = Color.Black;

                if (Client.theme == "dark")
                    result = Color.White;

                return result;
            }
        }

        public static Color labelGrayColor
        {
            get
            {
                Color result = Color.Gray;

                if (Client.theme == "dark")
                    result = Color.Gray;

                return result;
            }
        }

        public static Color SeparatorListViewColorDefault
		{
			get
			{
                // Black at half opacity, the same in every theme.
                return Color.FromHex("#000").MultiplyAlpha(0.5);
			}
		}
    }
}
