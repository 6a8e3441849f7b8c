/*
 * Paged request for access point listings, typed on the list response, that adds optional
 * partition and serial number filters.
 */
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using static System.Net.WebRequestMethods;
using ProtectorNet.NCE;

namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService.DTO
{
    public class QueryAccessPoint : GenericPagedRequest<DSRAccessPointListResponse>
    {
        /// <summary>
        /// Nullable, so an omitted partition filter stays null and is distinct from partition zero.
        /// </summary>
        public int? PartitionId { get; set; }
        public string SerialNumber { get; set; }

    }
}
