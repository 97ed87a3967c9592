using System.Collections.Generic;

namespace Brivizo
{
    /// <summary>
    /// Extension methods on collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds every item of the source to the destination, in order.
        /// </summary>
        public static void AddTo<T>(this IEnumerable<T> source, ICollection<T> destination)
        {
            foreach (var item in source)
                destination.Add(item);
        }
    }
}
