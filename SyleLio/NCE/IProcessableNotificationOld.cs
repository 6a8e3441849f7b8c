/*
 * Notification shape with ids, customer and partition, type and value strings, UTC and local
 * occurrence times, storage and expiry times, and metadata.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE
{
    public interface IProcessableNotificationOld
    {
        /// <summary>
        /// Id, UniqueId, RequiresAck and StoredOn are settable; the other members are read-only.
        /// </summary>
        long Id { get; set; }
        Guid? UniqueId { get; set; }
        int CustomerId { get; }
        int PartitionId { get; }
        bool RequiresAck { get; set; }
        string NotificationType { get; }
        string NotificationValue { get; }
        DateTime OccuredOnUTC { get; }
        DateTime OccuredOnLocal { get; }
        DateTime StoredOn { get; set; }
        DateTime? ExpiresOn { get; }
        List<string> Metadata { get; }

    }
}
