/*
 * Static wrappers that look up the platform's IVersion through DependencyService on every call;
 * each platform project must register an implementation.
 */
using Xamarin.Forms;

namespace NorroTec.Core.Services
{
    public class Version
    {
        public interface IVersion { 
        
            string GetVersion();
            string GetVersionShort();
        }

        public static string GetVersion()
        {
            return DependencyService.Get<IVersion>().GetVersion();
        }

        public static string GetVersionShort()
        {
            return DependencyService.Get<IVersion>().GetVersionShort();
        }
    }
}
