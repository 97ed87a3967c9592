using System;

namespace Brivizo.Collections
{
	/// <summary>
	/// Thrown when something went wrong while decompressing a BinFile entry
	/// </summary>
	public class BinFileDecompressionException : Exception
	{

		/// <summary>
		/// Creates a new exception
		/// </summary>
		public BinFileDecompressionException()
		{
		}

		/// <summary>
		/// Creates a new exception
		/// </summary>
		/// <param name="message">Exception message</param>
		public BinFileDecompressionException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates a new exception
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="innerException">The caused exception, if any</param>
		public BinFileDecompressionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

	}

}
