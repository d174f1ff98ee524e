/*
 * Holds app-wide settings as static members: the server address, account feature flags, the
 * current theme name and an app id.
 */
namespace NorroTec.Core.Base
{
    public class Client
    {
        private static InstancesController<Client> ictrl = new InstancesController<Client>();

        /// <summary>
        /// Returns ictrl.GetInstance() when ictrl.HasCustom() is true, otherwise a new Client on
        /// every call.
        /// </summary>
        public static Client GetInstance()
        {
            return (!ictrl.HasCustom()) ? new Client() :  ictrl.GetInstance();
        }

        [IoCConstructor]
        protected Client()
        {
        }

        /// <summary>
        /// Read from the NORROTEC_SERVER environment variable, falling back to a fixed address when
        /// it is not set.
        /// </summary>
        public static string server { get { return System.Environment.GetEnvironmentVariable("NORROTEC_SERVER") ?? "http://server.example"; } }

        public static bool canCreateUser { get { return false; } }
        public static bool canResetPassword { get { return true; } }

               
        /// <summary>
        /// Colors compares this against "dark", so it must hold the lower-case theme name.
        /// </summary>
        public static string theme = "default";

        /// <summary>
        /// Theme names; theme holds the lower-case name.
        /// </summary>
        public enum Theme { DEFAULT, DARK }

        protected bool _openMainPagesInDetail = true;
        /// <summary>
        /// Virtual so subclasses can override it; here it always returns true.
        /// </summary>
        public virtual bool openMainPagesInDetail { get { return true; } }

        public static int AppId()
        {
            return 1;
        }

    }
}
