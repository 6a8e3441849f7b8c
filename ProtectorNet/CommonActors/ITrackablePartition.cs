/*
 * Describes a partition for tracking: Id and the auto-update flag and timer are settable, while
 * CustomerId and Name are read-only.
 */
using System;

namespace ProtectorNet.CommonActors
{
    public interface ITrackablePartition
    {
        int Id { get; set; }
        bool EnableAutoUpdate { get; set; }
        int AutoUpdateTimer { get; set; }

        Int32 CustomerId { get; }
        String Name { get; }
    }
}
