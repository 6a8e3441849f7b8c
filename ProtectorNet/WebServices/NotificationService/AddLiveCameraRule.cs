/*
 * Describes one live camera rule to add. It gives the partition and the notification types the
 * rule applies to, and how the rule is evaluated: a CameraRuleFlag plus an optional expression. It
 * also sets when the rule is active (day of week and start and end times) and the recording window
 * around an event (offset, pre and post buffers, and drift). Display settings (color, icon) and
 * playback settings (secondary profile, retention, analytics engine) complete the rule.
 */
using ProtectorNet.Notifications.Abstract;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Only PartitionId and NotificationTypesCSV carry [Required]. If a caller omits the other
    /// properties, the nullable ones stay null. The value-typed ones fall back to their defaults:
    /// DayOfWeek, Offset, PreBuffer and PostBuffer become 0, UseSecondaryProfile becomes false, and
    /// Type becomes the CameraRuleFlag value numbered zero.
    /// </summary>
    public class AddLiveCameraRule
    {
        /// <summary>
        /// Parent partition ID
        /// </summary>
        [Required]
        public int PartitionId { get; set; }
        /// <summary>
        /// Notification types as CSV
        /// </summary>
        [Required]
        public string NotificationTypesCSV { get; set; }
        /// <summary>
        /// <para>Flag for evaluation logic</para>
        ///
        /// <para /> See <see cref="Abstract.CameraRuleFlag"/> for more details
        /// </summary>
        public CameraRuleFlag Type { get; set; }
        /// <summary>
        /// (Optional) restrict this rule to administrator
        /// </summary>
        public int? AdministratorId{ get; set; }
        /// <summary>
        /// PolicyScript expression, useful when <see cref="Type"/> is any value but <see cref="CameraRuleFlag.None"/> 
        /// </summary>
        public string Expression { get; set; }
        /// <summary>
        /// Day of week
        /// </summary>
        public int DayOfWeek { get; set; }
        /// <summary>
        /// Rule is only active starting this time
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// Rule is no longer active beyond this time
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// Delay before executing actions (minutes)
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// Window start (minutes)
        /// </summary>
        public int PreBuffer { get; set; }
        /// <summary>
        /// Window end (minutes)
        /// </summary>
        public int PostBuffer { get; set; }
        /// <summary>
        /// Row background color
        /// </summary>
        public string Color { get; set; }
        /// <summary>
        /// Icon ID from <c>/business/ncm/live/ui</c>
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Use secondary profile for playback recordings
        /// </summary>
        public bool UseSecondaryProfile { get; set; }
        /// <summary>
        /// Retention period in any arbitrary unit (caller / client governs this)
        /// </summary>
        public int? RetentionPeriod { get; set; }
        /// <summary>
        /// Maximum drift when determining recording window
        /// </summary>
        public int? AllowedDrift { get; set; }
        /// <summary>
        /// Which <see cref="Db.CameraAnalyticsEngine"/> row is used to match a rule
        /// </summary>
        public int? AnalyticsEngineId { get; set; }
    }
}
