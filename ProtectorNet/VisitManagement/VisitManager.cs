/*
 * Runs the visit lifecycle for an access-control back end: listing and filtering visits and their
 * hosts and attendees, creating, editing, approving, rejecting and soft-deleting visits, cloning
 * recurring visits, and checking visitors out. Nearly every method works on a MainDatabaseContext
 * owned by the caller and only changes tracked entities, so the caller must save; CheckOut and
 * CreateRecurringVisit save on their own. The session built once in the constructor drives the
 * permission filters applied to visits, access groups and partitions. Access-group membership for
 * a visit is added with AddUserAssignmentAsync, checked beforehand by CheckConflict, and recorded
 * in TempAPGUsers so DeleteUserAssignment can undo it. Lookups by check-in or check-out key parse
 * the tenant from the key, and two of them open their own scope and tenant database.
 */
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;

using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Db.Visitor.DTOs;
using ProtectorNet.VisitManagement.Requests;
using ProtectorNet.DateHelpers;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Lang;
using ProtectorNet.Mobile;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using ProtectorNet.UserManager;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Email.Template;
using ProtectorNet.Email;
using MimeKit;
using ProtectorNet.WebServices;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.Extensions.Logging;
using HeaderNames = Microsoft.Net.Http.Headers.HeaderNames;

namespace ProtectorNet.VisitManagement;

/// <summary>
/// Visit operations scoped to the current request's session. Query methods return deferred
/// IQueryable results, so filters and includes only run when the caller enumerates them.
/// </summary>
[UsedImplicitly]
public class VisitManager : IVisitManager
{
    /// <summary>
    /// Built once per instance from the request in the constructor. FilterActorByPermission uses it
    /// to hide visits, access groups and partitions the caller may not act on, and it is also
    /// passed to the linking triggers on check-out.
    /// </summary>
    private readonly HCCustomSession _session;

    private readonly IAdminActivityFactory _adminActivityFactory;

    private readonly ILinkingManager _linkingManager;

    private readonly IDatabaseOperations _databaseOperations;

    /// <summary>
    /// Used by the key-based lookups, which cannot use a caller's context because the tenant is
    /// only known after the key is parsed.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Looks up room reservations when a booked visit is edited, and books rooms for recurring
    /// copies.
    /// </summary>
    private readonly ReservationManager _resManager;

    private readonly IOdysseyDSRLink _odysseyDSRLink;
    protected readonly IPathLocator _pathLocator;
    private readonly IUserManager _userMgr;
    private readonly IMobileCredentialHelper _mobileCredentialHelper;

    /// <summary>
    /// Holds the Referer header of the request that created this instance. It is null when there is
    /// no HTTP context or no Referer header.
    /// </summary>
    private readonly string _webAddress;

    public VisitManager(IHttpContextAccessor httpContextAccessor, 
                        IPrivilegeCache privilegeCache, 
                        IOdysseyDSRLink odysseyDSRLink,
                        IUserManager userManager,
                        IMobileCredentialHelper mobileCredentialHelper,
                        IAdminActivityFactory adminActivityFactory, 
                        ILinkingManager lingkingManager,
                        IDatabaseOperations databaseOperations,
                        IServiceScopeFactory serviceScopeFactory,
                        IPathLocator pathLocator,
                        ReservationManager resManager)
    {
        _adminActivityFactory = adminActivityFactory;
        _linkingManager = lingkingManager;
        _databaseOperations = databaseOperations;
        _serviceScopeFactory = serviceScopeFactory;
        _pathLocator = pathLocator;
        _odysseyDSRLink = odysseyDSRLink;
        _resManager = resManager;
        _userMgr=userManager;
        _mobileCredentialHelper = mobileCredentialHelper;
        // HttpContext is null when the manager is resolved outside a request. The null-conditional
        // chain then gives a null address and an unauthenticated session instead of throwing.
        var httpContext = httpContextAccessor.HttpContext;
        var requestHeaders = httpContext?.Request.GetTypedHeaders();
        _webAddress = requestHeaders?.Referer?.ToString();
        // Only identities authenticated with the "Cookies" or "apikey" scheme get a session built
        // from their claims. An identity authenticated by any other scheme still falls back to
        // NotAuthenticated.
        _session = httpContext?.User?.Identity is not null and { IsAuthenticated: true } && 
                   (httpContext?.User.Identity
                       .AuthenticationType == "Cookies" ||
                   httpContext?.User.Identity.AuthenticationType == "apikey")
            ? HCCustomSession.FromClaims(httpContext.User, httpContext.Request, privilegeCache)
            : HCCustomSession.NotAuthenticated();
    }

    /// <summary>
    /// Returns every active user (not soft-deleted, not disabled, not expired) as a candidate
    /// attendee. Users already attending this visit carry their check-in status as the enum name,
    /// and all other users carry an empty string.
    /// </summary>
    public IQueryable<Attendee> GetAttendeesAsync(MainDatabaseContext db, int visitId)
    {
        var userIds = db.VisitAttendees.AsNoTracking().Where(v => v.VisitId == visitId).Include(v=>v.User);
        // ToDictionary runs the attendee query at once, so the statuses are a snapshot from the
        // time of the call, while the user query that is returned stays deferred. If the same
        // UserId appeared twice for the visit, ToDictionary would throw ArgumentException.
        var dict = userIds.ToDictionary(x => x.UserId, x => x.CheckInStatus.ToString());
        // Expiry is compared with UtcNow, so a user whose ExpiresOn equals the current instant
        // already counts as expired.
        var users=db.Users.AsNoTracking().FilterSoftDeleted().Where(x => !x.Disabled && (x.ExpiresOn == null || x.ExpiresOn > DateTime.UtcNow ));
        return users.Select(user => new Attendee
        {
            UserId = user.Id,
            FirstName = user.FirstName,
            LastName = user.LastName,
            EmailAddress=user.Email,
            CheckInStatus =dict.ContainsKey(user.Id)? dict[user.Id]:"",
        });
    }

