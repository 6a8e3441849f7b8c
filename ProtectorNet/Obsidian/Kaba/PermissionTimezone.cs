/*
 * The users a lockset grants under one user time zone (0 for always, as masters get it).
 */
using System.Collections.Generic;

namespace ProtectorNet.Obsidian.Kaba;

public class PermissionTimezone
{
    public int UserTimeZoneId { get; set; }
    public IEnumerable<UserPermission> Users { get; set; }
}
