/*
 * Reads the partition ids a request is scoped to from the ScopedPartitionId query parameter or, if
 * that key is absent, from the PartitionId header.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Auth
{
    public static class HTTPRequestHelpers
    {
        /// <summary>
        /// Extension of AspNetCore HttpRequest which will validate if the scoped partition field is set
        /// </summary>
        public static bool HasPartitionScope(this HttpRequest request)
        {
            StringValues stringValues;
            // The header is checked only when the query key is absent. A present but empty query
            // value returns false without looking at the header.
            if (!request.Query.TryGetValue("ScopedPartitionId", out stringValues) && !request.Headers.TryGetValue("PartitionId", out stringValues))
                return false;

            return !string.IsNullOrEmpty(stringValues.FirstOrDefault());
        }

        /// <summary>
        /// Extension of AspNetCore HttpRequest which will provide scoped partition id
        /// </summary>
        public static IEnumerable<int> GetPartitionsScoped(this HttpRequest request)
        {
            StringValues stringValues;
            if (!request.Query.TryGetValue("ScopedPartitionId", out stringValues))
                if (!request.Headers.TryGetValue("PartitionId", out stringValues))
                    return new List<int>();

            string ids = stringValues.FirstOrDefault();

            if (string.IsNullOrEmpty(ids))
                return new List<int>();

            // Splits the first value on commas and drops entries that do not parse or are zero.
            // For example, "3,abc,0,7" gives [3, 7].
            return 
                (from a 
                    in ids.Split(',').ToList() 
                    select int.TryParse(a, out int val) ? val : 0)
                .Where(a => a != 0).ToList();
        }
    }
}
