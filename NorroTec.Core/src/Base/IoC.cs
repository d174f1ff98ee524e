/*
 * Lets a single class derived from a core class replace it at runtime. IoC finds derived types or
 * interface implementers by handing a predicate and a directory to the platform's IGetTypes
 * service; by default the directory is the executing assembly's folder. When it is constructed,
 * InstancesController<T> uses this to map each [IoCConstructor] index on T's constructors to the
 * derived type's constructor with the same parameter types. GetInstance then invokes the mapped
 * constructor with the given arguments. When no derived type exists, HasCustom is false and
 * callers create T themselves, as UnregistrationUser does.
 */
using NorroTec.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace NorroTec.Core.Base
{
    public class IoC
    {
        public static List<Type> GetDerivedTypesOf(Type t)
        {
            return GetDerivedTypesOf(t, getCurrentDomainDirectory());
        }

        public static List<Type> GetDerivedTypesOf(Type t, string dir)
        {
            // Matches classes that inherit from t at any depth, but not t itself.
            return getTypes(delegate (Type x) { return x.IsSubclassOf(t); }, dir);
        }

        public static List<Type> GetTypesOfInterface(Type t)
        {
            return GetTypesOfInterface(t, getCurrentDomainDirectory());
        }

        public static List<Type> GetTypesOfInterface(Type t, string dir)
        {
            // Matches types that list t among their interfaces, including interfaces inherited
            // from base types.
            return getTypes(delegate (Type x) { return x.GetInterfaces().Any(y => y == t); }, dir);
        }

        static string getCurrentDomainDirectory()
        {
            return IOHelper.GetAppPhysicalPath;
        }

        static List<Type> getTypes(Func<Type, bool> fn, string dir)
        {
            // The actual scan is done by the platform implementation registered with
            // DependencyService.
            return DependencyService.Get<IGetTypes>().GetTypes(fn, dir);
        }
    }

    public class IoCConstructorAttribute : Attribute
    {
        /// <summary>
        /// The index, 0 by default, is the key GetInstance uses to choose a constructor.
        /// </summary>
        public IoCConstructorAttribute(int order = 0)
        {
            ConstructorIndex = order;
        }

        public int ConstructorIndex { get; private set; }
    }

    public class InstancesController<T> where T : class
    {
        bool hasCustom = false;
        Dictionary<int, ConstructorInfo> dCtr = new Dictionary<int, ConstructorInfo>();

        public InstancesController()
        {
            Type t = typeof(T);
            List<Type> derivedTypes = IoC.GetDerivedTypesOf(t);
            // With two or more subclasses the controller has no way to pick one, so construction
            // fails.
            if (derivedTypes.Count > 1) throw new Exception($"Only one class must derive from {t.FullName}! Found: {derivedTypes}");
            if (derivedTypes.Count == 1)
            {
                // Constructors are read from T, not from the subclass, and non-public ones are
                // included so a protected base constructor can carry the attribute.
                ConstructorInfo[] cInfo = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                Dictionary<int, Type[]> dCtrParams = new Dictionary<int, Type[]>();
                Type iocConstructorType = typeof(IoCConstructorAttribute);
                foreach (ConstructorInfo ci in cInfo)
                {
                    IoCConstructorAttribute iocConstructor = ci.GetCustomAttributes(iocConstructorType, false).FirstOrDefault() as IoCConstructorAttribute;
                    if (iocConstructor != null)
                    {
                        // Each index may be used by only one constructor of T.
                        if (dCtrParams.ContainsKey(iocConstructor.ConstructorIndex)) throw new Exception("Duplicate constructor with same IoCConstructor index attribute!");
                        dCtrParams.Add(iocConstructor.ConstructorIndex, ci.GetParameters().Select(x => x.ParameterType).ToArray());
                    }
                }

                Type derivedType = derivedTypes[0];

                foreach (KeyValuePair<int, Type[]> ctrParams in dCtrParams)
                {
                    // Type.GetConstructor with a type array finds only public instance
                    // constructors. The subclass must therefore declare a public constructor with
                    // exactly the parameter types of the marked base constructor, or construction
                    // fails.
                    ConstructorInfo dCi = derivedType.GetConstructor(ctrParams.Value);
                    if (dCi == null) throw new Exception($"Class derived from {t.FullName} must have same constructor as {t.FullName}!");
                    dCtr.Add(ctrParams.Key, dCi);
                }
            }
            // True only when a subclass exists and T has at least one marked constructor.
            hasCustom = dCtr.Count > 0;
        }

        public bool HasCustom()
        {
            return hasCustom;
        }

        public T GetInstance(int constructorIndex, params object[] allParams)
        {
            if (!dCtr.ContainsKey(constructorIndex)) throw new Exception($"Constructor with IoCConstructor index attribute {constructorIndex} not found!");
            // The arguments must match the mapped constructor's parameters in count and type, or
            // Invoke throws.
            return dCtr[constructorIndex].Invoke(allParams) as T;
        }

        /// <summary>
        /// Builds through the constructor marked with index 0 (a parameterless [IoCConstructor]).
        /// </summary>
        public T GetInstance(params object[] allParams)
        {
            return GetInstance(BuildConstructor.Default, allParams);
        }

        public static class BuildConstructor
        {
            public const int Default = 0;
        }
    }

    /// <summary>
    /// Constructor indexes used with IoCConstructor/GetInstance.
    /// </summary>
    public enum IoCConstructors { First }

    public enum InstancesTypeEnum { NoParameters, MenuPage }

    public static class CustomType
    {
        public const int NEW = 0;
        public const int NEW_01 = 1;
        public const int NEW_02 = 2;
    }
}
