/*
 * Fetches the app's colour customization from the server and maps the JSON reply onto a
 * Customization object field by field, with a default for each missing key.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Json;

namespace NorroTec.Core.Api
{
    public class ApiCustomizationApp : CallServer
    {

        /// <summary>
        /// Sets controller, server and offlineAccess once; nothing else in this class changes them.
        /// </summary>
        public ApiCustomizationApp(Server server)
        {
            controller = "CustomizationApp";
            this.server = server;
            offlineAccess = true;
        }

        public Customization GetCustomization(string ticket)
        {
            // start process
            Customization result = null;

            // excute
            var response = Execute("GetCustomization", null, ticket);
            // An empty or null reply returns null rather than a default object, so callers must
            // handle null.
            if (!string.IsNullOrEmpty(response))
            {
                var data = JsonValue.Parse(response);
                // Missing keys fall back field by field: the colour strings to empty,
                // NavigationBarLightColor to true and HomeLightColor to false.
                result = new Customization()
                {
                    NavigationBarBackgroundHexColor = Utility.ValJson<string>(data, "navigationBarBackgroundHexColor", string.Empty),
                    NavigationBarTextHexColor = Utility.ValJson<string>(data, "navigationBarTextHexColor", string.Empty),
                    NavigationBarLightColor = Utility.ValJson<bool>(data, "navigationBarLightColor", true),

                    HomeBackgroundHexColor = Utility.ValJson<string>(data, "homeBackgroundHexColor", string.Empty),
                    HomeTextHexColor = Utility.ValJson<string>(data, "homeTextHexColor", string.Empty),
                    HomeLightColor = Utility.ValJson<bool>(data, "homeLightColor", false)
                };
            }

            // result
            return result;
        }
    }
}
