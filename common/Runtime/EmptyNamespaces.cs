// Namespaces the files import without using anything from them; a namespace exists only while it holds
// a type, so each holds an internal marker.

namespace Brivizo.Bitwise
{
    internal static class NamespaceMarker
    {
    }
}

namespace Brivizo.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace Brivizo.Graphics
{
    internal static class NamespaceMarker
    {
    }
}
