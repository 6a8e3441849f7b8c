/*
 * Paged list request returning DSRListResponse rows, optionally narrowed by a nullable partition
 * id.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO;

namespace ProtectorNet.WebAPI.Controllers.AssaDSRServerService
{
    public class QueryDSR : GenericPagedRequest<DSRServerResponseDTO.DSRListResponse>
    {
        public int? PartitionId { get; set; }
    }
}
