using System;

namespace Brivizo.Gif
{
	/// <summary>
	/// Specified gif data format was invalid.
	/// </summary>
	public class GifFormatException : Exception
	{
		/// <summary>
		/// Creates a new GifFormatException.
		/// </summary>
		public GifFormatException()
		{}
		
		/// <summary>
		/// Creates a new GifFormatException containing the specified message.
		/// </summary>
		public GifFormatException(string message) : base(message)
		{}
		
		/// <summary>
		/// Creates a new GifFormatException containing the specified message and inner exception.
		/// </summary>
		public GifFormatException(string message, Exception inner) : base(message, inner)
		{}
	}
}
