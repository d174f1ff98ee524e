/*
 * Persists six navigation-bar and home-screen color settings in AppSettings and keeps one cached
 * Customization object built from them. GetCustomization builds the cache on first use or after
 * Delete. Save writes every value and caches the passed item itself. Delete resets the stored
 * values to null or false and drops the cache, so the next read returns those defaults.
 */
using static NorroTec.Core.Helpers.Settings;
using NorroTec.Core.Model;
using System.Collections.Generic;

namespace NorroTec.Core.Base
{
    public class CustomizationApp
    {
        /// <summary>
        /// Key prefix: each setting is stored as this prefix, a dot and the property name, for
        /// example "Customization.HomeTextHexColor".
        /// </summary>
        static string Sufix = "Customization";
        static string NavigationBarBackgroundHexColor
        {
            get
            {
                // A key that was never set reads back as null for the colors and false for the
                // light flags.
                return AppSettings.GetValueOrDefault(Sufix + ".NavigationBarBackgroundHexColor", null);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".NavigationBarBackgroundHexColor", value);
            }
        }

        static string NavigationBarTextHexColor
        {
            get
            {
                return AppSettings.GetValueOrDefault(Sufix + ".NavigationBarTextHexColor", null);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".NavigationBarTextHexColor", value);
            }
        }

        static bool NavigationBarLightColor
        {
            get
            {
                return AppSettings.GetValueOrDefault(Sufix + ".NavigationBarLightColor", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".NavigationBarLightColor", value);
            }
        }

        static string HomeBackgroundHexColor
        {
            get
            {
                return AppSettings.GetValueOrDefault(Sufix + ".HomeBackgroundHexColor", null);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".HomeBackgroundHexColor", value);
            }
        }

        static string HomeTextHexColor
        {
            get
            {
                return AppSettings.GetValueOrDefault(Sufix + ".HomeTextHexColor", null);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".HomeTextHexColor", value);
            }
        }

        static bool HomeLightColor
        {
            get
            {
                return AppSettings.GetValueOrDefault(Sufix + ".HomeLightColor", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Sufix + ".HomeLightColor", value);
            }
        }

        /// <summary>
        /// Holds the result of LoadData or the last saved item; null means the next
        /// GetCustomization reloads from settings.
        /// </summary>
        static Customization customization;
        public static Customization GetCustomization()
        {
            if(customization == null)
            {
                LoadData();
            }

            return customization;
        }

        private static void LoadData()
        {
            customization = new Customization
            {
                NavigationBarBackgroundHexColor = NavigationBarBackgroundHexColor,
                NavigationBarTextHexColor = NavigationBarTextHexColor,
                NavigationBarLightColor = NavigationBarLightColor,

                HomeBackgroundHexColor = HomeBackgroundHexColor,
                HomeTextHexColor = HomeTextHexColor,
                HomeLightColor = HomeLightColor,
            };
        }

        /// <summary>
        /// Writes each field to settings and then caches this same instance. Later edits to item
        /// therefore show up through GetCustomization without being stored.
        /// </summary>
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

        /// <summary>
        /// Null and false are what an unset key returns, so after Delete a reload yields a
        /// Customization holding default values.
        /// </summary>
        public static void Delete()
        {
            NavigationBarBackgroundHexColor = null;
            NavigationBarTextHexColor = null;
            NavigationBarLightColor = false;

            HomeBackgroundHexColor = null;
            HomeTextHexColor = null;
            HomeLightColor = false;

            customization = null;
        }
    }
}
