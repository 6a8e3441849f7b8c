/*
 * Lets several DoorTimeSpan objects be appended to a span collection in one call, in argument
 * order.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public static class DTZExtensions
    {
        public static void AddRange(this ICollection<DoorTimeSpan> collection, params DoorTimeSpan[] data)
        {
            foreach (var o in data)
                collection.Add(o);
        }
    }
}
