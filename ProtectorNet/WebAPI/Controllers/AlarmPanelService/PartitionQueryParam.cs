/*
 * Request shapes for alarm panel calls: a paged query over alarm partitions that selects by panel,
 * partition id or index, and a command-output activation identified by a byte-sized number.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    public class PartitionQueryParam : GenericPagedRequest<AlarmPartition>
    {
        public int? PartitionId { get; set; }
        public int PanelId { get; set; }
        public uint PartitionIndex { get; set; }
        public bool IncludeSite { get; set; }
    }

    public class ActivateCommandOutputRequest
    {
        public byte NumOutputNumber { get; set; }
    }
}
