using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// Paged query over elevators, optionally of one partition (the parent panel's).
    /// </summary>
    public class QueryElevators : GenericPagedRequest<Elevator>
    {
        public int? PartitionId { get; set; }
    }
}
