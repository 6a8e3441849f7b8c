/*
 * Holds the state of one lock's database update: its update and lock ids, start time, status, and
 * two separate percentage values for download and processing.
 */
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;

namespace ProtectorNet.Lockset.Schlage.Common;

public class ActiveDatabase
{
    public int UpdateId { get; set; }
    public int LockId { get; set; }
    public DateTime StartedOn { get; set; }
    public DbDownloadStatus Status { get; set; }
    public int DownloadPercent { get; set; }
    public int ProcessPercent { get; set; }
}
