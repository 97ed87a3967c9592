using System;

// Attributes read by the C#-to-JavaScript compiler the framework was also built with. On .NET they are
// markers with no effect.
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// JavaScript code the script compiler puts in place of a call. No effect on .NET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class InlineCodeAttribute : Attribute
    {
        /// <summary>
        /// Gives the code.
        /// </summary>
        public InlineCodeAttribute(string code)
        {
        }
    }

    /// <summary>
    /// Keeps the member's name unminified in script. No effect on .NET.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Whether script keeps reflection data for the member. No effect on .NET.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ReflectableAttribute : Attribute
    {
        /// <summary>
        /// Marks the member reflectable.
        /// </summary>
        public ReflectableAttribute()
            : this(true)
        { }

        /// <summary>
        /// Marks the member reflectable or not.
        /// </summary>
        public ReflectableAttribute(bool reflectable)
        {
        }
    }

    /// <summary>
    /// Which members of a type script keeps reflection data for.
    /// </summary>
    public enum MemberReflectability
    {
        /// <summary>No members.</summary>
        None,
        /// <summary>As few members as the type needs.</summary>
        Minimal,
        /// <summary>Public and protected members.</summary>
        PublicAndProtected,
        /// <summary>Members visible outside the assembly.</summary>
        Visible,
        /// <summary>Members, with the names hidden from keywords.</summary>
        HideKeyword,
    }

    /// <summary>
    /// Sets the reflectability of a type's members in script. No effect on .NET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class DefaultMemberReflectabilityAttribute : Attribute
    {
        /// <summary>
        /// Gives the reflectability.
        /// </summary>
        public DefaultMemberReflectabilityAttribute(MemberReflectability reflectability)
        {
        }
    }

    /// <summary>
    /// The member's name in script. No effect on .NET.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ScriptNameAttribute : Attribute
    {
        /// <summary>
        /// Gives the name.
        /// </summary>
        public ScriptNameAttribute(string name)
        {
        }
    }
}
