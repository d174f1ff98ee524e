/*
 * Returns the folder of the running assembly, falling back to the Android application's data
 * directory when the assembly location gives an empty or null directory name.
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
                string dataDir = "";
                dataDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(dataDir))
                {
                    dataDir = Android.App.Application.Context.ApplicationInfo.DataDir;
                }
                return dataDir;
            }
        }
    }
}
