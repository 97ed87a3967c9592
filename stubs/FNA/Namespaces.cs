// Stand-in for FNA: IVideoPlayerProvider.cs imports these two FNA namespaces but uses nothing from
// them. A namespace exists only through a type in it, so each holds one empty internal class.

namespace Microsoft.Xna.Framework.Content
{
    internal static class ContentNamespace
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    internal static class PackedVectorNamespace
    {
    }
}
