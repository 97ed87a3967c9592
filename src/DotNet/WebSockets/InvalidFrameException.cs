using System;

namespace Brivizo.DotNet.WebSockets
{
    /// <summary>
    /// Exception used to indicate invalid frame data.
    /// </summary>
    public class InvalidFrameException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Brivizo.DotNet.WebSockets.InvalidFrameException"/> class.
        /// </summary>
        public InvalidFrameException()
            : base()
        {
         
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Brivizo.DotNet.WebSockets.InvalidFrameException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A string variable containing the exception message.</param>
        public InvalidFrameException(string message)
            : base(message)
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Brivizo.DotNet.WebSockets.InvalidFrameException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A string variable containing the exception message.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic)
        /// if no inner exception is specified (input parameter of the <see cref="Exception.InnerException"/> parameter).</param>
        public InvalidFrameException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
