/*
 * Request to resend a visit's invitation to a given user.
 */
namespace ProtectorNet.VisitManagement.Requests
{
    public record ResendInvitation : RequestBase
    {
        public int UserId { get; set; }
    }
}
