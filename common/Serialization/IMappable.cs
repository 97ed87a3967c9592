namespace Brivizo
{
    /// <summary>
    /// Marks a type that maps to and from <see cref="JsonValue"/>.
    /// </summary>
    public interface IMappable
    {
    }

    /// <summary>
    /// A type that builds itself from a <see cref="JsonValue"/>.
    /// </summary>
    public interface IMappable<T>
    {
        /// <summary>
        /// Builds a new value from the JSON; the instance it is called on is not used.
        /// </summary>
        T FromJson(JsonValue json);
    }
}
