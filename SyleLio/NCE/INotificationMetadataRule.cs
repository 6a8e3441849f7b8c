/*
 * Mutable metadata rule that carries the same type, day and time filters as alert rules, plus a
 * metadata string and string options.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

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
        Dictionary<string, string> Options { get; set; }

        /// <summary>
        /// Returns whether this rule applies to the given notification.
        /// </summary>
        bool Eval<T>(T notification) where T : class, IProcessableNotification;
    }
}
