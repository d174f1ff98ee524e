/*
 * Keeps the app's navigation-bar and home-screen colour settings in device preferences and hands
 * them out as one Customization object. Six private static properties each map to a preference key
 * made of Sufix, a dot and the setting name, e.g. "Customization.HomeTextHexColor".
 * GetCustomization builds the object from those keys on first use and then returns the same cached
 * instance. Save writes every field back to preferences and makes the passed item the new cached
 * instance.
 */
using NorroTec.Core.Model;
using Xamarin.Essentials;

namespace NorroTec.Core.Base
{
    public class CustomizationApp
    {
        static string Sufix = "Customization";

        /// <summary>
        /// Cached result, null until the first GetCustomization or Save call. Save replaces it by
        /// reference, so later edits to a saved item change what GetCustomization returns without
        /// touching preferences.
        /// </summary>
        private static Customization customization;

        private static string NavigationBarBackgroundHexColor
        {
            get
            {
                // A key that was never written reads back as null; the bool settings below read
                // back as false.
                return Preferences.Get((Sufix + ".NavigationBarBackgroundHexColor"), null);
            }
            set
            {
                Preferences.Set((Sufix + ".NavigationBarBackgroundHexColor"), value);
            }
        }
        private static string NavigationBarTextHexColor
        {
            get
            {
                return Preferences.Get((Sufix + ".NavigationBarTextHexColor"), null);
            }
            set
            {
                Preferences.Set((Sufix + ".NavigationBarTextHexColor"), value);
            }
        }
        private static bool NavigationBarLightColor
		{
            get
			{
                return Preferences.Get((Sufix + ".NavigationBarLightColor"), false);
            }
            set
            {
                Preferences.Set((Sufix + ".NavigationBarLightColor"), value);
            }
		}
        private static string HomeBackgroundHexColor
        {
            get
            {
                return Preferences.Get((Sufix + ".HomeBackgroundHexColor"), null);
            }
            set
            {
                Preferences.Set((Sufix + ".HomeBackgroundHexColor"), value);
            }
        }
        private static string HomeTextHexColor
        {
            get
            {
                return Preferences.Get((Sufix + ".HomeTextHexColor"), null);
            }
            set
            {
                Preferences.Set((Sufix + ".HomeTextHexColor"), value);
            }
        }
        private static bool HomeLightColor
        {
            get
            {
                return Preferences.Get((Sufix + ".HomeLightColor"), false);
            }
            set
            {
                Preferences.Set((Sufix + ".HomeLightColor"), value);
            }
        }

        public static Customization GetCustomization()
        {
            // Preferences are read only once per process, because only Save replaces the cached
            // object after this.
            if (customization == null) LoadData();

            return customization;
        }

        private static void LoadData()
        {
            customization = new Customization() 
            { 
                NavigationBarBackgroundHexColor = NavigationBarBackgroundHexColor, 
                NavigationBarTextHexColor = NavigationBarTextHexColor, 
                NavigationBarLightColor = NavigationBarLightColor,
                HomeBackgroundHexColor = HomeBackgroundHexColor,
                HomeTextHexColor = HomeTextHexColor,
                HomeLightColor = HomeLightColor
            };
        }

        public static void Save(Customization item)
        {
            NavigationBarBackgroundHexColor = item.NavigationBarBackgroundHexColor;
            NavigationBarTextHexColor = item.NavigationBarTextHexColor;
            NavigationBarLightColor = item.NavigationBarLightColor;
            HomeBackgroundHexColor = item.HomeBackgroundHexColor;
            HomeTextHexColor = item.HomeTextHexColor;
            HomeLightColor = item.HomeLightColor;

            customization = item;
        }

    }
}
