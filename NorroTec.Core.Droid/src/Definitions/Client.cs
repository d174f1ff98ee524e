/*
 * Supplies app-wide constants: a lazily created shared Client, the hub address and app id as
 * statics, and virtual defaults for brand colors and the AppCenter token string.
 */
using NorroTec.Core.Resources;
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

        public static string Hub { get { return "http://hub.example"; } }

        public static int AppId()
        {
            return 1;
        }

        /// <summary>
        /// Virtual so a subclass can override the colors, though GetInstance only ever creates a
        /// plain Client.
        /// </summary>
        public virtual Color DefaultColor()
        {
            return Color.FromHex("#005CB8");
        }

        public virtual Color DefaultTextColor()
        {
            return Color.FromHex("#FFFFFF");
        }

        public virtual string AppCenterToken()
        {
            return "android={ANDROID_APP_SECRET};ios={IOS_APP_SECRET}";
        }
    }
}
