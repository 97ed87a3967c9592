// Stand-in for FNA (Microsoft.Xna.Framework): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The game class of FNA. The framework runs its own main loop and only uses this type to find
    /// the FNA assembly (FNAPlatformEXT reflects on the internals next to it).
    /// </summary>
    public class Game
    {
    }
}
