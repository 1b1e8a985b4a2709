/*
 * Exception that carries only a message, passed straight to the base.
 */
using System;

namespace common.Communication.Gateway
{
	public class IsaException : Exception
	{
		public IsaException(string message) : base(message) { }
	}
}
