/*
 * Bit flags for health actions; each member is a distinct bit, so actions combine with OR.
 */
using System;

namespace ProtectorNet.Health.Abstract;

[Flags]
public enum HealthActionFlags
{
    None = 0,
    Icon = 1 << 0,
    Log = 1 << 1,
    EmailSysAdmins = 1 << 2,
    EmailDealer = 1 << 3,
    WebpushSysAdmins = 1 << 4,
    Obsidian = 1 << 5,
    EmailUsers = 1 << 6
}
