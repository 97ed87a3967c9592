using System;

namespace Brivizo
{
    /// <summary>
    /// A width and a height in doubles.
    /// </summary>
    public struct SizeF
    {
        /// <summary>
        /// The width.
        /// </summary>
        public double Width;
        /// <summary>
        /// The height.
        /// </summary>
        public double Height;

        /// <summary>
        /// Creates a size.
        /// </summary>
        public SizeF(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