    /// <summary>
    /// Returns everyone linked to the visit through VisitAttendees. Unlike the candidate lists, it
    /// has no filter on disabled, expired or soft-deleted users.
    /// </summary>
    public IQueryable<Attendee> GetSelectedAttendeesAsync(MainDatabaseContext db, int visitId)
    {
        return db.VisitAttendees.AsNoTracking()
            .Where(a => a.VisitId == visitId)
            .Select(a => new Attendee
            {
                UserId = a.UserId,
                FirstName = a.User.FirstName,
                LastName = a.User.LastName,
                EmailAddress=a.User.Email,
            });
    }

    /// <summary>
    /// Lists active users not yet on the visit. Only users with no expiry at all qualify, so any
    /// user with ExpiresOn set is left out even if that time lies in the future, such as temporary
    /// visitors whose expiry AddUserToVisitAsync set. An unknown visitId gives an empty id set, so
    /// every eligible user is returned.
    /// </summary>
    public IQueryable<Attendee> GetUnselectedAttendeesAsync(MainDatabaseContext db, int visitId)
    {
        // Kept as a query rather than a list, so the Contains below becomes a database subquery.
        var userIds = db.Visits.AsNoTracking()
            .Where(v => v.Id == visitId)
            .SelectMany(v => v.Attendees)
            .Select(a=>a.UserId);
        return db.Users.AsNoTracking()
            .FilterSoftDeleted()
            .Where(a=>!userIds.Contains(a.Id) && !a.Disabled && a.ExpiresOn==null)
            .Select(a => new Attendee
            {
                UserId = a.Id,
                FirstName = a.FirstName,
                LastName = a.LastName,
                EmailAddress=a.Email,
            });
    }

    /// <summary>
    /// Candidate hosts are active, unexpired users who are not temporary. A temporary visitor
    /// therefore never appears as a host candidate, and IsTemporary in the result is always false.
    /// </summary>
    public IQueryable<Host> GetHostsAsync(MainDatabaseContext db, int visitId)
    {
        var userIds = db.VisitHosts.AsNoTracking().Where(v => v.VisitId == visitId).Include(v => v.User);
        var users = db.Users.AsNoTracking().FilterSoftDeleted().Where(x => !x.Disabled && !x.IsTemporary && (x.ExpiresOn == null || x.ExpiresOn > DateTime.UtcNow));
        return users.Select(user => new Host
        {
            UserId = user.Id,
            FirstName = user.FirstName,
            LastName = user.LastName,
            EmailAddress=user.Email,
            IsTemporary=user.IsTemporary
        });
    }

    /// <summary>
    /// Projects hosts through the User navigation. IsTemporary is not set here, so it keeps its
    /// default value.
    /// </summary>
    public IQueryable<Host> GetSelectedHostsAsync(MainDatabaseContext db, int visitId)
    {
        return db.VisitHosts.AsNoTracking()
            .Where(a => a.VisitId == visitId)
            .Select(a => new Host
            {
                UserId = a.User.Id,
                FirstName = a.User.FirstName,
                LastName = a.User.LastName,
                EmailAddress=a.User.Email
            });
    }

    /// <summary>
    /// Uses the same rules as GetUnselectedAttendeesAsync, with temporary users also excluded.
    /// </summary>
    public IQueryable<Host> GetUnselectedHostsAsync(MainDatabaseContext db, int visitId)
    {
        var userIds = db.Visits.AsNoTracking()
            .Where(v => v.Id == visitId)
            .SelectMany(v => v.Hosts)
            .Select(a => a.UserId);
        var res= db.Users.AsNoTracking()
            .FilterSoftDeleted()
            .Where(a => !userIds.Contains(a.Id) && !a.Disabled && !a.IsTemporary && a.ExpiresOn==null)
            .Select(user => new Host
        {
            UserId = user.Id,
            FirstName = user.FirstName,
            LastName = user.LastName,
            EmailAddress = user.Email,
        });
        return res;
    }

    /// <summary>
    /// Builds a filtered visit query. The query always requires View, plus the extra permission if
    /// one is given, and always excludes soft-deleted visits. The term selects "Current", "Future",
    /// "Past" or "Recurring" visits, or, when it is an IANA time-zone id, the visits dated today in
    /// that zone. "All" or any other text applies no time filter.
    /// </summary>
    public IQueryable<Visit> GetVisitsAsync(MainDatabaseContext db,
                                            Permissions? permission,
                                            string term = "All",
                                            string filter = null,
                                            bool includeParticipant = false,
                                            bool includeAccess = false,
                                            bool includeFlow=false)
    {
        var query = db.Visits
                      .AsNoTracking()
                      .FilterActorByPermission(_session, Permissions.View_Visits, permission)
                      .FilterSoftDeleted();

        if (!string.IsNullOrEmpty(filter)) query = query.Where(v => v.Name.Contains(filter));
        // Read once so that every time comparison in this query uses the same instant.
        DateTime now = DateTime.UtcNow;
        if (term == "Current") query = query.Where(v => v.UtcStartTime <= now && v.UtcEndTime >= now);
        if (term == "Future") query = query.Where(v => v.UtcStartTime > now);
        if (term == "Past") query = query.Where(v => v.UtcEndTime < now);
        // Keeps visits that are running now or still to come, then keeps only those with a
        // recurrence.
        if (term == "Recurring") query = query.Where(v => 
                                        (v.UtcStartTime <= now && v.UtcEndTime >= now) ||
                                        (v.UtcStartTime > now)
                                        ).Where(v => v.Recurring != Recurrence.None);
        // Example: term "Europe/Berlin" at 23:30 UTC in winter gives 00:30 local time on the next
        // day, so only visits whose Date is that next day are kept. Date is the date of the visit
        // in its own zone, as set from the local start time in CreateVisitAsync.
        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(term,out var windowsTimeZoneId))
        {
            var timezone = TimeZoneInfo.FindSystemTimeZoneById(term);
            DateTime ltimeDate = TimeZoneInfo.ConvertTimeFromUtc(now, timezone);
            var dateOnly = DateOnly.FromDateTime(ltimeDate);
            query = query.Where(v => v.Date==dateOnly);
        }
        // Cards are loaded for both hosts and attendees so callers can show or hand out
        // credentials without further queries.
        if (includeParticipant) query = query.Include(e => e.Hosts)
                                             .ThenInclude(a => a.User)
                                             .ThenInclude(u => u.Cards)
                                             .Include(e => e.Attendees)
                                             .ThenInclude(a => a.User)
                                             .ThenInclude(u=>u.Cards);

