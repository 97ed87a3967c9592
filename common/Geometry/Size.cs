using System;

namespace Brivizo
{
    /// <summary>
    /// A width and a height in whole units.
    /// </summary>
    public struct Size
    {
        /// <summary>
        /// The width.
        /// </summary>
        public int Width;
        /// <summary>
        /// The height.
        /// </summary>
        public int Height;

        /// <summary>
        /// Creates a size.
        /// </summary>
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A whole size converts to the same size in doubles.
        /// </summary>
        public static implicit operator SizeF(Size size)
        {
            return new SizeF(size.Width, size.Height);
        }
    }
}
