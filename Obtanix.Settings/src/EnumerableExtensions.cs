/*
 * Counts the items of a non-generic sequence by enumerating it once, because non-generic
 * IEnumerable has no count of its own.
 */
using System.Collections.Generic;

namespace Obtanix.Settings
{
    static class EnumerableExtensions
    {
        public static int Count(this System.Collections.IEnumerable source)
        {
            int count = 0;
            foreach (var _ in source) { count++; }
            return count;
        }
    }
}