        if (includeAccess) query = query.Include(a => a.Reservations)
                                        .ThenInclude(a =>a.Room);

        // Flow is included twice because each ThenInclude chain loads one branch. One chain loads
        // Head.Branches and the other loads Head.Fields.
        if (includeFlow) query = query.Include(e => e.Flow)
                                      .ThenInclude(a=>a.Head)
                                      .ThenInclude(a=>a.Branches)
                                      .Include(e => e.Flow)
                                      .ThenInclude(a => a.Head)
                                      .ThenInclude(a => a.Fields);

        return query.Include(e => e.Creator);
    }

    /// <summary>
    /// Loads one non-deleted visit with its whole graph. The session filter applies only when a
    /// permission is given, so with null any visit is found whatever the caller may see. Results
    /// are untracked unless tracking is true, so changes made to an untracked result are not picked
    /// up by a later SaveChanges.
    /// </summary>
    public async Task<Visit> GetVisitAsync(MainDatabaseContext db, int visitId, Permissions? permission = null, bool tracking = false)
    {
        var query = db.Visits
                      .AsQueryable();
        if(!tracking) query = query.AsNoTracking();
        query = query.FilterSoftDeleted()
                     .Where(v => v.Id == visitId);
        if (permission.HasValue)
        {
            query = query.FilterActorByPermission(_session, permission.Value);
        }
        return await query.Include(e => e.Creator)
                          .Include(e => e.Partition)
                          .Include(v => v.Reservations)
                          .ThenInclude(v => v.Room)
                          .Include(v => v.Hosts)
                          .ThenInclude(h => h.User)
                          .ThenInclude(u => u.Cards)
                          .Include(v => v.Attendees)
                          .ThenInclude(a => a.User)
                          .ThenInclude(u => u.Cards)
                          .ThenInclude(c => c.MobileCredential)
                          .Include(v => v.APGs)
                          .ThenInclude(v => v.AccessPrivilegeGroup)  
                          .SingleOrDefaultAsync();
    }

    /// <summary>
    /// Builds a visit query for one user and also runs several tracked queries on the same context.
    /// </summary>
    public async Task<IQueryable<Visit>> GetVisitsByUserId(MainDatabaseContext db, int userId)
    {
        User user = await db.Users.FilterSoftDeleted()
                                  .Where(u => u.Id == userId)
                                  .Include(u => u.VisitAttendees)
                                  .Include(u => u.VisitHosts)
                                  .SingleOrDefaultAsync();

        // Only attendee links feed visitIds. Visits the user only hosts are not in the returned
        // query.
        var visitIds = user.VisitAttendees.Select(v => v.VisitId).ToList();

        IIncludableQueryable<Visit, Room> visits = db.Visits.FilterSoftDeleted()
                                                            .Where(v => visitIds.Contains(v.Id))
                                                            .Include(v => v.Creator)
                                                            .Include(v => v.Partition)
                                                            .Include(v => v.Reservations)
                                                            .ThenInclude(v => v.Room);
        
        var hosts= await db.VisitHosts.Include(h => h.User)
                                      .ThenInclude(u => u.Cards)
                                      .Where(v => visitIds.Contains(v.VisitId) && v.UserId == userId)
                                      .ToListAsync();

        var attendees = await db.VisitAttendees.Include(a => a.User)
                                               .ThenInclude(u=>u.Cards)
                                               .Where(v => visitIds.Contains(v.VisitId) && v.UserId == userId)
                                               .ToListAsync();

        var apgs = await db.VisitAPGs.Include(v => v.AccessPrivilegeGroup)
                                     .Where(v => visitIds.Contains(v.VisitId))
                                     .ToListAsync();
        return visits;
    }

    /// <summary>
    /// Pages through pending visits with skip and take. Unlike GetVisitsAsync, it applies no
    /// session permission filter and no soft-delete filter.
    /// </summary>
    public IQueryable<Visit> GetPendingVisitsAsync(MainDatabaseContext db, int skip, int take)
    {
        return db.Visits.AsNoTracking()
                        .Include(e=>e.Hosts)
                        .ThenInclude(a => a.User)
                        .Include(e => e.Attendees)
                        .ThenInclude(a => a.User)
                        .Include(e=>e.Creator)
                        .Where(e=>e.Status==VisitStatus.Requested)
                        .Skip(skip)
                        .Take(take);
    }

    /// <summary>
    /// Adds a new visit to the context and returns it without saving. StartTime is local wall-clock
    /// time in req.TimeZone. Example: 09:00 in a zone at UTC+2 is 07:00 UTC, so at 07:05 UTC the
    /// request is rejected with CannotPickPassedDate.
    /// </summary>
    public async Task<Visit> CreateVisitAsync(MainDatabaseContext db, Permissions? permission, VisitInfo req)
    {
        if (DateTime.UtcNow > TimeZoneInfo.ConvertTimeToUtc(req.StartTime, TimeZoneInfo.FindSystemTimeZoneById(req.TimeZone)))
        {
            throw new ValidationException(Lang.VisitManagement.CannotPickPassedDate);
        }
        var endTime = req.StartTime.AddMinutes(req.Duration);

        var checkoutTime = req.StartTime.AddMinutes(req.Duration + req.Duration2);

        // The session administrator becomes the creator. The local start is split into a DateOnly
        // and a TimeOnly, and the durations and zone are stored as given.
        var visit = new Visit(_session.AdministratorId, 
                              req.PartitionId, 
                              req.Name, 
                              req.Description, 
                              DateOnly.FromDateTime(req.StartTime),
                              TimeOnly.FromDateTime(req.StartTime),
                              req.Duration,
                              req.Duration2,
                              req.TimeZone,
                              req.CredentialType,
                              req.Recurring,
                              req.RoomId);

        db.Visits.Add(visit);

        return visit;
    }

    /// <summary>
    /// Filters visits whose time of day overlaps the UTC window. Only the times are compared,
    /// together with whether each side crosses midnight, so callers must narrow the query by date
    /// themselves. A visit that crosses midnight covers its start time up to midnight and midnight
    /// up to its end time. When the window also crosses midnight, every visit that crosses midnight
    /// matches. Example: window 09:00–10:00 and visit 09:30–11:00 give 09:00&lt;11:00 and
    /// 09:30&lt;10:00, which overlap; visit 22:00–02:00 gives neither, which does not.
    /// </summary>
    public static IQueryable<Visit> OverlappedVisits(IQueryable<Visit> query, DateTime utcStartTime, DateTime utcEndTime)
    {
        Func<DateTime, TimeOnly> convartTimeOnly = (DateTime dateTime) =>  TimeOnly.FromDateTime(dateTime);

        TimeOnly st = convartTimeOnly(utcStartTime);

        TimeOnly et = convartTimeOnly(utcEndTime);

        if (utcStartTime.Date == utcEndTime.Date)
            query = query.Where(v => v.UtcStartDateOnly == v.UtcEndDateOnly ? (st < v.UtcEndTimeOnly && v.UtcStartTimeOnly < et) : (st < v.UtcEndTimeOnly || v.UtcStartTimeOnly < et));
        else
            query = query.Where(v => v.UtcStartDateOnly == v.UtcEndDateOnly ? (st<v.UtcEndTimeOnly || v.UtcStartTimeOnly<et) : true);

        return query;
    }

    /// <summary>
    /// Edits a visit the session may view and edit. The checks run in this order: the visit exists,
    /// it has not started, the new start is not in the past, and more than an hour remains before
    /// the current start. Because "started" is tested first, a visit that is already running
    /// reports VisitHasStarted rather than LessThanAnHourLeft.
    /// </summary>
    public async Task<Visit> UpdateVisitAsync(MainDatabaseContext db, int roomId, int visitId, string name, string description, DateOnly date, TimeOnly startTime, int duration, int duration2,string timeZone)
    {
        var visit = await GetVisitAsync(db, visitId,Permissions.Edit_Visits);
        
        if (visit is null)
            throw new KeyNotFoundException(nameof(visitId));
        
        DateTime dtNow = DateTime.UtcNow;
        if (visit.UtcStartTime < dtNow)
        {
            throw new InvalidOperationException(Lang.VisitManagement.VisitHasStarted);
        }

        if (dtNow > TimeZoneInfo.ConvertTimeToUtc(date.ToDateTime(startTime), TimeZoneInfo.FindSystemTimeZoneById(timeZone)))
        {
            throw new InvalidOperationException(Lang.VisitManagement.CannotPickPassedDate);
        }

        // Example: a visit that starts at 14:00 UTC, edited at 13:10 UTC, fails because 13:00 ≤
        // 13:10.
        if (visit.UtcStartTime.AddHours(-1) <= dtNow)
        {
            throw new InvalidOperationException(Lang.VisitManagement.LessThanAnHourLeft);
        }
        
        if (visit.Recurring == Recurrence.None)
        {
            // With a booked room, the update happens only when roomId > 0 and the reservation,
            // looked up for visit.Date (the date before this edit), is free for the new interval.
            // With roomId ≤ 0 the visit comes back unchanged and no error is raised. A null name
            // keeps the old name, but description is always replaced.
            if (visit.IsRoomSelected)
            {
                if (roomId>0)
                {
                    var res = _resManager.GetReservation(db, roomId, visit.Date, visit.Recurring);
                    if (!res.IsOccupied(startTime, startTime.AddMinutes(duration)))
                        visit.Update(name ?? visit.Name, description, date, startTime, duration, duration2, timeZone);
                    else
                        throw new InvalidOperationException(Lang.VisitManagement.RoomAlreadyBooked);
                }
            }
            else visit.Update(name ?? visit.Name, description, date, startTime, duration, duration2, timeZone);
        }
        else
        {
            throw new InvalidOperationException(Lang.VisitManagement.CannotEditRecurringVisit);
        }
        
        return visit;
    }

    /// <summary>
    /// Throws if adding the user to the access group would clash with the user's other groups. It
    /// returns quietly when the user is already a member, and it changes nothing.
    /// </summary>
    public async Task CheckConflict(MainDatabaseContext db, int APGId, int userId, bool ignore = true)
    {
        // Filtered by Edit permission, so a group the session cannot edit is reported as not
        // existing.
        var apg = await db.AccessPrivilegeGroups.AsNoTracking()
                                        .Include(e=>e.Partition)
                                        .FilterActorByPermission(_session, Permissions.Edit_Visits)
                                        .FilterSoftDeleted()
                                        .FirstOrDefaultAsync(a => a.Id == APGId);
        if (apg is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.APGNotExist, APGId));
        
        if (apg.GroupSource == ObjectSource.LDAP)
            throw new InvalidOperationException(ProtectorNet.Lang.Validation.APGCannotChangeLDAPUsers);
        if (apg.GroupSource == ObjectSource.EntraId)
            throw new InvalidOperationException(ProtectorNet.Lang.Validation.APGCannotChangeEntraIDUsers);

        var user = await db.Users.AsNoTracking()
                                 .Include(a => a.AccessPrivillegeGroups)
                                 .FilterSoftDeleted()
                                 .FirstOrDefaultAsync(e => e.Id == userId);
        // This lookup has no session filter. It is used only to skip the checks for users who
        // already belong to the group.
        if (user != null && user.AccessPrivillegeGroups.Where(a=>a.AccessPrivilegeGroupId==apg.Id).Any()) return;

        // Reaches the user only through partitions the session may edit, and only if one of the
        // user's partitions owns the group. Otherwise the result is UserNotExist, even when the
        // user exists.
        user = await db.Partitions.AsNoTracking()
                                  .FilterSoftDeleted()
                                  .Include(e => e.Users)
                                  .ThenInclude(e => e.User)
                                  .ThenInclude(e => e.Partitions)
                                  .SelectMany(a => a.Users)
                                  .Include(e => e.User)
                                  .FilterActorByPermission(_session, p => p.PartitionId, e => e.UserId, Permissions.Edit_Visits)
                                  .Select(a => a.User)
                                  .FilterSoftDeleted()
                                  .Where(a => a.Id == userId && a.Partitions.SelectMany(b => b.Partition.AccessGroups).Where(b => b.Id == APGId).Any())
                                  .FirstOrDefaultAsync();
        if (user is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.UserNotExist, userId));

        var readerResults= apg.ReadersAssigned.Select(b => b.ReaderId).ToList();
        var floorResults = apg.FloorsAssigned.Select(b => b.FloorId).ToList();
        var conflicts = await WillUserConflictWith(db, user, apg.Id);
        // Without conflict merging in the partition, or when the group has start or expiry dates,
        // any conflict throws. With merging and a dated group, the message is
        // APGExpiryConflictEdit, and otherwise it is APGGroupConflict.
        if (!apg.Partition.MergeAPGConflicts || (apg.StartedOn.HasValue || apg.ExpiresOn.HasValue))
        {
            if (apg.Partition.MergeAPGConflicts && (apg.StartedOn.HasValue || apg.ExpiresOn.HasValue) && conflicts.Any()) 
                throw new InvalidOperationException(string.Format(ProtectorNet.Lang.Validation.APGExpiryConflictEdit, string.Join(",", conflicts.Select(a => a.Name))));
            if (conflicts.Any()) throw new InvalidOperationException(string.Format(ProtectorNet.Lang.Validation.APGGroupConflict, string.Join(",", conflicts.Select(a => a.Name))));
        }
        else
        {
            // With merging and an undated group, only conflicting groups that have dates or a
            // different holiday time-zone group throw. Example: an undated conflict that shares
            // the holiday group is allowed. The message still lists the names of all conflicts.
            var expiryConflicts = conflicts.Where( e => e.StartedOn.HasValue || e.ExpiresOn.HasValue);
            if(expiryConflicts.Any()) throw new InvalidOperationException(string.Format(ProtectorNet.Lang.Validation.APGExpiryConflictEdit, string.Join(",", conflicts.Select(a => a.Name))));
            var holidayConflicts = conflicts.Where(e => e.HolidayTimezoneGroupId !=apg.HolidayTimeZoneGroupId);
            if(holidayConflicts.Any()) throw new InvalidOperationException(string.Format(ProtectorNet.Lang.Validation.APGHolidayConflictEdit, string.Join(",", conflicts.Select(a => a.Name))));
        }
    }

    /// <summary>
    /// Adds the user to the access group for this visit on tracked entities, and the caller saves.
    /// It applies no session permission filter and runs no conflict check, so CheckConflict must be
    /// called first when a conflict check is needed.
    /// </summary>
    public async Task<bool> AddUserAssignmentAsync(MainDatabaseContext db, int APGId, int userId, int visitId, bool ignore = true)
    {
        var apg = await db.AccessPrivilegeGroups.Include(e => e.Partition)
                                                .FilterSoftDeleted()
                                                .FirstOrDefaultAsync(a => a.Id == APGId);
        if (apg is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.APGNotExist, APGId));

        if (apg.GroupSource == ObjectSource.LDAP)
            throw new InvalidOperationException(ProtectorNet.Lang.Validation.APGCannotChangeLDAPUsers);
        if (apg.GroupSource == ObjectSource.EntraId)
            throw new InvalidOperationException(ProtectorNet.Lang.Validation.APGCannotChangeEntraIDUsers);

        var user = await db.Users.Include(e => e.AccessPrivillegeGroups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == userId);

        // Replaces the first lookup. The user is found only if one of their partitions owns the
        // group; otherwise the method throws UserNotExist.
        user = await db.Partitions.FilterSoftDeleted()
            .Include(e => e.Users)
            .ThenInclude(e => e.User)
            .ThenInclude(e => e.Partitions)
            .SelectMany(a => a.Users)
            .Include(e => e.User)
            .Select(a=>a.User)
            .FilterSoftDeleted()
            .Where(a => a.Id == userId && a.Partitions.SelectMany(b => b.Partition.AccessGroups).Where(b => b.Id == APGId).Any())
            .FirstOrDefaultAsync();
        if (user is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.UserNotExist, userId));

        var readerResults = apg.ReadersAssigned.Select(b => b.ReaderId).ToList();
        var floorResults = apg.FloorsAssigned.Select(b => b.FloorId).ToList();
        // Stamped with local DateTime.Now, not UTC.
        apg.LastEditedOn = DateTime.Now;
        // The membership row carries IgnoreSending = ignore. DeleteUserAssignment later removes
        // only memberships with that flag set.
        if (!apg.Users.Where(a => a.UserId == user.Id).Any())
            apg.Users.Add(new AccessPrivilegeGroupUsers
            {
                User = user,
                AccessPrivilegeGroup = apg,
                IgnoreSending = ignore
            });

        // This check queries the database, and EF Core queries do not see entities that were added
        // but not yet saved. Two calls with the same user, group and visit before a save therefore
        // add two records.
        if (!db.TempAPGUsers.Where(a=>a.UserId==user.Id && a.APGId==APGId && a.VisitId==visitId).Any())
            db.TempAPGUsers.Add(new TempAPGUserRecord
            {
                APGId = apg.Id,
                UserId = user.Id,
                VisitId= visitId
            });
        return true;
    }

    /// <summary>
    /// Undoes an assignment made for a visit. If no TempAPGUsers record exists for this user and
    /// group, it returns true without doing anything. The record is matched on user and group only,
    /// so the first match may belong to any visit.
    /// </summary>
    public async Task<bool> DeleteUserAssignment(MainDatabaseContext db, int APGId, int userId)
    {
        var tempUser = db.TempAPGUsers.Where(a => a.UserId == userId && a.APGId == APGId).FirstOrDefault();
        if(tempUser is null)
        {
            return true;
        }
        var accessGroup = await db.AccessPrivilegeGroups.FilterSoftDeleted()
                                                        .Where(a => a.Id == APGId)
                                                        .FirstOrDefaultAsync();
        if (accessGroup is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.APGNotExist, APGId));

        var user = await db.Partitions.FilterSoftDeleted()
                                      .Include(e => e.Users)
                                      .ThenInclude(e => e.User)
                                      .ThenInclude(e => e.AccessPrivillegeGroups)
                                      .ThenInclude(e => e.AccessPrivilegeGroup)
                                      .Include(e => e.Users)
                                      .ThenInclude(e => e.User)
                                      .ThenInclude(e => e.Partitions)
                                      .SelectMany(a => a.Users)
                                      .Select(a => a.User)
                                      .FilterSoftDeleted()
                                      .Where(a => a.Id == userId)
                                      .FirstOrDefaultAsync();
        // Removing the record happens before the LDAP and Entra ID checks. If a check throws, the
        // removal stays pending in the context until the caller saves or discards it.
        if (user is null)
            throw new KeyNotFoundException(string.Format(Lang.VisitManagement.UserNotExist, userId));
        db.TempAPGUsers.Remove(tempUser);
        // Only a membership flagged IgnoreSending in a non-deleted group is removed. Memberships
        // without the flag stay in place, and the method returns true.
        var apg = user.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == APGId && !a.AccessPrivilegeGroup.DeletedOn.HasValue && a.IgnoreSending).Select(a => a.AccessPrivilegeGroup).FirstOrDefault();

        if (apg == null) return true;

        if (apg.GroupSource == ObjectSource.LDAP)
            throw new ValidationErrorException(new ValidationResult(ProtectorNet.Lang.Validation.APGCannotChangeLDAPUsers));
        if (apg.GroupSource == ObjectSource.EntraId)
            throw new ValidationErrorException(new ValidationResult(ProtectorNet.Lang.Validation.APGCannotChangeEntraIDUsers));

        apg.Users.Remove(apg.Users.Where(a => a.UserId == user.Id).First());

        apg.LastEditedOn = DateTime.Now;
        return true;
    }

    /// <summary>
    /// Attaches each user as host or attendee and leaves the saving to the caller. For temporary
    /// users, expiry is aligned with the visit's automatic check-out, so their account lapses when
    /// the visit ends.
    /// </summary>
    public async Task AddUserToVisitAsync(MainDatabaseContext db, Guid tenantId, Visit visit, int[] userIds, bool isHost)
    {
        foreach (var userId in userIds)
        {
            if (isHost) visit.AddHost(userId);
            else visit.AddAttendee(userId, tenantId);

            User user = await db.Users.FindAsync(userId);
            if(user.IsTemporary)user.ExpiresOn = visit.UtcAutoCheckOutTime;
        }
    }

    /// <summary>
    /// Only a pending visit becomes approved. A visit already approved or rejected is left as it is
    /// without an error, but a visit that has started throws.
    /// </summary>
    public async Task ApproveVisitAsync(MainDatabaseContext db, int visitId)
    {
        var visit = await db.Visits
                                  .FilterActorByPermission(_session, Permissions.Approve_Visits)
                                  .SingleOrDefaultAsync(v => v.Id == visitId);
        if (visit is null) throw new KeyNotFoundException();
        if (visit.UtcStartTime < DateTime.UtcNow)
            throw new ArgumentOutOfRangeException(Lang.VisitManagement.VisitHasStarted);
        if (visit.Status == VisitStatus.Requested) visit.UpdateStatus(VisitStatus.Approved);
    }

    /// <summary>
    /// Works like ApproveVisitAsync but moves a pending visit to Rejected, and returns the tracked
    /// visit so the caller can save it.
    /// </summary>
    public async Task<Visit> RejectVisitAsync(MainDatabaseContext db, int visitId)
    {
        var visit = await db.Visits.FilterActorByPermission(_session, Permissions.Approve_Visits)
                                        .Where(v => v.Id == visitId)
                                        .SingleOrDefaultAsync();
        if (visit is null)
            throw new KeyNotFoundException(nameof(visitId));

        if (visit.UtcStartTime < DateTime.UtcNow)
        {
            throw new ArgumentOutOfRangeException(Lang.VisitManagement.VisitHasStarted);
        }

        if (visit.Status == VisitStatus.Requested) visit.UpdateStatus(VisitStatus.Denied);

        return visit;
    }

    /// <summary>
    /// Soft-deletes a visit by setting DeletedOn, with no session permission filter. A visit
    /// running now (start ≤ now ≤ end) cannot be deleted. A future visit has its reservation
    /// cancelled first, while a past visit is only marked deleted.
    /// </summary>
    public async Task<Visit> DeleteVisitAsync(MainDatabaseContext db, int visitId)
    {
        var visit = await db.Visits
            .Include(v => v.Attendees)
            .ThenInclude(a => a.User)
            .ThenInclude(u=>u.Cards)
            .Include(v => v.Hosts)
            .ThenInclude(a => a.User)
            .Include(v => v.APGs)
            .Include(v => v.Reservations)
            .Where(e => e.Id == visitId && e.DeletedOn == null)
            .SingleOrDefaultAsync();
        if (visit is null)
        {
            throw new KeyNotFoundException(nameof(visitId));
        }

        if (DateTime.UtcNow >= visit.UtcStartTime &&
           DateTime.UtcNow <= visit.UtcEndTime)
        {
            throw new InvalidOperationException("Cannot delete the visit, it's an ongoing visit");
        }

        if (visit.UtcStartTime > DateTime.UtcNow)
            visit.CancelReservation();
        visit.DeletedOn = DateTime.UtcNow;

        return visit;
    }

    /// <summary>
    /// Applies the same rules to a visit the caller has already loaded and tracks.
    /// </summary>
    public async Task<Visit> DeleteVisitAsync(MainDatabaseContext db, Visit visit)
    {
        if (visit is null) throw new ArgumentNullException("Cannot delete non existing visit");

        if (DateTime.UtcNow >= visit.UtcStartTime &&
           DateTime.UtcNow <= visit.UtcEndTime)
        {
            throw new InvalidOperationException("Cannot delete the visit, it's an ongoing visit");
        }
        if (visit.UtcStartTime > DateTime.UtcNow)
            visit.CancelReservation();
        visit.DeletedOn = DateTime.UtcNow;

        return visit;
    }

    /// <summary>
    /// Checks one attendee out by their check-out key. The key's VisitId selects the visit, and the
    /// full key must match an attendee exactly. SingleOrDefault throws if two attendees share the
    /// key.
    /// </summary>
    public async Task CheckOut(MainDatabaseContext db, Guid tenantId, string checkOutKey)
    {
        var key = Key.Parse(checkOutKey);
        var visitId = key.VisitId;
        var visit = db.Visits.Where(v=>v.Id==visitId).Include(v => v.Attendees)
                .ThenInclude(a => a.User)
                .ThenInclude(u=>u.Partitions)
                .Include(v => v.Attendees)
                .ThenInclude(a => a.User)
                .ThenInclude(u => u.Cards)
                .SingleOrDefault();
        if(visit is null)
        {
            throw new KeyNotFoundException(nameof(visitId));
        }
        var attendee = visit.Attendees.Where(a=>a.CheckOutKey==checkOutKey).SingleOrDefault();
        if (attendee is null)
        {
            throw new KeyNotFoundException(nameof(checkOutKey));
        }
        attendee.CheckOut(visit.Recurring);
        db.VisitAttendees.Update(attendee);
        // Saved before the triggers run, so the check-out is kept even if a credential-disable
        // trigger throws.
        await db.SaveChangesAsync();

        // Only one-off visits disable the attendee's credential, once for each partition the user
        // belongs to. Recurring visits leave it active.
        if (visit.Recurring == Recurrence.None)
        {
            foreach (var part in attendee.User.Partitions)
            {
            await _linkingManager.TriggerDbUser(tenantId, _session, db,
                attendee.User.CustomerId,
                part.PartitionId,
                attendee.User,
                UserDbTriggers.Updated,
                "CredentialDisable");
            }
        }
    }

    /// <summary>
    /// Sets the visit to ManuallyCheckedOut and checks out only attendees who are currently checked
    /// in. For one-off visits it also fires CredentialDisable for each of their partitions. Nothing
    /// is saved here.
    /// </summary>
    public async Task CheckOutAll(MainDatabaseContext db,Guid tenantId,int visitId)
    {
        var visit = db.Visits.Where(v => v.Id == visitId).Include(v => v.Attendees)
                                                                  .ThenInclude(a => a.User)
                                                                  .ThenInclude(u => u.Cards)
                                                                  .SingleOrDefault();
        if (visit is null) throw new KeyNotFoundException(nameof(visitId));
        visit.UpdateStatus(VisitStatus.Completed);
        foreach (var attendee in visit.Attendees.Where(a=>a.CheckInStatus==CheckInStatus.CheckIn))
        {
            attendee.CheckOut(visit.Recurring);
            if(visit.Recurring == Recurrence.None)
            {
                foreach(var part in attendee.User.Partitions)
                {
                    await _linkingManager.TriggerDbUser(tenantId, _session, db,
                    attendee.User.CustomerId,
                    part.PartitionId,
                    attendee.User,
                    UserDbTriggers.Updated,
                    "CredentialDisable");
                }
            }
        }
        db.Visits.Update(visit);
    }

    /// <summary>
    /// Copies a recurring visit one occurrence ahead, one day later for Daily and seven days later
    /// for Weekly. It returns null for None. The switch runs before that check, so any other
    /// Recurrence value throws NotImplementedException.
    /// </summary>
    public async Task<Visit> CreateRecurringVisit(MainDatabaseContext db, Guid tenantId, int visitId)
    {
        var visit = db.Visits.Include(v => v.Attendees)
                                      .ThenInclude(a => a.User)
                                      .ThenInclude(u=>u.Cards)
                                 .Include(v => v.Hosts)
                                 .Include(v => v.APGs)
                                 .Include(v => v.Reservations)
                                 .Include(v => v.Creator)
                                 .Include(v => v.Partition)
                                 .SingleOrDefault(v => v.Id == visitId);
        if (visit is null) throw new KeyNotFoundException(nameof(visitId));
        var days = visit.Recurring switch
        {
            Recurrence.None => 0,
            Recurrence.Daily => 1,
            Recurrence.Weekly => 7,
            _=>throw new NotImplementedException()
        }; 
        if(visit.Recurring != Recurrence.None)
        {
            // The copy is approved directly and takes over the hosts and access groups. Attendees
            // are added only after the first save.
            var v = visit.Clone(tenantId);
            v.SetStatus(VisitStatus.Approved);
            foreach(var h in visit.Hosts)
            {
                v.AddHost(h.UserId);
            }
            foreach (var a in visit.APGs)
            {
                v.AddAPG(a.AccessPrivilegeGroupId);
            }
            // Only the date moves. Example: a Weekly visit on day 3 becomes day 10 with the same
            // start time, durations and zone.
            v.Update(v.Name, v.Description,v.Date.AddDays(days), v.StartTime, v.Duration, v.Duration2, v.TimeZone);
            // A room is booked for the copy only when the source visit had reservations, using the
            // source's ReservationRoomId.
            if(visit.VisitReservations!= null && visit.VisitReservations.Count>0)
            {
                _resManager.MakeReservation(db, visit.ReservationRoomId.Value, v);
            }
            db.Visits.Add(v);
            await db.SaveChangesAsync();

            // Temporary attendees get the copy's auto check-out time as their expiry. The second
            // save stores both these changes and the new attendee links.
            var users = db.Users.Where(u => visit.Attendees.Select(a => a.UserId).Contains(u.Id) && u.IsTemporary).ToList();

            users.ForEach(u => u.ExpiresOn = v.UtcAutoCheckOutTime);

            foreach (var a in visit.Attendees)
            {
                v.AddAttendee(a.UserId, tenantId);
            }
            await db.SaveChangesAsync();

            return v;
        }
        return null;
    }

    /// <summary>
    /// Resolves the tenant database from the key, so it needs no caller context. The context is
    /// disposed when the method returns, so the visit it returns is detached. It throws
    /// KeyNotFoundException when the visit is missing or soft-deleted.
    /// </summary>
    public async Task<Visit> GetVisitByKeyAsync(string key)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        var cey = Key.Parse(key);
        using var db = await dbLocator.LocateDatabase(cey.TenantId);
        var visitId = cey.VisitId;
        var visit = db.Visits.AsNoTracking()
                             .Where(v => v.Id == visitId)
                             .Where(v => v.DeletedOn == null)
                             .Include(v => v.Attendees)
                             .ThenInclude(a => a.User)
                             .ThenInclude(u=>u.Cards)
                             .Include(v => v.Creator)
                             .SingleOrDefault();
        if (visit is null) throw new KeyNotFoundException();
        return visit;
    }

    /// <summary>
    /// Finds the attendee by the exact check-in key in the tenant named by the key. It returns the
    /// mobile credential of their first MobileAndWeb or ClientAndWeb card, or null when they have
    /// no such card.
    /// </summary>
    public async Task<MobileCredential> GetMobileCredentialByCheckInKey(string checkInKey)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
        var key=Key.Parse(checkInKey);
        using var db = await dbLocator.LocateDatabase(key.TenantId);
        var attendee = db.VisitAttendees.AsNoTracking()
                                    .Where(v => v.CheckInKey == checkInKey)
                                    .Include(v => v.User)
                                    .ThenInclude(u => u.Cards)
                                    .ThenInclude(c => c.MobileCredential)
                                    .SingleOrDefault();
        if (attendee is null) throw new KeyNotFoundException();

        var cards = attendee.User.Cards
                                        .Where(c => c.CredentialType == CredentialType.MobileCredential || c.CredentialType == CredentialType.WLMobileCredential);

        return cards.FirstOrDefault()?.MobileCredential;
    }

    /// <summary>
    /// Returns a credential for the attendee and whether it was newly created. Mobile or client
    /// visits reuse the first mobile credential; other visits reuse the first enabled PIN-only
    /// card. Only when none exists is a temporary card created through the user manager.
    /// attendee.Visit and attendee.User must be loaded.
    /// </summary>
    public async Task<(Card Card, bool NewPin)> AddUserCredential(MainDatabaseContext db, VisitAttendee attendee)
    {
        Card card;
        if (attendee.Visit.CredentialType == CredentialType.MobileCredential|| attendee.Visit.CredentialType == CredentialType.WLMobileCredential)
        {
            var credentials = await _mobileCredentialHelper.GetMobileCredentials(db, attendee.User.Id);
            card = credentials.FirstOrDefault();
        }
        else
            card = db.Cards.FilterSoftDeleted()
                                .Where(c => c.UserId == attendee.User.Id && !c.Disabled && c.PinOnly)
                                .FirstOrDefault();
        if (card == null)
        {
            card = await _userMgr.AddUserCredentialAsync(db, attendee.User.Id,
                                                     attendee.User.Name,
                                                     attendee.Visit.CredentialType,
                                                     0,
                                                     0,
                                                     null,
                                                     CardType.HIDStandard,
                                                     false);
            return (card, true);
        }
        return (card, false);
    }

    /// <summary>
    /// Follows the same reuse-or-create rule for a host. The only difference is the last argument
    /// passed to AddUserCredentialAsync.
    /// </summary>
    public async Task<(Card Card, bool NewPin)> AddUserCredential(MainDatabaseContext db, VisitHost host)
    {
        Card card;
        if (host.Visit.CredentialType == CredentialType.MobileCredential || host.Visit.CredentialType == CredentialType.WLMobileCredential)
        {
            var credentials = await _mobileCredentialHelper.GetMobileCredentials(db, host.User.Id);
            card = credentials.FirstOrDefault();
        }
        else
            card = db.Cards.FilterSoftDeleted()
                                .Where(c => c.UserId == host.User.Id && !c.Disabled && c.PinOnly)
                                .FirstOrDefault();
        if (card == null)
        {
            card = await _userMgr.AddUserCredentialAsync(db, host.User.Id,
                                                     host.User.Name,
                                                     host.Visit.CredentialType,
                                                     0,
                                                     0,
                                                     null,
                                                     CardType.HIDStandard,
                                                     true);
            return (card, true);
        }
        return (card, false);
    }

    /// <summary>
    /// Loads the floor and reader ids of the target group and has the database operations check the
    /// user against them over the context's own connection. A missing or deleted group yields no
    /// conflicts.
    /// </summary>
    private async Task<IEnumerable<APGConflict>> WillUserConflictWith(MainDatabaseContext db, User user, int newAPGId)
    {
        var conflicts = new List<APGConflict>();
        var assignments = await db.AccessPrivilegeGroups
                                  .Where(a => a.Id == newAPGId && a.DeletedOn == null)
                                  .Select(a => new
                                  {
                                      Floors = a.FloorsAssigned.Select(c => c.FloorId).ToList(),
                                      Readers = a.ReadersAssigned.Select(c => c.ReaderId).ToList()
                                  })
                                  .FirstOrDefaultAsync();
        if (assignments == null) return conflicts;

        conflicts.AddRange(await _databaseOperations.QueryAPGToUserValidityCheck(db.Database.GetDbConnection(),
                                                                                 user.Id,
                                                                                 assignments.Readers,
                                                                                 assignments.Floors));
        return conflicts;
    }
}
