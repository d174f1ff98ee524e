/*
 * Static properties give this build's fixed values: a PIN, a support contact, a project number,
 * and a privacy policy address built from the configured server.
 */
using CoreBase = NorroTec.Core.Base;
using CoreData = NorroTec.Core.Data;

namespace NorroTec.Base
{
    public class Client : CoreBase.Client
    {
        public static string Pin
        {
            get
            {
                return "<PIN>";
            }
        }
        public static string AboutContactSupport
        {
            get
            {
                return "helpdesk@support.example";
            }
        }
        public static string AboutPrivacyPolicy
        {
            get
            {
                // Nothing is cached: each read calls GetServer again, turns the result into a base
                // string through the core utility with the two flags shown, and appends the fixed
                // page path.
                return CoreBase.Utility.GetServerInstance(new CoreData.DataServer().GetServer(), false, true) + "/Custom/<CLIENTE>Custom/Mobile/PrivacyPolicy.html";
            }
        }

        public static string GCMProjectNumber
        {
            get
            {
                return "<GCM_PROJECT_NUMBER>";
            }
        }
    }
}
