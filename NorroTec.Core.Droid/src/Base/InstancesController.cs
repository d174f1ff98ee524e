/*
 * Looks for at most one subclass of T through IoC.GetDerivedTypesOf. For each constructor of T
 * marked with IoCConstructorAttribute, it maps the marker's index to the subclass constructor with
 * the same parameter types. All lookup and checking happens once, in the constructor. Afterwards
 * HasCustom reports whether any mapping exists, and GetInstance invokes the mapped subclass
 * constructor. Callers such as UnregistrationUser.GetInstance use the subclass when HasCustom is
 * true and construct T themselves otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Создание кастомного конструктора через параметры
    /// </summary>
    public class InstancesController<T> where T : class
    {
        /// <summary>
        /// Set only at the end of the constructor; true exactly when at least one index was mapped.
        /// </summary>
        bool hasCustom = false;
        /// <summary>
        /// IoCConstructor index to subclass constructor; filled only in the constructor and read by
        /// GetInstance.
        /// </summary>
        Dictionary<int, ConstructorInfo> dCtr = new Dictionary<int, ConstructorInfo>();

        /// <summary>
        /// Создание кастомного конструктора через параметры
        /// </summary>
        public InstancesController()
        {
            Type currType = typeof(T);
            var customList = IoC.GetDerivedTypesOf(currType);

            if (customList.Count > 1)
            {
                throw new Exception(string.Format("Only one class must derive from {0}! Found: {1}", currType.FullName, customList));
            }
            // With zero subclasses nothing is mapped, so hasCustom stays false and every
            // GetInstance call throws.
            if (customList.Count == 1)
            {
                // Non-public constructors are scanned too, so a protected marked constructor of T
                // is found.
                var typeCtrs = currType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var typeCtrsTypes = new Dictionary<int, Type[]>();

                Type attrType = typeof(IoCConstructorAttribute);

                foreach (var ctr in typeCtrs)
                {
                    // inherit is false, so only a marker declared directly on this constructor
                    // counts.
                    var ctya = ctr.GetCustomAttributes(attrType,false).FirstOrDefault() as IoCConstructorAttribute;

                    if (ctya != null)
                    {
                        // Two constructors of T carrying the same index cannot be told apart, so
                        // construction fails.
                        if (typeCtrsTypes.ContainsKey(ctya.ConstructorIndex))
                        {
                            throw new Exception(string.Format("Duplicate constructor with same IoCConstructor index attribute!"));
                        }

                        typeCtrsTypes.Add(ctya.ConstructorIndex, ctr.GetParameters().Select(x => x.ParameterType).ToArray());
                    }
                }

                Type customType = customList[0];
                foreach (var ctrType in typeCtrsTypes)
                {
                    // GetConstructor(Type[]) searches public constructors only, with exactly these
                    // parameter types. For example, a protected parameterless T() marked with
                    // index 0 needs a public parameterless subclass constructor.
                    ConstructorInfo customCtr = customType.GetConstructor(ctrType.Value);

                    if (customCtr == null)
                    {
                        throw new Exception(string.Format("Class derived from {0} must have same constructor as {0}!", currType.FullName));
                    }

                    dCtr.Add(ctrType.Key, customCtr);
                }
            }

            // Example: one subclass and one marked constructor give Count 1, so hasCustom is true.
            hasCustom = dCtr.Count>0 ? true : false;
        }

        /// <summary>
        /// Вернуть если кастомные конструкторы создан?
        /// </summary>
        /// <returns></returns>
        public bool HasCustom()
        {
            return hasCustom;
        }

        /// <summary>
        /// Вернуть инстанцию объекта через конструктор по индексу
        /// </summary>
        /// <param name="constructorIndex">Индекс конструктора атрибут IoCConstructor</param>
        /// <param name="allParams">Все параметры конструктора</param>
        /// <returns></returns>
        public T GetInstance(int constructorIndex, params object[] allParams)
        {
            // Callers should check HasCustom first, because with no subclass every index lands
            // here.
            if (!dCtr.ContainsKey(constructorIndex))
            {
                throw new Exception(string.Format("Constructor with IoCConstructor index attribute {0} not found!", constructorIndex));
            }

            // allParams must match the subclass constructor's parameters in count, order and type.
            return dCtr[constructorIndex].Invoke(allParams) as T;
        }
    }
}
