/*
 * Exception that carries only a message, passed straight to Exception.
 */
using System;

namespace NorroTec.Core.Exceptions
{
	public class RequiredException : Exception
	{
		public RequiredException(String message) : base(message)
		{
		}
	}
}
