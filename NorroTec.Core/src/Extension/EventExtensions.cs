/*
 * Extension helpers that raise an event only when at least one handler is subscribed.
 */
namespace NorroTec.Core.Extension
{
    using System;

    public static class EventExtensions
    {
        /// <summary>
        /// Wraps the value in a new EventArgs&lt;T&gt;. A null handler skips both the allocation
        /// and the call.
        /// </summary>
        public static void Invoke<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            if (handler != null)
            {
                handler(sender, new EventArgs<T>(value));
            }
        }

        /// <summary>
        /// Returns false when nothing is subscribed, so the caller knows no handler ran.
        /// </summary>
        public static bool TryInvoke<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
                return true;
            }
            return false;
        }
    }
}
