/*
 * Adds each FloorTimeSpan from a params array to any collection, one Add call per item, in array
 * order.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public static class FTZExtensions
    {
        public static void AddRange(this ICollection<FloorTimeSpan> collection, params FloorTimeSpan[] data)
        {
            foreach (var a in data)
                collection.Add(a);
        }
    }
}
