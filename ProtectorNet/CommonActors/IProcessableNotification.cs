/*
 * Defines the fields a notification exposes while it is being processed: identity, owning customer
 * and partition, type and value text, device times in UTC and local form, storage and expiry
 * times, and search tags. Only Id, UniqueId, RequiresAck and StoredOn can be set through this
 * interface, so a processor can assign identity, the need for acknowledgement and the storage time
 * while everything else stays read-only.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommonActors
{
    /// <summary>An interface for processing notification with common properties.</summary>
    public interface IProcessableNotification
    {
        /// <summary>
        /// Numeric Id, kept separate from the nullable UniqueId below; both can be set through this
        /// interface.
        /// </summary>
        long Id { get; set; }

        /// <summary>Unique Id for the notification. Gets the Id in a way that can be followed between cloud and on-prem.</summary>
        Guid? UniqueId { get; set; }

        /// <summary>Id of the Customer this notification came from.</summary>
        int CustomerId { get; }

        /// <summary>What partition this notification belongs to.</summary>
        int PartitionId { get; }

        /// <summary>Does this notification require an acknowledgement from a user.</summary>
        bool RequiresAck { get; set; }

        /// <summary>What type of notification this is.</summary>
        string NotificationType { get; }

        /// <summary>What the value of the notification is in the device language.</summary>
        string NotificationValue { get; }

        /// <summary>What time in UTC that the event occured on the device.</summary>
        DateTime OccuredOnUTC { get; }

        /// <summary>What time that this notification occured at in the device's local time.</summary>
        DateTime OccuredOnLocal { get; }

        /// <summary>What time that this notification was stored in the database.</summary>
        DateTime StoredOn { get; set; }

        /// <summary>When this notification should be cleaned up automatically.</summary>
        DateTime? ExpiresOn { get; }

        /// <summary>List of metadata tags for searching this object.</summary>
        List<string> Metadata { get; }
    }
}
