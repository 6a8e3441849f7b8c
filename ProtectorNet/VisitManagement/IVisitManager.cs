/*
 * The visit operations of VisitManager as the controllers, VisitPreProcessing and the phone
 * services take them: the visit queries, the hosts and attendees, approval, the access-group
 * assignments of a visit, check-out, recurring copies, the visitors' credentials and the lookups by
 * check-in key.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Db.Visitor.DTOs;
using ProtectorNet.VisitManagement.Requests;

namespace ProtectorNet.VisitManagement
{
    public interface IVisitManager
    {
        IQueryable<Attendee> GetAttendeesAsync(MainDatabaseContext db, int visitId);
        IQueryable<Attendee> GetSelectedAttendeesAsync(MainDatabaseContext db, int visitId);
        IQueryable<Attendee> GetUnselectedAttendeesAsync(MainDatabaseContext db, int visitId);
        IQueryable<Host> GetHostsAsync(MainDatabaseContext db, int visitId);
        IQueryable<Host> GetSelectedHostsAsync(MainDatabaseContext db, int visitId);
        IQueryable<Host> GetUnselectedHostsAsync(MainDatabaseContext db, int visitId);
        IQueryable<Visit> GetVisitsAsync(MainDatabaseContext db, Permissions? permission, string term = "All", string filter = null, bool includeParticipant = false, bool includeAccess = false, bool includeFlow = false);
        Task<Visit> GetVisitAsync(MainDatabaseContext db, int visitId, Permissions? permission = null, bool tracking = false);
        Task<IQueryable<Visit>> GetVisitsByUserId(MainDatabaseContext db, int userId);
        IQueryable<Visit> GetPendingVisitsAsync(MainDatabaseContext db, int skip, int take);
        Task<Visit> CreateVisitAsync(MainDatabaseContext db, Permissions? permission, VisitInfo req);
        Task<Visit> UpdateVisitAsync(MainDatabaseContext db, int roomId, int visitId, string name, string description, DateOnly date, TimeOnly startTime, int duration, int duration2, string timeZone);
        Task CheckConflict(MainDatabaseContext db, int APGId, int userId, bool ignore = true);
        Task<bool> AddUserAssignmentAsync(MainDatabaseContext db, int APGId, int userId, int visitId, bool ignore = true);
        Task<bool> DeleteUserAssignment(MainDatabaseContext db, int APGId, int userId);
        Task AddUserToVisitAsync(MainDatabaseContext db, Guid tenantId, Visit visit, int[] userIds, bool isHost);
        Task ApproveVisitAsync(MainDatabaseContext db, int visitId);
        Task<Visit> RejectVisitAsync(MainDatabaseContext db, int visitId);
        Task<Visit> DeleteVisitAsync(MainDatabaseContext db, int visitId);
        Task<Visit> DeleteVisitAsync(MainDatabaseContext db, Visit visit);
        Task CheckOut(MainDatabaseContext db, Guid tenantId, string checkOutKey);
        Task CheckOutAll(MainDatabaseContext db, Guid tenantId, int visitId);
        Task<Visit> CreateRecurringVisit(MainDatabaseContext db, Guid tenantId, int visitId);
        Task<Visit> GetVisitByKeyAsync(string key);
        Task<MobileCredential> GetMobileCredentialByCheckInKey(string checkInKey);
        /// <summary>
        /// The visitor's credential and whether it was made now (its invitation then carries the new PIN or registration).
        /// </summary>
        Task<(Card Card, bool NewPin)> AddUserCredential(MainDatabaseContext db, VisitAttendee attendee);
        Task<(Card Card, bool NewPin)> AddUserCredential(MainDatabaseContext db, VisitHost host);
    }
}
