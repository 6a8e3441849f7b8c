/*
 * Carries the fields for creating a notification style: an optional time window, day and
 * expression, a required partition and notification type list, and display settings.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.NotificationService
{
    public class AddNotificationStyle
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        [Required]
        public int PartitionId { get; set; }
        /// <summary>
        /// Null by default, so no administrator is set unless the request supplies one.
        /// </summary>
        public int? AdministratorId { get; set; } = null;
        public int DayOfWeek { get; set; }
        public string? Expression { get; set; }
        /// <summary>
        /// The notification types are given as one comma-separated string.
        /// </summary>
        [Required]
        public string NotificationTypesCSV { get; set; }

        public string? Color { get; set; }
        public bool IsBackgroundColor { get; set; }
        public string? ImageData { get; set; }
        public string? SoundData { get; set; }
    }
}
