/*
 * Exception type for graphics device errors, with the three usual constructors passing message and
 * inner exception to Exception.
 */
using System;

namespace Brivizo
{
    public class GraphicsDeviceException : Exception
    {
        public GraphicsDeviceException()
        {
        }

        public GraphicsDeviceException(string message)
            : base(message)
        {
        }

        public GraphicsDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
