/*
 * Response body that wraps an unpaged sequence of items of type T as Results.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericListResponse<T>
    {
        public IEnumerable<T> Results { get; set; }

        public GenericListResponse(IEnumerable<T> results)
        {
            Results = results;
        }
    }
}
