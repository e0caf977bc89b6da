/*
 * Runs an action on each element in order. A null sequence does nothing.
 */
using System;
using System.Collections.Generic;

namespace DorneNia.Extensions
{
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null) return;
            foreach (T item in items)
                action(item);
        }
    }
}
