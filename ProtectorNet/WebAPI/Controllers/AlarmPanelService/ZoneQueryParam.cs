/*
 * Paged alarm zone query that also carries the panel, partition indexes and zone index used when
 * writing a label.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

public class ZoneQueryParam : GenericPagedRequest<AlarmZone>
{
    public int? PartitionId { get; set; }
    public int PanelId { get; set; }
    public int[] PartitionIndex { get; set; }
    public uint ZoneIndex { get; set; }
}
