/*
 * Wraps a sequence so it is pulled from its source only once. Items are read on demand and kept in
 * a list, and each later enumeration replays that list before reading further from the shared
 * source enumerator. The extension methods pick the ordered wrapper when the source is an
 * IOrderedEnumerable, so callers keep that static type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeCloudConnector.Helpers
{
    public class CachingEnumerable<T> : IEnumerable<T>
    {
        protected IEnumerator<T> baseEnumerator;
        protected IList<T> cachedItems = new List<T>();

        public CachingEnumerable(IEnumerable<T> enumerable)
        {
            baseEnumerator = enumerable.GetEnumerator();
        }

        /// <summary>
        /// Reads from the source until the cache holds an item at currentIndex, and returns false
        /// once the source runs out. For example, with 3 items cached and index 5 it reads up to 3
        /// more.
        /// </summary>
        protected virtual bool CacheNextItem(int currentIndex)
        {
            while (currentIndex >= cachedItems.Count)
            {
                if (!baseEnumerator.MoveNext())
                {
                    return false;
                }
                cachedItems.Add(baseEnumerator.Current);
            }
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            var currentIndex = 0;
            // Cached items are served first, so two enumerations running in step share the reads:
            // whichever is ahead fetches, and the other finds the item already in the list.
            while (currentIndex < cachedItems.Count || CacheNextItem(currentIndex))
            {
                yield return cachedItems[currentIndex++];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class OrderedCachingEnumerable<T> : CachingEnumerable<T>, IOrderedEnumerable<T>
    {
        public OrderedCachingEnumerable(IEnumerable<T> enumerable)
            : base(enumerable)
        {
            baseEnumerator = enumerable.GetEnumerator();
        }

        public IOrderedEnumerable<T> CreateOrderedEnumerable<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer, bool descending)
        {
            throw new NotImplementedException("Not sure if this is strictly required by our use.");
        }
    }

    public static class CachingEnumerableExtension
    {
        public static IEnumerable<T> ToCachingEnumerable<T>(this IEnumerable<T> source)
        {
            return new CachingEnumerable<T>(source);
        }

        public static IOrderedEnumerable<T> ToCachingEnumerable<T>(this IOrderedEnumerable<T> source)
        {
            return new OrderedCachingEnumerable<T>(source);
        }
    }
}
