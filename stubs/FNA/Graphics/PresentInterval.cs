// Stand-in for FNA (Microsoft.Xna.Framework.Graphics): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// How buffer swaps wait for the display: Default waits for vertical sync, Immediate does not.
    /// </summary>
    public enum PresentInterval
    {
        Default = 0,
        Immediate = 3
    }
}
