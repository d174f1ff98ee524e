/*
 * Static properties hide the same-named ones of the base Client with fixed values for this build.
 * Because they use the new modifier, only code that refers to this type sees them.
 * AboutPrivacyPolicy joins the current server instance to a fixed page path on every read.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Data;

namespace NorroTec.Base
{
    public class Client : NorroTec.Core.Base.Client
    {
        new public static string Pin
        {
            get
            {
                return "MELDARIX";
            }
        }

        new public static string AboutContactSupport
        {
            get
            {
                return "helpdesk@cylalia.example";
            }
        }

        new public static string AboutPrivacyPolicy
        {
            get
            {
                return Utility.GetServerInstance(new DataServer().GetServer(), false, true) + "/Custom/MeldarixCustom/Mobile/PrivacyPolicy.html";
            }
        }

        new public static string GCMProjectNumber
        {
            get
            {
                return "YOUR_GCM_PROJECT_NUMBER";
            }
        }
    }
}
