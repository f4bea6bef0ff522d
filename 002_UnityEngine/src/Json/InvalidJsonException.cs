/*
 * An Exception subclass that carries only a message and adds nothing else.
 */
using System;

namespace Json
{
	public class InvalidJsonException : Exception
	{
		public InvalidJsonException(string message) : base(message) { }
	}
}
