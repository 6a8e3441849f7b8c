/*
 * Request removing the attendee identified by UserId from a visit.
 */
namespace ProtectorNet.VisitManagement.Requests
{
    public record RemoveAttendeeRequest : RequestBase
    {
        public int UserId { get; set; }
    }
}
