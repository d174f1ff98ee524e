/*
 * Contract for finding a method's MethodInfo on a type by name.
 */
using System;
using System.Reflection;

namespace NorroTec.Core.Interfaces
{
    public interface IReflectionHelper
    {
        MethodInfo GetMethodInfo(Type type, string methodName);
    }
}
