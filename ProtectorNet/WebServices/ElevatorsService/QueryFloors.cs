using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// Paged query over elevator floors, optionally of one partition (the parent panel's).
    /// </summary>
    public class QueryFloors : GenericPagedRequest<Floor>
    {
        public int? PartitionId { get; set; }
    }
}
