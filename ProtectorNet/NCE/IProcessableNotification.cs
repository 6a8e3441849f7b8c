/*
 * Notification consumed by rules, processors and sinks, with ids, type, value, occurrence times in
 * UTC and local time, optional expiry and metadata; only Id, RequiresAck and StoredOn are
 * settable.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NCE
{
    public interface IProcessableNotification
	{
        long Id { get; set; }
        string UniqueId { get; }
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
