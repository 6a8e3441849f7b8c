/*
 * Payload for scheduling a visit: timing, credential type, recurrence, optional room and flow, and
 * the attendee, host and APG ids. Validation fails when Attendees or Hosts is null or empty, or
 * when Description exceeds 255 characters.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.VisitManagement.Requests
{
    public record VisitRequest
    {
        public int PartitionId { get; set; }
        public string Name { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public int Duration2 { get; set; }
        public string TimeZone { get; set; }
        public int ClientTimeZone { get; set; }
        public int? FlowId { get; set; }
        public CredentialType CredentialType { get; set; }
        public Recurrence Recurring { get; set; }
        /// <summary>
        /// APGs carries no such check, so it may be null or empty.
        /// </summary>
        [EnsureHasItem(ErrorMessage = "At least 1 attendee is required")]
        public List<int> Attendees { get; set; }
        [EnsureHasItem(ErrorMessage = "At least 1 host is required")]
        public List<int> Hosts { get; set; }
        public List<int> APGs { get; set; }
        public int? RoomId { get; set; }
        public bool IsRoomSelected { get; set; }
        public string AdminEmail { get; set; }
    }
}
