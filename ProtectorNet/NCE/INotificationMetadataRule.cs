/*
 * Mutable metadata rule for a tenant holding ids, a metadata string, notification types, an
 * optional time window and days of week, with Eval testing one notification against it.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;

namespace ProtectorNet.NCE
{
    public interface INotificationMetadataRule
	{
        string DestinationId { get; set; }
        string OwnerId { get; set; }
        string RuleId { get; set; }
        Guid TenantId { get; set; }
        string MetaData { get; set; }
		HashSet<string> NotificationTypes { get; set; }
		DateTime? StartTime { get; set; }
		DateTime? EndTime { get; set; }
		DayOfWeekMultiSelection DayOfWeek { get; set; }
		bool Eval<T>(T notification) where T : class, IProcessableNotification;
	}
}
