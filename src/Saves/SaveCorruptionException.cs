/*
 * Exception with three constructors, each passing its message and inner exception unchanged to the
 * base Exception.
 */
using System;
namespace Brivizo.Saves
{
	public class SaveCorruptionException : Exception
	{
		public SaveCorruptionException()
		{ }

		public SaveCorruptionException(string message)
			: base(message)
		{ }

		public SaveCorruptionException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
