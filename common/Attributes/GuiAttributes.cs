using System;

namespace Brivizo.Gui.Documentation
{
    /// <summary>
    /// Marks a member for the GUI documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public sealed class GenerateDocsAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a type usable from GUI definitions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public sealed class GuiSupportAttribute : Attribute
    {
    }
}

namespace Brivizo.Dynamic
{
    /// <summary>
    /// Marks a type that converts from a string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ParsableAttribute : Attribute
    {
    }
}
