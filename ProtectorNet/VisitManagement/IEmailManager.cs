/*
 * Mail operations for visits: a raw send of a prebuilt MimeMessage, plus notices for invitations,
 * check-ins, cancellations, status changes, approval requests and admin messages. Every method
 * except SendEmail takes a tenant id, and attendee notices take the VisitAttendee instead of an
 * address.
 */
using MimeKit;
using ProtectorNet.Db.Visitor;

namespace ProtectorNet.VisitManagement
{
    public interface IEmailManager
    {
        Task SendEmail(string from, string to, MimeMessage body);
        Task SendInvitationEmailToHost(Guid tenantId, string to, Visit visit);
        Task SendInvitationEmailToAttendee(Guid tenantId, VisitAttendee attendee, ProtectorNet.Db.Card card, string roomName, bool isNewCredential);
        Task SendCheckInSuccessEmailToAttendee(Guid tenantId, VisitAttendee attendee);
        Task SendCheckInSuccessEmailToHost(Guid tenantId, VisitAttendee attendee, VisitHost host);
        Task SnedVisitCancellationEmailToAttendee(Guid tenantId, VisitAttendee attendee);
        Task SendVisitCancellationEmailToHost(Guid tenantId, string to, Visit visit);
        Task VisitStatusChangedNotification(Guid tenantId, string to, string name, string status);
        Task SendApproveRequest(Guid tenantId, string to, Visit visit);
        /// <summary>
        /// Only this method and SendEmail take an explicit sender.
        /// </summary>
        Task SendMessageToAdmin(Guid tenantId, string from, string to, string message);
    }
}
