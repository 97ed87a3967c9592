using System.Collections.Generic;

namespace Brivizo.Serialization
{
    /// <summary>
    /// A list that <see cref="Json.Convert{T}"/> fills from a JSON array.
    /// </summary>
    public class ReflectableList<T> : List<T>
    {
    }
}
