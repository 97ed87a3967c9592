// Stand-in for FNA (Microsoft.Xna.Framework.Graphics): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// FNA's 2D texture. The framework only names it in a using alias (GraphicsWrapper.cs) and
    /// draws with its own Brivizo.Texture, so no member is needed.
    /// </summary>
    public class Texture2D
    {
    }
}
