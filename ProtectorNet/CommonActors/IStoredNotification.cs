using System;
using System.Collections.Generic;

namespace ProtectorNet.CommonActors
{
    /// <summary>A common notification interface, to share code between all the snowflake Notification data types.</summary>
    /// <remarks>
    /// This lets us share code with notification analysis between multiple 'files',
    /// so that even if we are looking for a specific notification type to do something with,
    /// we can know all the typical values stored from all the diverse types in one place without
    /// having to write everything as an "if if if if if if if type".
    /// </remarks>
    public interface IStoredNotification
    {
        /// <summary>Id of the Customer this notification came from.</summary>
        int CustomerId { get; set; }

        /// <summary>When this notification should be cleaned up automatically.</summary>
        DateTime? ExpiresOn { get; set; }

        /// <summary>Event Id from the panel for this notification.</summary>
        long Id { get; set; }

        /// <summary>What the local time on the panel was when this notification occured.</summary>
        DateTime LocalTime { get; set; }

        /// <summary>List of metadata tags for searching this object.</summary>
        List<string> Metadata { get; }

        /// <summary>What type of notification this is.</summary>
        string NotificationType { get; }

        /// <summary>What the value of the notification is in the device language.</summary>
        string NotificationValue { get; }

        /// <summary>What time that this notification occured at in the device's local time.</summary>
        DateTime OccuredOnLocal { get; }

        /// <summary>What time in UTC that the event occured on the device.</summary>
        DateTime OccuredOnUTC { get; }

        /// <summary>What partition this notification belongs to.</summary>
        int PartitionId { get; set; }

        /// <summary>Does this notification require an acknowledgement from a user.</summary>
        bool RequiresAck { get; set; }

        /// <summary>What type of state this is.</summary>
        string StateType { get; set; }

        /// <summary>What value the state is in.</summary>
        string StateVal { get; set; }

        /// <summary>What time that this notification was stored in the database.</summary>
        DateTime StoredOn { get; set; }

        /// <summary>Unique Id for the notification. Gets the Id in a way that can be followed between cloud and on-prem.</summary>
        Guid? UniqueId { get; }

        /// <summary>What date the notification was generated on the device in utc.</summary>
        DateTime UtcDate { get; }

        /// <summary>What time the notification was generated on the device in utc.</summary>
        DateTime UtcTime { get; set; }
    }
}
