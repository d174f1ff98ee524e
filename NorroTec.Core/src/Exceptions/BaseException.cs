/*
 * Common exception type that offers the standard message and message-plus-inner-exception
 * constructors.
 */
using System;

namespace NorroTec.Core.Exceptions
{
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }

        public BaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
