// Stand-in for FNA (Microsoft.Xna.Framework): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// FNA's rectangle. The framework only names it in a using alias (GraphicsWrapper.cs) and uses
    /// its own Brivizo.Rectangle, so no member is needed.
    /// </summary>
    public struct Rectangle
    {
    }
}
