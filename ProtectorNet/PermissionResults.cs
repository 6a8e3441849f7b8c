/*
 * Flag bits that combine, so ActorAllow together with PartitionDeny gives 6.
 */
using System;

namespace ProtectorNet
{
    [Flags]
    public enum PermissionResults
    {
        None = 0,
        ActorDeny = 1,
        ActorAllow = 2,
        PartitionDeny = 4,
        PartitionAllow = 8
    }
}
