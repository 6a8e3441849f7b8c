/*
 * Adds a params-style AddRange to span collections that appends each given span in order, and
 * calling it with no arguments changes nothing.
 */
using System.Collections;
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public static class UTZExtensions
    {
        public static void AddRange(this ICollection<UserTimeSpan> collection,params UserTimeSpan[] data)
        {
            foreach (var d in data)
                collection.Add(d);
        }
    }
}
