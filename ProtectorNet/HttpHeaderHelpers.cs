/*
 * Extension that copies a header's values into a new StringValues built from an array.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using ProtectorNet.CommonActors;
using System.Linq;

namespace ProtectorNet
{
    public static class HttpHeaderHelpers
    {
        /// <summary>
        /// The inner call resolves to the dictionary's own TryGetValue, not this method; a missing
        /// key returns false with no values.
        /// </summary>
        public static bool TryGetValue(this IHeaderDictionary headers, string key, out StringValues keyVals)
        {
            var res = headers.TryGetValue(key, out StringValues str);
            keyVals = new(str.ToArray());
            return res;
        }
    }
}
