/*
 * Response bodies for create operations, returning the new int or Guid key, or several int keys,
 * together with an optional message.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericAddResponse
    {
        public int Id { get; set; }
        public string? Message { get; set; }
    }

    public class GenericGUIDAddResponse
    {
        public System.Guid Id { get; set; }
        public string? Message { get; set; }
    }

    public class GenericMultiAddResponse
    {
        public IEnumerable<int> Ids { get; set; }
        public string? Message { get; set; }
    }
}
