/*
 * Defines the row shape QueryDSR returns for each listed lock-management server.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO
{
    public class DSRServerResponseDTO
    {
        /// <summary>
        /// Carries the same fields as ClientAddDSRRequest, plus Id, SiteName and ShowEvents.
        /// </summary>
        public class DSRListResponse
        {
            public int Id { get; set; }
            public string DSRAddress { get; set; }
            public int DSRPort { get; set; }
            public string Name { get; set; }
            public string PartitionName { get; set; }
            public int PartitionId { get; set; }
            public int SiteId { get; set; }
            public string SiteName { get; set; }
            public bool ShowEvents { get; set; }
            public bool IsHttp { get; set; }
        }
    }
}
