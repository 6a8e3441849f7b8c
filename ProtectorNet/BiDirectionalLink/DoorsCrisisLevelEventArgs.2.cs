/*
 * Carries a crisis security level and the doors it applies to, grouped by panel key, for the door
 * crisis mode event.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.BiDirectionalLink
{
    public class DoorsCrisisLevelEventArgs : LinkEventArgsBase
    {
        public DoorsCrisisLevelEventArgs(
            Guid tenantId,
            int customerId,
            SecurityLevel crisisLevel,
            Dictionary<string, List<int>> doors)
            : base(tenantId, customerId)
        {
            // Keeps the caller's dictionary instance rather than a copy, so later changes to it
            // are visible to handlers.
            DoorsByPanel = doors;
            CrisisLevel = crisisLevel;
        }

        public Dictionary<string, List<int>> DoorsByPanel { get; }
        public SecurityLevel CrisisLevel { get; }
    }
}
