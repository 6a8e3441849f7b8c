/*
 * Bit flags for actor and partition allow or deny; None is zero, and each other member is one bit.
 */
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;

namespace ProtectorNet
{
    [Flags]
    public enum PermissionResults
    {
        None = 0,
        ActorDeny = 1 << 0,
        ActorAllow = 1 << 1,
        PartitionDeny = 1 << 2,
        PartitionAllow = 1 << 3
    }
}
