using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Collections
{
    /// <summary>
    /// A collection over a live list, whose items are found by a key: the text of the item's
    /// ToString(). Items added to the wrapped list are found at once.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class Collection<T> : System.Collections.ObjectModel.Collection<T> where T : class
    {
        /// <summary>
        /// Initializes a new instance of the Collection class over the given list.
        /// </summary>
        /// <param name="list">The list to wrap; it is not copied.</param>
        public Collection(IList<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Tells whether an item has the given key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <param name="caseSensitive">False to compare the key in any letter case.</param>
        /// <returns>True when an item has the key.</returns>
        public bool ContainsKey(string key, bool caseSensitive)
        {
            return GetValue(key, caseSensitive) != null;
        }

        /// <summary>
        /// Gets the first item with the given key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <param name="caseSensitive">False to compare the key in any letter case.</param>
        /// <returns>The item, or null when no item has the key.</returns>
        public T GetValue(string key, bool caseSensitive)
        {
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (T item in Items)
            {
                if (item != null && string.Equals(item.ToString(), key, comparison))
                    return item;
            }
            return null;
        }
    }
}
