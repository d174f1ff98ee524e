/*
 * Holds app-wide settings: one lazily created shared instance, a server address, a constant app
 * id, and colors and a token that subclasses can override.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Definitions
{
    public class Client
    {
        private static Client Instance;

        public static Client GetInstance()
        {
            if (Instance == null)
            {
                Instance = new Client();
            }

            return Instance;
        }

        /// <summary>
        /// Reads the NORROTEC_SERVER environment variable on every access and uses the fixed
        /// address only when it is unset.
        /// </summary>
        public static string Hub => System.Environment.GetEnvironmentVariable("NORROTEC_SERVER") ?? "http://hub.example";

        public static int AppId()
        {
            return 1;
        }

        public virtual Color DefaultColor()
        {
            return Color.FromHex("#005CB8");
        }

        public virtual Color DefaultTextColor()
        {
            return Color.FromHex("#FFFFFF");
        }

        /// <summary>
        /// Returns one string that holds a secret for each platform as semicolon-separated
        /// platform=value pairs.
        /// </summary>
        public virtual string AppCenterToken()
        {
            return "android=YOUR_ANDROID_APP_SECRET;ios=YOUR_IOS_APP_SECRET";
        }
    }
}
