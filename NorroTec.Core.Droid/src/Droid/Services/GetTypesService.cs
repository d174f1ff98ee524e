/*
 * Loads the assembly named NorroTec and returns every type in it for which fn returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Java.Lang;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Resource;

[assembly: Xamarin.Forms.Dependency(typeof(NorroTec.Core.Droid.Services.GetTypesService))]
namespace NorroTec.Core.Droid.Services
{
    public class GetTypesService : IGetTypes
    {
        public List<Type> GetTypes(System.Func<Type, bool> fn, string dir)
        {
            List<Type> types = new List<Type>();

            try
            {
                string packageName = global::Android.App.Application.Context.ApplicationInfo.PackageName;

                string assemblyName = "NorroTec";

                // Assembly.Load throws FileNotFoundException when no assembly of that name can be
                // found.
                var assemblyType = Assembly.Load(assemblyName);

                // A null fn throws ArgumentNullException from Where. Types that fail to load make
                // GetTypes throw ReflectionTypeLoadException, which is passed on to the caller.
                types.AddRange(assemblyType.GetTypes().Where(fn));
            }
            catch (ReflectionTypeLoadException ex)
            {
                throw ex;
            }

            return types;
        }
    }
}
