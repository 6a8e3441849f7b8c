/*
 * Request carrying an optional partition id, paired with a response holding a status and string
 * results.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class GetRealtimeContexts
    {
        public int? PartitionId { get; set; }
    }

    public class GetRealtimeContextsResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public IEnumerable<String> Results { get; set; }
    }
}
