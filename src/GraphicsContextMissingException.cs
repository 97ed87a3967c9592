using System;

namespace Brivizo {
    /// <summary>
    /// The exception that is thrown when there is no valid <see cref="GraphicsContext"/> available.
    /// </summary>
    public class GraphicsContextMissingException : GraphicsContextException {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsContextMissingException"/> class.
        /// </summary>
        public GraphicsContextMissingException()
            : base("No context is current in the calling code.") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsContextMissingException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GraphicsContextMissingException(string message)
            : base(NormalizeMessageEnd(message) + " No context is current in the calling code.") { }

        /// <summary>
        /// Makes sure the caller's message ends with punctuation before the fixed sentence is
        /// appended. For example, "Draw failed" becomes "Draw failed. No context is current in the
        /// calling code."
        /// </summary>
        private static string NormalizeMessageEnd(string message) {
            // A null or empty message is passed back unchanged. Concatenation treats null as
            // empty, so the result then starts with a space.
            if (string.IsNullOrEmpty(message))
                return message;
            message = message.Trim();
            // If the message was only whitespace, trimming leaves an empty string, which has no
            // last character to inspect.
            if (message.Length == 0)
                return message;
            switch (message[message.Length - 1]) {
                case '.':
                case ':':
                case ';':
                case '!':
                    // A message that already ends in one of these marks is kept as it is, to avoid
                    // outputs like "failed!." or "failed:.".
                    return message;
                default:
                    return message + ".";
            }
        }
    }
}
