/*
 * One EvoSaffire lockset as a lockset update gathers it: its ids, partition, site time zone and name,
 * and the users it grants, grouped by user time zone.
 */
using System.Collections.Generic;

namespace ProtectorNet.Obsidian.Kaba;

public class DeviceAssignments
{
    public int Id { get; set; }
    public string KabaEvoDeviceId { get; set; }
    public int PartitionId { get; set; }
    public string Timezone { get; set; }
    public string Name { get; set; }
    public List<PermissionTimezone> Permissions { get; set; }
}
