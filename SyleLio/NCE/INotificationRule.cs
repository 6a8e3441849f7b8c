/*
 * Read-only routing rule linking an owner to a destination and sink, with type, day and time
 * filters and two priority values.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.NCE.Alerts;
using System;
using System.Collections.Generic;
namespace ProtectorNet.NCE
{
    public interface INotificationRule
    {
        string RuleId { get; }
        Guid TenantId { get; }
        string OwnerId { get; }
        string DestinationId { get; }
        string DestinationSinkId { get; }
        string Context { get; }
        DateTime? StartTime { get; }
        DateTime? EndTime { get; }
        /// <summary>
        /// Unlike most members here, this property and SetRequiresAck can be set through the
        /// interface.
        /// </summary>
        int? RetensionPeriod { get; set; }
        DayOfWeekMultiSelection DayOfWeek { get; }
        bool SetRequiresAck { get; set; }
        bool Accept { get; }
        int Priority { get; }
        int WeightedPriority { get; }
        HashSet<string> NotificationTypes { get; }

        bool Eval<T>(T rule) where T : class, IProcessableNotification;
    }

}
