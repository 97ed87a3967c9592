using System;

namespace Brivizo {
    /// <summary>
    /// The exception that is thrown when there is an error related to an operation on a <see cref="GraphicsContext"/> in the graphics package.
    /// </summary>
    public class GraphicsContextException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsContextException"/> class.
        /// </summary>
        public GraphicsContextException() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsContextException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GraphicsContextException(string message) : base(message) { }
    }
}
