/*
 * Finds a public static method by name on the type or its base types, and returns null when none
 * exists; overloads that share the name throw AmbiguousMatchException.
 */
using System;
using System.Reflection;
using NorroTec.Core.Interfaces;
using NorroTec.Core.Resource;
using NorroTec.Core.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ReflectionService))]
namespace NorroTec.Core.Droid.Services
{
    public class ReflectionService : IReflectionHelper
    {
        public MethodInfo GetMethodInfo(Type type, string methodName)
        {
            return type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod);
        }
    }
}
