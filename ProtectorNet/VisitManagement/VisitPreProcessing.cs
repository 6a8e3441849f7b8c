/*
 * Drives the life of a scheduled visit through one-shot task manager jobs. Each job's id has the
 * form "{tenantId}::visit::checkin::{visitId}" or "...::checkout::{visitId}", and the callbacks
 * split that id to recover the tenant and the visit. Check-in gives hosts and checked-in attendees
 * access-group assignments and temp users. Checkout removes them and checks everyone out. For a
 * recurring visit, checkout then builds the next occurrence inside a transaction scope: it issues
 * credentials, emails invitations, schedules the new visit's check-in and checkout, and deletes
 * the old visit.
 */
using System.Transactions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.TaskManager;

namespace ProtectorNet.VisitManagement
{
    /// <summary>
    /// Class provides pre-processing for visits
    /// before they are scheduled
    /// </summary>
    public class VisitPreProcessing
    {
        //=========================================================================================
        /// <summary>
        /// Visit Manager dependency Injection
        /// </summary>
        //=========================================================================================
        private readonly IVisitManager _visitMgr;

        //=========================================================================================
        /// <summary>
        /// Temp User Manager dependency Injection
        /// </summary>
        //=========================================================================================
        private readonly ITempUserManager _tempUserMgr;

        //=========================================================================================
        /// <summary>
        /// Email service dependency injection
        /// </summary>
        //=========================================================================================
        private readonly IEmailManager _emailMgr;

        //=========================================================================================
        /// <summary>
        /// Task manager dependency injection
        /// used to schedule check in and check out
        /// </summary>
        //=========================================================================================
        private readonly ITaskManager _taskMgr;

        //=========================================================================================
        /// <summary>
        /// Room manager dependency injection
        /// </summary>
        //=========================================================================================
        private readonly RoomManager _roomMgr;

        //=========================================================================================
        /// <summary>
        /// Reservation manager dependency injection
        /// </summary>
        //=========================================================================================
        private readonly ReservationManager _resMgr;

        //=========================================================================================
        /// <summary>
        /// Logger dependency injection
        /// </summary>
        //=========================================================================================
        private readonly Microsoft.Extensions.Logging.ILogger<VisitPreProcessing> _logger;

        //=========================================================================================
        /// <summary>
        /// Service scope factory dependency injection
        /// used to create IDatabaseLocator
        /// </summary>
        //=========================================================================================
        private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _serviceScopeFactory;

        //=========================================================================================
        /// <summary>
        /// Construct a Vist preprocessing instance and inject dependencies
        /// </summary>
        /// <param name="visiatMgr">Visit manager</param>
        /// <param name="tempUserMgr">Temp user manager</param>
        /// <param name="emailMgr">Email manager</param>
        /// <param name="taskMgr">Task manager</param>
        /// <param name="roomMgr">Room manager</param>
        /// <param name="resMgr">Reservation manager</param>
        /// <param name="logger">Logger</param>
        /// <param name="serviceScopeFactory">Service scope factory</param>
        //=========================================================================================
        public VisitPreProcessing(IVisitManager visiatMgr, ITempUserManager tempUserMgr, IEmailManager emailMgr, TaskManager.ITaskManager taskMgr, RoomManager roomMgr, ReservationManager resMgr, Microsoft.Extensions.Logging.ILogger<VisitPreProcessing> logger, Microsoft.Extensions.DependencyInjection.IServiceScopeFactory serviceScopeFactory)
        {
            // Dependencies are only stored here. The tenant database locator is not injected; each
            // callback resolves it from a fresh scope made by the scope factory, so every run gets
            // its own scoped instances.
            _visitMgr = visiatMgr;
            _tempUserMgr = tempUserMgr;
            _emailMgr = emailMgr;
            _taskMgr = taskMgr;
            _roomMgr = roomMgr;
            _resMgr = resMgr;
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        //=========================================================================================
        /// <summary>
        /// Schedule a task to handle check in for a visit
        /// </summary>
        /// <param name="tenantId">tenant ID</param>
        /// <param name="visit">Visit</param>
        //=========================================================================================
        public void ScheduleCheckInAndCheckOutForVisit(
            Guid tenantId,
            Db.Visitor.Visit visit)
        {
            // Default case: check-in fires one minute from now on the server's local clock. This
            // applies when the visit starts less than an hour from now, or has already started.
            TimeZoneInfo timeZone = TimeZoneInfo.Local;
            DateTime checkinTime = DateTime.Now.AddMinutes(1);
            // Example: now 09:00 and start 14:00 gives 09:01, which is before 13:00, so check-in
            // moves to 13:00 in the visit's time zone. With start 09:30, 09:01 is not before
            // 08:30, so it stays 09:01 local.
            if (checkinTime < visit.LocalStartTime.AddHours(-1))
            {
                checkinTime = visit.LocalStartTime.AddHours(-1);
                // The time zone changes only together with the time, so the one-hour-early time is
                // read in the visit's own zone and the one-minute-from-now time stays in the
                // server's zone.
                timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone);
            }
            // HandleCheckIn splits this key on "::" and reads part 0 as the tenant GUID and part 3
            // as the visit id, so the four parts must keep this order.
            _taskMgr.Schedule(
                $"{tenantId}::visit::checkin::" + visit.Id,
                timeZone,
                CommonActors.DayOfWeekMultiSelection.All,
                checkinTime,
                TimeSpan.Zero,
                TaskType.System,
                HandleCheckIn()
            );
            _logger.LogDebug($"Schedule check-in visit {visit.Name} check-in time: {checkinTime}");
            // Checkout does not depend on the branch above: it always runs at the visit's auto
            // check-out time, read in the visit's time zone.
            _taskMgr.Schedule(
                $"{tenantId}::visit::checkout::" + visit.Id,
                SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone),
                CommonActors.DayOfWeekMultiSelection.All,
                visit.LocalAutoCheckOutTime,
                TimeSpan.Zero,
                TaskType.System,
                this.HandleCheckOut()
            );
            _logger.LogDebug($"Schedule check-out visit {visit.Name} check-out time: {visit.LocalAutoCheckOutTime}");
        }

