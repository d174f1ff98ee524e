/*
 * Reads the app version through DependencyService's platform implementation of the nested IVersion
 * interface, looked up on each call.
 */
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Services
{
    public class Version
    {
        public interface IVersion
        {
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
