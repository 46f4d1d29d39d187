/*
 * Adds a lazy LINQ-style operator that stops after the first failing item.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EvsaRix.Common.Helpers
{
    public static class LinqHelpers
    {
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> data, Func<T, bool> predicate)
        {
            foreach (var item in data)
            {
                // Yielded before the test, so [1,2,3,4] with x < 3 gives 1, 2, 3.
                yield return item;
                if (!predicate(item))
                    yield break;
            }
        }

    }
}
