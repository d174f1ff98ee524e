/*
 * Reports the folder holding the executing assembly's file, which IoC uses as the default
 * directory to scan for types.
 */
using System.IO;
using System.Reflection;

namespace NorroTec.Core.Base
{
    public class IOHelper
    {
        public static string GetAppPhysicalPath
        {
         get
                {
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
        }
    }
}
