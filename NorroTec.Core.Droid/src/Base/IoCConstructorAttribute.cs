using System;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Атрибут для указания привязки определенного конструктора
    /// </summary>
    public class IoCConstructorAttribute : Attribute
    {
        /// <summary>
        /// The index is the key that InstancesController and GetInstance use to pick a constructor;
        /// it must be unique within one class.
        /// </summary>
        public IoCConstructorAttribute(int constructorIndex)
        {
            ConstructorIndex = constructorIndex;
        }

        /// <summary>
        /// Индекс конструктора
        /// </summary>
        public int ConstructorIndex { get; private set; }
    }
}
