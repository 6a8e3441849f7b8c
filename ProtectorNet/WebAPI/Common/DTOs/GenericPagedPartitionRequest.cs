/*
 * Paged request with an optional PartitionId alongside the inherited paging fields.
 */
namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericPagedPartitionRequest<T> : GenericPagedRequest<T>
    {
        public int? PartitionId { get; set; }
    }
}
