/*
 * EventArgs that carries a single value fixed at construction.
 */
namespace NorroTec.Core.Extension
{
    using System;

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
