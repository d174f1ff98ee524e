/*
 * Fetches the app's visual customization from the "CustomizationApp" controller and maps the JSON
 * reply field by field into a Customization object. The constructor fills the inherited
 * controller, server and offlineAccess fields, which Execute then works with.
 */
using System.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiCustomizationApp : CallServer
    {
        public ApiCustomizationApp(Server server)
        {
            controller = "CustomizationApp";
            this.server = server;
            offlineAccess = true;
        }

        public Customization GetCustomization(string ticket)
        {
            // Stays null when the reply is empty, so callers must handle a null customization.
            Customization customization = null;
            string ret = Execute("GetCustomization", null, ticket);
            if (!string.IsNullOrEmpty(ret))
            {
                JsonValue jsonobj = JsonValue.Parse(ret);
                // Each key missing from the reply falls back to a default: an empty string for the
                // hex colors, true for NavigationBarLightColor and false for HomeLightColor.
                customization = new Customization()
                {
                    NavigationBarBackgroundHexColor = Utility.ValJson(jsonobj, "navigationBarBackgroundHexColor", string.Empty),
                    NavigationBarTextHexColor = Utility.ValJson(jsonobj, "navigationBarTextHexColor", string.Empty),
                    NavigationBarLightColor = Utility.ValJson(jsonobj, "navigationBarLightColor", true),
                    HomeBackgroundHexColor = Utility.ValJson(jsonobj, "homeBackgroundHexColor", string.Empty),
                    HomeTextHexColor = Utility.ValJson(jsonobj, "homeTextHexColor", string.Empty),
                    HomeLightColor = Utility.ValJson(jsonobj, "homeLightColor", false),
                };
            }

            return customization;
        }

    }
}
