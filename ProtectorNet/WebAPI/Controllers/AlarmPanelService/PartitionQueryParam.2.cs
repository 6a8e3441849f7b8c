using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    /// <summary>
    /// Paging, ordering and filter options for alarm partition queries; PartitionIndex is only
    /// meaningful together with PanelId.
    /// </summary>
    public class PartitionQueryParam : GenericPagedRequest<AlarmPartition>
    {
        public int? PartitionId { get; set; }

        /// <summary>
        /// Optional filter
        /// </summary>
        public int PanelId { get; set; }

        /// <summary>
        /// Optional Partition index of the panel. If set, then the PanelId must be set.
        /// </summary>
        public uint PartitionIndex { get; set; }

        public bool IncludeSite { get; set; }
    }

    public class ActivateCommandOutputRequest
    {
        public byte NumOutputNumber { get; set; }
    }
}
