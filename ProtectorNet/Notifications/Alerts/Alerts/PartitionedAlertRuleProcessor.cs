using Microsoft.Extensions.Logging;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Notifications.Alerts.Alerts;

namespace ProtectorNet.Notifications.Alerts.Alerts
{
    /// <summary>
    /// Picks the first matching rule in a partition, ordered by ascending Priority value.
    /// </summary>
    public class PartitionedAlertRuleProcessor : AlertRuleProcessor
    {
        public PartitionedAlertRuleProcessor(ILogger<AlertRuleProcessor> log) : base (log)
        {
        }

        /// <summary>
        /// Every rule must be a PartitionedAlertRule, or the cast throws.
        /// </summary>
        public override IAlertRule Process<T>(Guid tenantId, IEnumerable<IAlertRule> rules, T notification)
        {
            if (notification == null)
                return null;

            // Deferred query, enumerated once by the loop.
            var partitionRules = rules.Cast<PartitionedAlertRule>().Where(e => e.PartitionId == notification.PartitionId);

            var storedNotification = notification as StoredNotification;
            // The lowest Priority value is tried first, and the first full match wins.
            foreach (var rule in partitionRules.OrderBy(e => e.Priority))
            {
                // Shared checks from the base class, such as schedule and day, must all pass.
                if (!commonRules.All(ruleChecker => ruleChecker.Invoke(rule, notification)))
                    continue; // Do not match time conditions

                // A set filter requires the notification to carry that object with the same id; a
                // missing object fails the match. The notification is assumed to be a
                // StoredNotification.
                if (rule.PanelId != null && storedNotification.PanelNotification?.PanelId != rule.PanelId)
                    continue; // Do not match objects conditions
                if (rule.DoorId != null && storedNotification.DoorNotification?.DoorId != rule.DoorId)
                    continue; // Do not match objects conditions
                if (rule.ReaderId != null && storedNotification.ReaderNotification?.ReaderId != rule.ReaderId)
                    continue; // Do not match objects conditions
                if (rule.ElevatorId != null && storedNotification.ElevatorNotification?.ElevatorId != rule.ElevatorId)
                    continue; // Do not match objects conditions
                if (rule.AreaId != null && storedNotification.AreaNotification?.AreaId != rule.AreaId)
                    continue; // Do not match objects conditions
                if (rule.InputId != null && storedNotification.InputNotification?.InputId != rule.InputId)
                    continue; // Do not match objects conditions
                if (rule.OutputId != null && storedNotification.OutputNotification?.OutputId != rule.OutputId)
                    continue; // Do not match objects conditions
                if (rule.UserId != null && storedNotification.UserNotification?.UserId != rule.UserId)
                    continue; // Do not match objects conditions
                if (rule.ActionPlanId != null && storedNotification.ActionPlanNotification?.ActionPlanId != rule.ActionPlanId)
                    continue; // Do not match objects conditions

                return rule;
            }

            return null;
        }
    }
}
