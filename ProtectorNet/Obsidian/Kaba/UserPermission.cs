/*
 * A user as a lockset update gathers it: id, name, privacy override, the partitions of a master and
 * the ids of the cards that may become lock credentials.
 */
using System.Collections.Generic;

namespace ProtectorNet.Obsidian.Kaba;

public class UserPermission
{
    public int UserId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool PrivacyOverride { get; set; }
    public int[] PartitionIds { get; set; }
    public IEnumerable<int> Credentials { get; set; }
}
