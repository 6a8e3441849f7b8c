/*
 * Visit fields without VisitRequest's attendee, host and APG lists, ClientTimeZone, IsRoomSelected
 * or AdminEmail; unlike VisitRequest, Description has no length limit and nothing here is
 * validated.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.VisitManagement.Requests
{
    public class VisitInfo
    {
        public int PartitionId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public int Duration { get; set; }
        public int Duration2 { get; set; }
        public string TimeZone { get; set; }
        public int? FlowId { get; set; }
        public int? RoomId { get; set; }
        public CredentialType CredentialType { get; set; }
        public Recurrence Recurring { get; set; }
    }
}
