using System;

namespace Brivizo
{
    /// <summary>
    /// Mirror flips a sprite horizontally, Flip vertically.
    /// </summary>
    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        Mirror = 1,
        Flip = 2
    }

    /// <summary>
    /// None draws in call order; Texture groups sprites per texture into child batches.
    /// </summary>
    public enum BatchSortMode
    {
        None,
        Texture
    }
}
