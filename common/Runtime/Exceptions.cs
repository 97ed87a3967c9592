using System;

namespace Brivizo
{
    /// <summary>
    /// Thrown when data is not in the expected format.
    /// </summary>
    public class InvalidFormatException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public InvalidFormatException(string message)
            : base(message)
        { }

        /// <summary>
        /// Creates the exception with its cause.
        /// </summary>
        public InvalidFormatException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// Thrown when an item is added under a key that is already taken.
    /// </summary>
    public class DuplicateItemException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public DuplicateItemException(string message)
            : base(message)
        { }
    }
}
