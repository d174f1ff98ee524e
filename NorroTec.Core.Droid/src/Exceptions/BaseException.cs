/*
 * Base exception type that only forwards a message and an optional inner exception to Exception.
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
