/*
 * Narrows a partitioned metadata rule to camera-related stored notifications and then defers to
 * the base rule's evaluation. Stored notifications without camera, association or intercom content
 * are rejected. An optional drift limit rejects events that occurred too long before they were
 * stored. Notifications that are not stored notifications skip both checks.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db;
using ProtectorNet.NCE;

namespace ProtectorNet.Notifications.Sinks.Camera
{
    public class CameraMetadataRule : PartitionedNotificationMetadataRule
    {
        public CameraMetadataRule(Guid tenantId, string ruleId, string expression, string metaData,
            IEnumerable<string> notificationTypes, int partitionId, DateTime? startTime = null,
            DateTime? endTime = null) : base(tenantId, ruleId, expression, metaData, notificationTypes, partitionId,
            startTime, endTime)
        {
        }

        public CameraMetadataRule(Guid tenantId, string ruleId, string expression, string metaData, int partitionId,
            DateTime? startTime = null, DateTime? endTime = null) : base(tenantId, ruleId, expression, metaData,
            partitionId, startTime, endTime)
        {
        }

        /// <summary>
        /// Drift limit in seconds; null turns the drift check off.
        /// </summary>
        public int? AllowedDrift { get; set; }

        public override bool Eval<T>(T notification)
        {
            if (notification is StoredNotification sn)
            {
                if (sn.CameraNotification == null && sn.CameraNotificationAssociation == null &&
                    sn.IntercomNotification == null)
                    return false;

                if (AllowedDrift != null)
                {
                    //this only applies to rules that match storage notifications which will contain StoredOn already
                    //however the other notification sinks will match on StoredOn == 0 because it matches them in real time
                    //usually there will be a drift which we account for with AllowedDrift
                    var storedOn = notification.Id == 0 ? DateTime.UtcNow : notification.StoredOn;

                    // Example: stored at 12:00:30 with AllowedDrift 20 gives a cutoff of 12:00:10,
                    // so an event that occurred at 12:00:05 is rejected and one at 12:00:15
                    // passes.
                    if (storedOn.AddSeconds(-AllowedDrift.Value) > notification.OccuredOnUTC)
                        return false;
                }
            }


            // Reached by non-stored notifications and by stored ones that passed both checks, so
            // the base rule's result is what is returned.
            return base.Eval(notification);
        }
    }
}
