/*
 * Holds one alert rule scoped to a partition, filled from an AlertRule record by the second
 * constructor. The shared rule fields are set on the base class. Each nullable object id limits
 * the rule to one panel, door, reader and so on. Null means no limit for that object. Requirements
 * exposes the record's list itself, since only the reference is assigned.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Notifications.Alerts.Alerts;

namespace ProtectorNet.Notifications.Alerts.Alerts
{
    public class PartitionedAlertRule : BaseAlertRule
    {
        public int PartitionId { get; set; }
        public int? PanelId { get; set; }
        public int? DoorId { get; set; }
        public int? ReaderId { get; set; }
        public int? ElevatorId { get; set; }
        public int? AreaId { get; set; }
        public int? InputId { get; set; }
        public int? OutputId { get; set; }
        public int? UserId { get; set; }
        public int? ActionPlanId { get; set; }

        private readonly List<AlertRuleRequirement> requirements;
        public override IEnumerable<IAlertRuleRequirement> Requirements => requirements;

        /// <summary>
        /// Leaves requirements unassigned, so Requirements returns null for rules built this way.
        /// </summary>
        public PartitionedAlertRule()
        {
        }

        public PartitionedAlertRule(AlertRule rule)
        {
            RuleId = rule.Id.ToString(); 
            StartTime = rule.StartTime;
            EndTime = rule.EndTime;
            DayOfWeek = (DayOfWeekMultiSelection)rule.DayOfWeek;
            Priority = rule.Priority;
            NotificationTypes = rule.NotificationTypes;
            NotificationValues = rule.NotificationValues;
            Message = rule.Message;
            // A null, zero or negative ExpiryTime means no expiry; a positive value is read as
            // minutes, so 15 becomes a 15-minute TimeSpan.
            ExpiryTime = rule.ExpiryTime != null && rule.ExpiryTime > 0 ? TimeSpan.FromMinutes((double)rule.ExpiryTime) : (TimeSpan?)null;
            EmailRecipients = rule.EmailRecipients;
            AlertPriority = rule.AlertPriority;
            PartitionId = rule.PartitionId;
            PanelId = rule.PanelId;
            DoorId = rule.DoorId;
            ReaderId = rule.ReaderId;
            ElevatorId = rule.ElevatorId;
            AreaId = rule.AreaId;
            InputId = rule.InputId;
            OutputId = rule.OutputId;
            UserId = rule.UserId;
            ActionPlanId = rule.ActionPlanId;
            requirements = rule.Requirements;
        }
    }
}
