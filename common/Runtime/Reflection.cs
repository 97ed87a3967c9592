using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Brivizo
{
    /// <summary>
    /// Extension methods on enums.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The name of the value, or null if the enum defines none for it.
        /// </summary>
        public static string GetName<TEnum>(this TEnum value) where TEnum : struct, Enum
        {
            return Enum.GetName(value);
        }

        /// <summary>
        /// The value as an int.
        /// </summary>
        public static int ToInt32(this Enum value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Enum helpers.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// True if the enum defines the value (an enum value or a number of its underlying type).
        /// </summary>
        public static bool IsDefined<TEnum>(object value) where TEnum : struct, Enum
        {
            return Enum.IsDefined(typeof(TEnum), value);
        }
    }

    /// <summary>
    /// Extension methods for reflection.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The types the assembly defines.
        /// </summary>
        public static IEnumerable<Type> DefinedTypes(this Assembly assembly)
        {
            return assembly.DefinedTypes.Select(t => t.AsType());
        }

        /// <summary>
        /// The type's attribute of type T, or null if it has none.
        /// </summary>
        public static T GetAttribute<T>(this Type type) where T : Attribute
        {
            return type.GetCustomAttribute<T>();
        }
    }

    /// <summary>
    /// Type conversion helpers.
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// The value as a T: as it is if it already is one, enums from their name or number, other values
        /// through <see cref="System.Convert"/> in the invariant culture. Throws if it cannot convert.
        /// </summary>
        public static T Convert<T>(object value)
        {
            if (value is T same)
                return same;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value == null)
            {
                if (type.IsValueType && type == typeof(T))
                    throw new InvalidCastException("Cannot convert null to " + typeof(T).FullName);
                return default(T);
            }
            if (type.IsEnum)
            {
                if (value is string name)
                    return (T)Enum.Parse(type, name);
                return (T)Enum.ToObject(type, value);
            }
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
