/*
 * Derives from Exception directly, so catching BaseException does not catch it.
 */
using System;

namespace NorroTec.Core.Exceptions
{
    public class RequiredException : Exception
    {
        public RequiredException(string message) : base(message)
        {
        }
    }
}
