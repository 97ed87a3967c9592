// Stand-in for FNA (Microsoft.Xna.Framework): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The gamepad slot, 0 to 3.
    /// </summary>
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }
}
