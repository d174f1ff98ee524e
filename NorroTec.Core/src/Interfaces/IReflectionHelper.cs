/*
 * Declares one lookup returning MethodInfo for a type and a method name.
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
