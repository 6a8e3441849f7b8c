/*
 * The permission of one credential on one lock: its schedules (none for always), valid from and until
 * as local yyyy-MM-ddTHH:mm, and whether it overrides the lock's privacy mode.
 */
using System.Collections.Generic;

namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaCredentialPermission
{
    public List<KabaSchedule> Schedule { get; set; }
    public string ValidFrom { get; set; }
    public string ValidUntil { get; set; }
    public bool PrivacyOverride { get; set; }
}
