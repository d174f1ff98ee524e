/*
 * Common exception type for the app, caught before WebException and Exception in TrackingApp and
 * UnregistrationUser; its constructors only pass through to Exception.
 */
using System;

namespace NorroTec.Core.Base
{
    public class ExceptionBase : Exception
    {
        public ExceptionBase()
        {
        }

        public ExceptionBase(string message)
            : base(message)
        {
        }

        public ExceptionBase(string message, Exception innerException)
            : base(message, innerException)
        {
        }   
    }
}
