/*
 * Holds navigation bar and home screen colors as hex strings, substituting a built-in default
 * whenever a value is null or empty, and exposes them as Xamarin.Forms colors.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class Customization
    {
        string _NavigationBarBackgroundHexColor;
        string _NavigationBarTextHexColor;
        string _HomeBackgroundHexColor;
        string _HomeTextHexColor;
        /// <summary>
        /// Starts true while _HomeLightHolor starts false, so an unset navigation bar reports a
        /// light color and an unset home screen does not.
        /// </summary>
        bool _NavigationBarLightHolor = true;
        bool _HomeLightHolor;

        string _NavigationBarBackgroundHexColorDefault = "#dddddd";
        string _NavigationBarTextHexColorDefault = "#000000";
        string _HomeBackgroundHexColorDefault = "#2c96ae";
        string _HomeTextHexColorDefault = "#ffffff";

        /// <summary>
        /// Setting null or "" restores the default on read, e.g. assigning "" makes the getter
        /// return "#dddddd".
        /// </summary>
        public string NavigationBarBackgroundHexColor { get { return _NavigationBarBackgroundHexColor != null && _NavigationBarBackgroundHexColor != "" ? _NavigationBarBackgroundHexColor : _NavigationBarBackgroundHexColorDefault; } set { _NavigationBarBackgroundHexColor = value; } }
        public string NavigationBarTextHexColor { get { return _NavigationBarTextHexColor != null && _NavigationBarTextHexColor != "" ? _NavigationBarTextHexColor : _NavigationBarTextHexColorDefault; } set { _NavigationBarTextHexColor = value; } }
        public bool NavigationBarLightColor { get { return _NavigationBarLightHolor; } set { _NavigationBarLightHolor = value; } }

        public string HomeBackgroundHexColor { get { return _HomeBackgroundHexColor != null && _HomeBackgroundHexColor != "" ? _HomeBackgroundHexColor : _HomeBackgroundHexColorDefault; } set { _HomeBackgroundHexColor = value; } }
        public string HomeTextHexColor { get { return _HomeTextHexColor != null && _HomeTextHexColor != "" ? _HomeTextHexColor : _HomeTextHexColorDefault; } set { _HomeTextHexColor = value; } }
        public bool HomeLightColor { get { return _HomeLightHolor; } set { _HomeLightHolor = value; } }

        /// <summary>
        /// Each color is parsed from the hex getter on every read, so it reflects the default when
        /// no hex was set.
        /// </summary>
        public Color NavigationBarBackgroundColor => Color.FromHex(this.NavigationBarBackgroundHexColor);
        public Color NavigationBarTextColor => Color.FromHex(this.NavigationBarTextHexColor);

        public Color HomeBackgroundColor => Color.FromHex(this.HomeBackgroundHexColor);
        public Color HomeTextColor => Color.FromHex(this.HomeTextHexColor);
    }
}