        //=========================================================================================
        /// <summary>
        /// Schedule a task to check out a visit
        /// </summary>
        /// <param name="tenantId">tenant ID</param>
        /// <param name="visit">Visit</param>
        //=========================================================================================
        public void ScheduleCheckOutForVisit(
            Guid tenantId,
            Db.Visitor.Visit visit)
        {
            // Schedules only the checkout job, with the same key and time as the checkout in
            // ScheduleCheckInAndCheckOutForVisit, so HandleCheckOut parses it the same way.
            _taskMgr.Schedule(
                $"{tenantId}::visit::checkout::" + visit.Id,
                SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone),
                CommonActors.DayOfWeekMultiSelection.All,
                visit.LocalAutoCheckOutTime,
                TimeSpan.Zero,
                TaskType.System,
                HandleCheckOut()
            );
            _logger.LogDebug($"Schedule check-out visit {visit.Name} check-out time: {visit.LocalAutoCheckOutTime}");
        }

        //=========================================================================================
        /// <summary>
        /// Callback for handling check in of a visit. It handles following tasks:
        /// 1 - Create a user assignment
        /// 2 - Create a temp user assignment
        /// </summary>
        /// <returns></returns>
        //=========================================================================================
        public Action<ITaskManagerHandle> HandleCheckIn()
        {
            // The lambda is async but returned as an Action, so the task manager receives no Task
            // to await. Every failure inside is caught and logged here instead of reaching the
            // caller.
            return async (handle) =>
            {
                try
                {
                    // Example: handle id "<tenant GUID>::visit::checkin::42" splits into four
                    // parts. Part 0 becomes the tenant GUID and part 3 parses to visit id 42.
                    Guid tenantId = new Guid(handle.Id.Split("::")[0]);
                    int id = int.Parse(handle.Id.Split("::")[3]);
                    // A new DI scope for each run, so the locator and the tenant database context
                    // it returns belong to this callback and are disposed when it ends.
                    using (var scope = _serviceScopeFactory.CreateScope())
                    {
                        MultiTenant.Database.ITenantDatabaseLocator dbLocator =
                            scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
                        using (Db.MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId))
                        {
                            // 1- Load visit data from database
                            Db.Visitor.Visit visit = await _visitMgr.GetVisitAsync(db, id);
                            // An unknown visit is logged and the run ends without assigning
                            // anything. No job is re-created.
                            if (visit == null)
                            {
                                _logger.LogError($"Viist id {id} is not a valid id");
                                return;
                            }
                            // 2- Load room data from database if exist
                            Db.Visitor.Room? room = null;
                            // The room is loaded only when the visit has one. Its APGs are the
                            // fallback used when the visit lists none of its own.
                            if (visit.IsRoomSelected)
                            {
                                room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);
                                if (room == null)
                                {
                                    _logger.LogError($"Room id {visit.ReservationRoomId.Value} is not a valid id", visit);
                                    return;
                                }
                            }
                            // Hosts are always included. Attendees are included only if their
                            // check-in status is CheckedIn when this job runs.
                            List<int> userIds = new List<int>();
                            // 3- Attach Hosts to Default Access Privilege Group
                            userIds.AddRange(visit.Hosts.Select(h => h.UserId).ToList());
                            // 4- Attach Attendees to Default Access Privilege Group
                            userIds.AddRange(visit.Attendees.Where(a => a.CheckInStatus == CommonActors.CheckInStatus.CheckIn)
                                .Select(a => a.UserId));
                            // Distinct means a user who is both a host and a checked-in attendee
                            // gets each assignment and temp user once, not twice.
                            userIds = userIds.Distinct().ToList();
                            foreach (int userId in userIds)
                            {
                                // APGs set on the visit win, and the room's APGs are used only
                                // when the visit has none. Example: a visit with APGs 3 and 5 and
                                // two users makes four assignment calls.
                                foreach (int accessGroupId in visit.APGs.Count > 0 ?
                                    visit.APGs.Select(a => a.AccessPrivilegeGroupId) : 
                                    room.APGs.Select(a => a.AccessPrivilegeId))
                                {
                                    // One assignment per user per access group, tied to this
                                    // visit's id.
                                    await _visitMgr.AddUserAssignmentAsync(
                                        db,
                                        accessGroupId,
                                        userId,
                                        visit.Id,
                                        true
                                    );
                                }
                            }
                            // Assignments are saved before any temp user is added, so a later
                            // AddTempUser failure leaves the saved assignments in place.
                            await db.SaveChangesAsync();
                            foreach (int userId in userIds)
                            {
                                // Each temp user is valid from the visit's UTC start time to its
                                // UTC auto check-out time.
                                await _tempUserMgr.AddTempUser(
                                    tenantId,
                                    userId,
                                    visit.UtcStartTime,
                                    visit.UtcAutoCheckOutTime
                                );
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only exception messages are logged here, while CheckoutWithReschedule logs
                    // the full ex.ToString().
                    _logger.LogError(ex.Message);
                    if (ex.InnerException != null)
                        _logger.LogError(ex.InnerException.Message);
                }
            };
        }

        //=========================================================================================
        /// <summary>
        /// Callback for handling check out of a visit
        /// </summary>
        /// <returns></returns>
        //=========================================================================================
        public Action<ITaskManagerHandle> HandleCheckOut()
        {
            return async (handle) =>
            {
                // handle id is in form of "TenantId::visit::checkout::VisitId"
                Guid tenantId = new Guid(handle.Id.Split("::")[0]);
                // Parsed the same way as in HandleCheckIn: part 0 is the tenant GUID, part 3 is
                // the visit id.
                int id = int.Parse(handle.Id.Split("::")[3]);
                // All checkout work is in CheckoutWithReschedule, which is public and can also be
                // called directly with a tenant and visit id.
                await CheckoutWithReschedule(tenantId, id);
            };
        }

        /// <summary>
        /// Ends a visit in two separate try blocks. The first removes each attendee's and host's
        /// temp user and APG assignment, checks all visitors out, and saves. The second runs only
        /// for recurring visits and replaces the visit with its next occurrence. Because the blocks
        /// are separate, a failed removal still lets the next occurrence be created.
        /// </summary>
        public async Task CheckoutWithReschedule(
            Guid tenantId,
            int id)
        {
            // Declared outside the room branch so the recurrence step can put the room name into
            // the invitation emails. It stays null for visits without a room.
            string? roomName = null;
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // Get Database service
                MultiTenant.Database.ITenantDatabaseLocator dbLocator = scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();
                using (Db.MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId))
                {
                    // 1- Load visit data from database
                    Db.Visitor.Visit visit = await _visitMgr.GetVisitAsync(db, id);
                    // A missing visit returns before the recurrence step, so no next occurrence is
                    // created from it.
                    if (visit == null)
                    {
                        _logger.LogError($"Viist id {id} is not a valid id");
                        return;
                    }
                    // 2- Load room data from database if exist
                    Db.Visitor.Room? room = null;
                    if (visit.IsRoomSelected)
                    {
                        room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);
                        // A missing room also returns early, which skips both the removals and the
                        // recurrence.
                        if (room == null)
                        {
                            _logger.LogError($"Room id {visit.ReservationRoomId.Value} is not a valid id", visit);
                            return;
                        }
                        roomName = room.Name;
                    }
                    try
                    {
                        // Same precedence as at check-in: the visit's APGs if it has any,
                        // otherwise the room's.
                        foreach (int apgId in visit.APGs.Count > 0 ?
                            visit.APGs.Select(r => r.AccessPrivilegeGroupId) :
                            room.APGs.Select(r => r.AccessPrivilegeId))
                        {
                            // 3- Remove Attendee's Temp User assignment
                            // 4- Remove Attendee's user assginment
                            foreach (Db.Visitor.VisitAttendee attendee in visit.Attendees)
                            {
                                // Every attendee is removed, whether or not they checked in. Temp
                                // users are deleted by tenant id and user id, while assignments
                                // are deleted through the tenant database context.
                                await _tempUserMgr.DeleteTempUser(tenantId, attendee.UserId);
                                await _visitMgr.DeleteUserAssignment(db, apgId, attendee.UserId);
                            }
                            // 5- Remove Host's Temp User assignment
                            // 6- Remove Host's user assigment
                            foreach (Db.Visitor.VisitHost host in visit.Hosts)
                            {
                                await _tempUserMgr.DeleteTempUser(tenantId, host.UserId);
                                await _visitMgr.DeleteUserAssignment(db, apgId, host.UserId);
                            }
                        }
                        // 7- Check out all visitors
                        await _visitMgr.CheckOutAll(db, tenantId, id);
                        // One save covers both the assignment deletions and the changes made by
                        // CheckOutAll.
                        await db.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and not rethrown, so the recurrence step below still
                        // runs.
                        _logger.LogError(ex.ToString());
                        if (ex.InnerException != null)
                            _logger.LogError(ex.InnerException.ToString());
                    }

                    // Any recurring type other than None produces a next occurrence.
                    if (visit.Recurring != CommonActors.Recurrence.None)
                    {
                        // Create a scope to call opertion as a transactional operation
                        using (TransactionScope scope2 = new TransactionScope(
                            TransactionScopeOption.Required,
                            new TransactionOptions
                            {
                                IsolationLevel = IsolationLevel.ReadCommitted,
                            },
                            TransactionScopeAsyncFlowOption.Enabled))
                        {
                            // The transaction scope above has async flow enabled, so the ambient
                            // transaction follows the awaits. Unless Complete is reached, work
                            // enlisted in it is rolled back when the scope is disposed.
                            try
                            {
                                // 8- Recurr visit for next occurance
                                Db.Visitor.Visit cloned = await _visitMgr.CreateRecurringVisit(db, tenantId, id);
                                // 9- For each attendee generate credential and send email for enrolment 
                                foreach (Db.Visitor.VisitAttendee attendee in cloned.Attendees)
                                {
                                    // Each attendee of the cloned visit gets a new credential. Its
                                    // card and new PIN go into that attendee's invitation.
                                    var credential = await _visitMgr.AddUserCredential(db, attendee);
                                    // roomName comes from the original visit's room and is null
                                    // when that visit had none.
                                    await _emailMgr.SendInvitationEmailToAttendee(
                                        tenantId, 
                                        attendee, 
                                        credential.Card, 
                                        roomName,
                                        credential.NewPin);
                                }
                                // Same check-in time rule as ScheduleCheckInAndCheckOutForVisit,
                                // applied to the cloned visit's start time and time zone.
                                TimeZoneInfo timeZone = TimeZoneInfo.Local;
                                DateTime checkinTime = DateTime.Now.AddMinutes(1);
                                if (checkinTime < cloned.LocalStartTime.AddHours(-1))
                                {
                                    checkinTime = cloned.LocalStartTime.AddHours(-1);
                                    timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(cloned.TimeZone);
                                }
                                // These jobs are keyed with the cloned visit's id. Its checkout
                                // will run this method again for the clone, which keeps the series
                                // going one occurrence at a time.
                                _taskMgr.Schedule(
                                    $"{tenantId}::visit::checkin::" + cloned.Id,
                                    timeZone,
                                    CommonActors.DayOfWeekMultiSelection.All,
                                    checkinTime,
                                    TimeSpan.Zero,
                                    TaskType.System,
                                    HandleCheckIn()
                                );
                                // The clone's checkout runs at its own auto check-out time, in its
                                // own time zone.
                                _taskMgr.Schedule(
                                    $"{tenantId}::visit::checkout::" + cloned.Id,
                                    SystemTimeZoneHelper.FindTimeZoneByStandardName(cloned.TimeZone),
                                    CommonActors.DayOfWeekMultiSelection.All,
                                    cloned.LocalAutoCheckOutTime,
                                    TimeSpan.Zero,
                                    TaskType.System,
                                    HandleCheckOut()
                                );
                                // 10- Delete previous visit
                                await _visitMgr.DeleteVisitAsync(db, visit.Id);
                                // Saves the old visit's deletion, along with the other changes
                                // from this block, before the transaction is marked for commit.
                                await db.SaveChangesAsync();
                                // Reached only if every step above succeeded. Any exception skips
                                // it, and the scope is disposed without committing.
                                scope2.Complete();
                            }
                            catch (Exception ex)
                            {
                                // Recurrence failures are logged and not rethrown, so the caller
                                // sees no error.
                                _logger.LogError(ex.ToString());
                                if (ex.InnerException != null)
                                    _logger.LogError(ex.InnerException.ToString());
                            }
                        }
                    }
                }
            }
        }
    }
}
