using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Db.Visitor.DTOs;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using ProtectorNet.UserManager;
using ProtectorNet.VisitManagement;
using ProtectorNet.VisitManagement.Requests;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Transactions;

namespace ProtectorNet.WebAPI.Controllers.VisitManagementService
{
    using VisitManagement = ProtectorNet.Lang.VisitManagement;

    /// <summary>
    /// API controller that passes the shared tenant, linking, admin-activity and privilege-cache
    /// services to SydeRo and keeps the visit-specific managers in its own fields. Most actions
    /// also use the inherited GetDb, GetAdminSession, ReturnValidationError, ReturnNotFoundError
    /// and DefaultPagedResponse helpers.
    /// </summary>
    [ApiController]
    public class VisitManagementController : SydeRo
    {
        /// <summary>
        /// Visit queries, approval and rejection, member changes, credentials, check-out and APG
        /// user assignments all go through this manager.
        /// </summary>
        private readonly IVisitManager _visitMgr;
        /// <summary>
        /// Loads a room when a visit is room-based, so the room name can go into emails and the
        /// room's APGs can stand in for visit APGs.
        /// </summary>
        private readonly RoomManager _roomMgr;
        /// <summary>
        /// Cancels and creates room reservations tied to a visit id or a visit entity.
        /// </summary>
        private readonly ReservationManager _resMgr;
        private readonly IUserManager _userMgr;
        /// <summary>
        /// Sends invitation, cancellation, approval-request, status-change, check-in and
        /// admin-message emails.
        /// </summary>
        private readonly IEmailManager _emailMgr;
        /// <summary>
        /// Holds the scheduled check-in and check-out jobs, addressed by string keys built from the
        /// tenant id and visit id.
        /// </summary>
        private readonly ITaskManager _taskManager;
        /// <summary>
        /// Adds a temp-user record with a time window at check-in and deletes it at check-out or
        /// visit removal.
        /// </summary>
        private readonly ITempUserManager _tempUserMgr;
        /// <summary>
        /// Supplies the HandleCheckIn and HandleCheckOut actions that the scheduled jobs run.
        /// </summary>
        private readonly VisitPreProcessing _preProcess;

        /// <summary>
        /// Five of the dependencies go to the base constructor. The rest are stored in the fields
        /// above and are not checked for null here.
        /// </summary>
        public VisitManagementController(
            IVisitManager service,
            ITaskManager taskManager,
            ITempUserManager tempUserMgr,
            ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IUserManager userMgr,
            IEmailManager emailManager,
            IPrivilegeCache privilegeCache,
            RoomManager roomManager,
            ReservationManager resMgr,
            VisitPreProcessing preProcess
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _visitMgr = service;
            _roomMgr = roomManager;
            _resMgr = resMgr;
            _userMgr = userMgr;
            _emailMgr = emailManager;
            _taskManager = taskManager;
            _tempUserMgr = tempUserMgr;
            _preProcess = preProcess;
        }

        #region Visits


        /// <summary>
        /// Two routes share this handler. On the plain /api/Visits route permission binds as null,
        /// and on the ByPrivilege route it comes from the path. The manager returns a query
        /// narrowed by the search term and filter. The query stays an IQueryable through the
        /// projection, so paging and ordering run in the database.
        /// </summary>
        [HttpGet("/api/Visits")]
        [HttpGet("/api/Visits/ByPrivilege/{permission}")]
        public async Task<IActionResult> GetVisits([FromQuery] VisitRequest<VisitDTO> request,
                                                   ProtectorNet.Db.Permissions? permission,
                                                   CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var visits = _visitMgr.GetVisitsAsync(db,
                                                  permission,
                                                  term: request.SelectedSearchTerm,
                                                  filter: request.Filter
                                                  );

            // The projection is translated into SQL rather than run in memory. StartDateTime joins
            // Date and StartTime into one value, and RoomName is read from the first reservation
            // linked to the visit.
            IQueryable<VisitDTO> projection = visits.Select(e => new VisitDTO
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Date = e.Date,
                StartTime = e.StartTime,
                EndTime = e.EndTime,
                StartDateTime = e.Date.ToDateTime(e.StartTime),
                Duration = e.Duration,
                Duration2 = e.Duration2,
                TimeZone = e.TimeZone,
                DayOfWeek = e.DayOfWeek,
                Status = e.Status,
                CredentialType = e.CredentialType,
                Recurring = e.Recurring,
                CreatorId = e.CreatorId,
                CreatorName = e.Creator.Name,
                CreatorFirstName = e.Creator.FirstName,
                PartitionId = e.PartitionId,
                IsRoomSelected = e.IsRoomSelected,
                RoomId = e.ReservationRoomId,
                RoomName = e.VisitReservations
                             .FirstOrDefault()
                             .Reservation.Room.Name,
            });
            // Date is passed as the default ordering property for paging. The request's own paging
            // settings come from the request object.
            var response = await DefaultPagedResponse(projection, request, ct: ct, DefaultOrdering<VisitDTO>.Property("Date"));

            return Ok(response);
        }

        /// <summary>
        /// Loads one visit under the View_Visits permission with tracking off. A null result
        /// becomes a not-found error that names visitId. Otherwise the visit is returned as a DTO
        /// inside GenericFindResponse.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}")]
        public async Task<ActionResult<GenericFindResponse<VisitDTO>>> GetVisit(int visitId,
            CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            var visit = await _visitMgr.GetVisitAsync(db, visitId, Permissions.View_Visits, false);

            if (visit is null) return ReturnNotFoundError(nameof(visitId), visitId);

            return Ok(new GenericFindResponse<VisitDTO>(visit.ToDTO(true)));
        }

        /// <summary>
        /// The attribute only needs Edit_Visits on some partition. The explicit check below narrows
        /// that to the partition named in the request body.
        /// </summary>
        [HttpPut("/api/Visits/update/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Visits)]
        public async Task<IActionResult> UpdateVisit(int id, [FromBody] VisitUpdateRequest rqst)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(rqst.PartitionId, Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();

            // Rejects a start that is already past. The raw request StartTime is compared with
            // UtcNow before the client offset below is applied.
            if (rqst.StartTime < DateTime.UtcNow)
                return await ReturnValidationError(rqst.StartTime, new ValidationResult(VisitManagement.StartTimePassed));

            // Subtracts the client offset in minutes and strips the DateTimeKind. For example,
            // StartTime 14:00 with ClientTimeZone 120 gives 12:00. The result is then split into
            // the DateOnly and TimeOnly that the visit stores.
            var st = DateTime.SpecifyKind(rqst.StartTime.AddMinutes(-rqst.ClientTimeZone), DateTimeKind.Unspecified);

            // ReadCommitted scope with async flow enabled, so the ambient transaction follows the
            // awaits below. The visit update, the reservation swap and SaveChangesAsync commit
            // together only when Complete is reached. An exception before that point rolls them
            // back when the scope is disposed.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
            }, TransactionScopeAsyncFlowOption.Enabled))
            {
                string? roomName = null;

                var visit = await _visitMgr.UpdateVisitAsync(db,
                                                             rqst.RoomId,
                                                             id,
                                                             rqst.Name,
                                                             rqst.Description,
                                                             DateOnly.FromDateTime(st),
                                                             TimeOnly.FromDateTime(st),
                                                             rqst.Duration,
                                                             rqst.Duration2,
                                                             rqst.TimeZone);

                // A RoomId of 0 leaves the existing reservations alone. Any other value cancels
                // the visit's current reservation before booking the new room, so the visit does
                // not end up with two reservations.
                if (rqst.RoomId != 0)
                {
                    await _resMgr.Cancel(db, id);
                    _resMgr.MakeReservation(db, rqst.RoomId, id);
                    var room = await _roomMgr.GetRoomAsync(db, rqst.RoomId);
                    roomName = room.Name;
                }

                // Marks the whole visit as modified and saves it, then completes the scope. The
                // task scheduling after this point is not part of the transaction.
                db.Visits.Update(visit);
                await db.SaveChangesAsync();
                scope.Complete();

                // Check-in opens one hour before the visit starts, but never earlier than one
                // minute from now. Example: at 09:00 with LocalStartTime 12:00, the one-hour mark
                // 11:00 is later than 09:01, so the job runs at 11:00 in the visit's time zone.
                // With a 09:30 start, 08:30 is earlier than 09:01, so the job runs at 09:01 in the
                // server's local zone.
                var tz = TimeZoneInfo.Local;
                var checkinTime = DateTime.Now.AddMinutes(1);

                if (checkinTime < visit.LocalStartTime.AddHours(-1))
                {
                    checkinTime = visit.LocalStartTime.AddHours(-1);
                    tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone);
                }

                // Removes any jobs scheduled earlier for this visit, so the two Schedule calls
                // below replace them instead of adding a second pair.
                _taskManager.Cancel($"{session.TenantId}::visit::checkin::{visit.Id}");
                _taskManager.Cancel($"{session.TenantId}::visit::checkout::{visit.Id}");

                // Schedules the check-in job with all days selected and a zero time span. The job
                // runs the preprocessing check-in action.
                _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkin::{visit.Id}",
                    tz,
                    DayOfWeekMultiSelection.All,
                    checkinTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckIn());

                // The checkout job always uses the visit's own time zone and fires at
                // LocalAutoCheckOutTime, whatever zone the check-in job chose.
                _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkout::{visit.Id}",
                    SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone),
                    DayOfWeekMultiSelection.All,
                    visit.LocalAutoCheckOutTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckOut());
            }

            return Ok(new { Success = true });
        }

        /// <summary>
        /// Validation runs in this order: null body, model state, the room/APG rule, then hosts and
        /// attendees without an email. Only after that are the partition permissions checked. The
        /// visit is stored in a transaction, and approval and emails happen after the commit.
        /// </summary>
        [HttpPost("/api/Visits")]
        public async Task<IActionResult> CreateVisit([FromBody] VisitRequest rqst, CancellationToken ct = default)
        {
            var errors = new List<ValidationResult>();
            var roomName = "";

            if (rqst is null)
                return await ReturnValidationError("Invalid parameter, please check your input");

            ActionResult? invalidModel = null;
            if (!ValidateModelState(out invalidModel)) return invalidModel!;

            // A room and APGs are mutually exclusive. A room with any APG gives CoexistenceAPG,
            // and no room with no APGs gives APGIsRequired. Both errors are keyed to "APG".
            if (rqst.IsRoomSelected)
            {
                if (rqst.APGs.Any())
                    errors.Add(new ValidationResult(VisitManagement.CoexistenceAPG, new[] { "APG" }));
            }
            else if (!rqst.APGs.Any())
            {
                errors.Add(new ValidationResult(VisitManagement.APGIsRequired, new[] { "APG" }));
            }

            using var db = await GetDb();

            // Looks up every user in the union of hosts and attendees who has a null or empty
            // email, and builds one error per such user, keyed to "Email". ToList brings the rows
            // into memory first, so the string.Format runs on the client.
            var invalidEmails = db.Users
                                  .Where(u => rqst.Hosts.Union(rqst.Attendees).Contains(u.Id))
                                  .Where(u => string.IsNullOrEmpty(u.Email))
                                  .ToList()
                                  .Select(x => new ValidationResult(string.Format(Emails.InvalidEmail, x.Email, x.DisplayName, x.Id, ""), new[] { "Email" }))
                                  .ToArray();
            errors.AddRange(invalidEmails);

            // All collected errors are returned in one response, so the caller sees the APG and
            // email problems together.
            if (errors.Any())
                return await ReturnValidationError(null, errors.ToArray());

            var session = await GetAdminSession();
            Visit? visit = null;

            // Request_Visits on the chosen partition is the minimum. A requester without
            // Approve_Visits must give AdminEmail, because the approval request is mailed there
            // further down.
            if (!session.HasPermission(rqst.PartitionId, Permissions.Request_Visits))
            {
                return Forbid();
            }

            if (!session.HasPermission(rqst.PartitionId, Permissions.Approve_Visits)
                && string.IsNullOrEmpty(rqst.AdminEmail))
            {
                return await ReturnValidationError(VisitManagement.AdminApprovedIsRequired);
            }

            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
            }, TransactionScopeAsyncFlowOption.Enabled))
            {
                // Throwing here, inside the scope and before Complete, means nothing written in
                // this block is committed.
                if (DateTime.UtcNow > rqst.StartTime)
                    throw new ValidationException(VisitManagement.CannotPickPassedDate);

                // Same client-offset conversion as in UpdateVisit. For example, 14:00 with offset
                // 120 is stored as date and time 12:00.
                var st = DateTime.SpecifyKind(rqst.StartTime.AddMinutes(-rqst.ClientTimeZone), DateTimeKind.Unspecified);

                visit = new Visit(session.AdministratorId,
                                  rqst.PartitionId,
                                  rqst.Name,
                                  rqst.Description,
                                  DateOnly.FromDateTime(st),
                                  TimeOnly.FromDateTime(st),
                                  rqst.Duration,
                                  rqst.Duration2,
                                  rqst.TimeZone,
                                  rqst.CredentialType,
                                  rqst.Recurring,
                                  rqst.RoomId);
                // Attaches the creating administrator as the Creator navigation on the new entity.
                visit.Creator = await db.Administrators.FindAsync(session.AdministratorId);

                // The visit is saved first, so it has its stored key before attendees, hosts and
                // reservations are attached to it.
                db.Visits.Add(visit);
                await db.SaveChangesAsync();

                // A null RoomId counts as 0, meaning no room. When a room is given, its name is
                // kept for the invitation emails.
                var roomId = rqst.RoomId ?? 0;
                if (roomId != 0)
                {
                    var room = await db.Rooms.FindAsync(roomId);
                    roomName = room.Name;
                }

                // The last argument marks membership: false adds the ids as attendees, true adds
                // them as hosts.
                await _visitMgr.AddUserToVisitAsync(db, session.TenantId, visit, rqst.Attendees.ToArray(), false);
                await _visitMgr.AddUserToVisitAsync(db, session.TenantId, visit, rqst.Hosts.ToArray(), true);

                // Applies whichever of the two access sources validation allowed: each requested
                // APG, or a fresh room reservation after clearing any existing one on the visit.
                if (!rqst.IsRoomSelected)
                {
                    foreach (var apgId in rqst.APGs)
                    {
                        visit.AddAPG(apgId);
                    }
                }
                else
                {
                    visit.CancelReservation();
                    _resMgr.MakeReservation(db, rqst.RoomId.Value, visit);
                }

                // The second save stores members, APGs and the reservation. Complete then commits
                // both saves together.
                await db.SaveChangesAsync();
                scope.Complete();
            }

            // Runs after the transaction has committed. An approver's visit is approved at once,
            // scheduled, and announced to its members. Otherwise only an approval request goes to
            // AdminEmail and nothing is scheduled.
            if (session.HasPermission(rqst.PartitionId, Permissions.Approve_Visits))
            {
                await _visitMgr.ApproveVisitAsync(db, visit.Id);
                await db.SaveChangesAsync();

                // Same one-hour-before-start check-in rule as in UpdateVisit. Example: at 09:00, a
                // 12:00 start gives an 11:00 check-in in the visit's zone.
                var tz = TimeZoneInfo.Local;
                var checkinTime = DateTime.Now.AddMinutes(1);

                if (checkinTime < visit.LocalStartTime.AddHours(-1))
                {
                    checkinTime = visit.LocalStartTime.AddHours(-1);
                    tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone);
                }

                _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkin::{visit.Id}",
                    tz,
                    DayOfWeekMultiSelection.All,
                    checkinTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckIn());

                _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkout::{visit.Id}",
                    SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone),
                    DayOfWeekMultiSelection.All,
                    visit.LocalAutoCheckOutTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckOut());

                // Each attendee gets a credential first. The returned card and its isNew flag are
                // passed into that attendee's invitation email.
                foreach (var attendee in visit.Attendees)
                {
                    //create a credential
                    var (card, isNew) = await _visitMgr.AddUserCredential(db, attendee);
                    await _emailMgr.SendInvitationEmailToAttendee(session.TenantId, attendee, card, roomName, isNew);
                }

                // Hosts only get an invitation email in this path. No credential is created for
                // them here, unlike ApproveVisit.
                foreach (var host in visit.Hosts)
                {
                    await _emailMgr.SendInvitationEmailToHost(session.TenantId, host.User.Email, visit);
                }
            }
            else
            {
                await _emailMgr.SendApproveRequest(session.TenantId, rqst.AdminEmail, visit);
            }

            // Returns the database id of the new visit.
            return Ok(new GenericAddResponse()
            {
                Id = visit.Id
            });
        }
        #endregion

        /// <summary>
        /// Needs Remove_Visits, checked without a partition. DeleteVisitAsync returns the removed
        /// visit, and a null result throws InvalidOperationException instead of returning
        /// not-found.
        /// </summary>
        [HttpDelete("/api/Visits/{id}")]
        public async Task<IActionResult> RemoveVisit([FromRoute] int id)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.Remove_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();


            var visit = await _visitMgr.DeleteVisitAsync(db, id);

            if (visit is null) throw new InvalidOperationException();


            Room? room = null;

            // The room is loaded only for room-based visits, because its APGs are only needed when
            // the visit has none of its own.
            if (visit.IsRoomSelected)
                room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);

            // Uses the visit's own APG ids when it has at least one, and otherwise the reserved
            // room's APG ids. Example: a visit with APGs 4 and 7 yields 4 and 7, while a room
            // visit with no APGs yields the room's list. CheckIn, CheckOut and both forced
            // check-outs use the same choice.
            var apgCollection = visit.APGs.Count > 0 ? visit.APGs.Select(r => r.AccessPrivilegeGroupId) : room.APGs.Select(r => r.AccessPrivilegeId);


            // Every member loses the assignment for each APG in the collection. DeleteTempUser is
            // called once per APG for each attendee and host.
            foreach (var apgId in apgCollection)
            {
                foreach (var attendee in visit.Attendees)
                {
                    await _tempUserMgr.DeleteTempUser(session.TenantId, attendee.UserId);
                    await _visitMgr.DeleteUserAssignment(db, apgId, attendee.UserId);
                }

                foreach (var host in visit.Hosts)
                {
                    await _tempUserMgr.DeleteTempUser(session.TenantId, host.UserId);
                    await _visitMgr.DeleteUserAssignment(db, apgId, host.UserId);
                }
            }
            // Checks out all remaining members, then cancels both scheduled jobs using the same
            // key format they were created with. A single save then stores everything.
            await _visitMgr.CheckOutAll(db, session.TenantId, id);
            _taskManager.Cancel($"{session.TenantId}::visit::checkin::{visit.Id}");
            _taskManager.Cancel($"{session.TenantId}::visit::checkout::{visit.Id}");

            await db.SaveChangesAsync();

            // Responds with the deleted visit as a DTO.
            return Ok(visit.ToDTO(true));
        }
        /// <summary>
        /// Needs View_Visits with no partition check. The two manager arguments are pageNumber ×
        /// perPage and perPage, so the defaults of 1 and 10 pass 10 and 10. ToList materializes the
        /// rows while the context is still open. The return type admits only Ok or Forbid.
        /// </summary>
        [HttpGet("pending")]
        public async Task<Results<Ok<IEnumerable<VisitDTO>>, ForbidHttpResult>> GetPendingVisits([FromQuery] int pageNumber = 1, [FromQuery] int perPage = 10)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits))
            {
                return TypedResults.Forbid();
            }

            using var db = await GetDb();

            var pendings = _visitMgr.GetPendingVisitsAsync(db, pageNumber * perPage, perPage).ToList();

            var dto = pendings.Select(e => e.ToDTO(true));

            return TypedResults.Ok(dto);

        }

        /// <summary>
        /// ValidatePartitionSelection decides access for the request's partition under
        /// Approve_Visits. If it fails, the method falls through to Forbid at the end.
        /// </summary>
        [HttpPut("/api/Visits/approve")]
        public async Task<IActionResult> ApproveVisit([FromBody] RequestBase req)
        {
            var session = await GetAdminSession();


            using var db = await GetDb();
            {

                if (await ValidatePartitionSelection(null,
                    session,
                    new[] { req.PartitionId },
                    Permissions.Approve_Visits))
                {

                    // The approval is saved before the visit is read back, and the read uses the
                    // same Approve_Visits permission.
                    await _visitMgr.ApproveVisitAsync(db, req.VisitId);
                    await db.SaveChangesAsync();

                    var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Approve_Visits, false);

                    var roomName = "";


                    // The room name is only looked up for room-based visits. Otherwise the
                    // invitation emails get an empty string.
                    if (visit.IsRoomSelected)
                    {
                        var room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);
                        roomName = room.Name;


                    }


                    // Same rule as at creation: check-in one hour before LocalStartTime, or one
                    // minute from now if that hour has already arrived. No earlier jobs are
                    // cancelled before scheduling here.
                    var tz = TimeZoneInfo.Local;
                    var checkinTime = DateTime.Now.AddMinutes(1);

                    if (checkinTime < visit.LocalStartTime.AddHours(-1))
                    {
                        checkinTime = visit.LocalStartTime.AddHours(-1);
                        tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone);
                    }


                    _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkin::{visit.Id}",
                    tz,
                    DayOfWeekMultiSelection.All,
                    checkinTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckIn());

                    _taskManager.Schedule(
                    $"{session.TenantId}::visit::checkout::{visit.Id}",
                    SystemTimeZoneHelper.FindTimeZoneByStandardName(visit.TimeZone),
                    DayOfWeekMultiSelection.All,
                    visit.LocalAutoCheckOutTime,
                    TimeSpan.Zero,
                    TaskType.System,
                    _preProcess.HandleCheckOut());


                    // Each attendee gets a credential, and the card and isNew flag go into that
                    // attendee's invitation.
                    foreach (var attendee in visit.Attendees)
                    {
                        //create a credential
                        var (card, isNew) = await _visitMgr.AddUserCredential(db, attendee);

                        await _emailMgr.SendInvitationEmailToAttendee(session.TenantId, attendee, card, roomName, isNew);

                    }

                    // Unlike in CreateVisit, hosts also get a credential here before their
                    // invitation email.
                    foreach (var host in visit.Hosts)
                    {
                        await _visitMgr.AddUserCredential(db, host);
                        await _emailMgr.SendInvitationEmailToHost(session.TenantId, host.User.Email, visit);
                    }


                    // Tells the visit creator the new status, using the enum name "Approved" as
                    // text.
                    await _emailMgr.VisitStatusChangedNotification(session.TenantId, visit.Creator.EmailAddress, visit.Name, VisitStatus.Approved.ToString());


                    return Ok(visit.ToDTO(true));
                }
            }
            return Forbid();

        }
        /// <summary>
        /// Same partition check as ApproveVisit. The rejection is saved, then the visit is read
        /// back so the creator's email and the visit name are available for the "Denied" notice.
        /// </summary>
        [HttpPut("/api/Visits/reject")]
        public async Task<IActionResult> RejectVisit([FromBody] RequestBase req)
        {

            var session = await GetAdminSession();

            if (await ValidatePartitionSelection(null,
                    session,
                    new[] { req.PartitionId },
                    Permissions.Approve_Visits))
            {
                using var db = await GetDb();

                await _visitMgr.RejectVisitAsync(db, req.VisitId);

                await db.SaveChangesAsync();

                var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Approve_Visits, false);

                await _emailMgr.VisitStatusChangedNotification(session.TenantId, visit.Creator.EmailAddress, visit.Name, VisitStatus.Denied.ToString());
                return Ok(visit.ToDTO(true));
            }

            return Forbid();

        }



        /// <summary>
        /// Lists attendees of a visit, optionally filtered, paged and ordered by FirstName by
        /// default. The selected and unselected variants below differ only in the manager query
        /// they start from.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/attendees")]
        public async Task<IActionResult> AvailableAttendees(int visitId,
                            [FromQuery] GenericPagedRequest<Attendee> request,
                            CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                        Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();
            var query = _visitMgr.GetAttendeesAsync(db, visitId);
            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                        DefaultOrdering<Attendee>.Property("FirstName"));

            return Ok(response);
        }

        /// <summary>
        /// Same shape as AvailableAttendees, but starts from the manager's selected-attendee query
        /// for the visit.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/attendees/selected")]
        public async Task<IActionResult> SelectedAttendees([FromRoute] int visitId,
                                                           [FromQuery] GenericPagedRequest<Attendee> request,
                                                           CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                        Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();
            var query = _visitMgr.GetSelectedAttendeesAsync(db, visitId);

            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                        DefaultOrdering<Attendee>.Property("FirstName"));

            return Ok(response);
        }

        /// <summary>
        /// Same shape as AvailableAttendees, but starts from the manager's unselected-attendee
        /// query for the visit.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/attendees/unselected")]
        public async Task<IActionResult> UnSelectedAttendees([FromRoute] int visitId,
                                                    [FromQuery] GenericPagedRequest<Attendee> request,
                                                    CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                        Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();
            var query = _visitMgr.GetUnselectedAttendeesAsync(db, visitId);
            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                        DefaultOrdering<Attendee>.Property("FirstName"));

            return Ok(response);
        }
        #region Host

        /// <summary>
        /// Host counterpart of AvailableAttendees. Here the database context is opened before the
        /// permission check.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/hosts")]
        public async Task<IActionResult> AvailableHosts(int visitId,
                                                        [FromQuery] GenericPagedRequest<Host> request,
                                                        CancellationToken ct = default
                                                        )
        {

            using var db = await GetDb();

            var session = await GetAdminSession();

            if (!session.HasPermission(Permissions.View_Visits,
                Permissions.Edit_Visits))
            {
                return Forbid();
            }
            var query = _visitMgr.GetHostsAsync(db, visitId);

            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                        DefaultOrdering<Host>.Property("FirstName"));

            return Ok(response);

        }


        /// <summary>
        /// Host counterpart of SelectedAttendees, paged and ordered by FirstName by default.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/hosts/selected")]
        public async Task<IActionResult> SelectedHosts([FromRoute] int visitId,
                                                        [FromQuery] GenericPagedRequest<Host> request,
                                                        CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                       Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();
            var query = _visitMgr.GetSelectedHostsAsync(db, visitId);
            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                  DefaultOrdering<Host>.Property("FirstName"));

            return Ok(response);

        }


        /// <summary>
        /// Host counterpart of UnSelectedAttendees, paged and ordered by FirstName by default.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/hosts/unselected")]
        public async Task<IActionResult> UnSelectedHosts([FromRoute] int visitId,
                                                         [FromQuery] GenericPagedRequest<Host> request,
                                                         CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                        Permissions.Edit_Visits))
            {
                return Forbid();
            }
            using var db = await GetDb();

            var query = _visitMgr.GetUnselectedHostsAsync(db, visitId);
            if (!string.IsNullOrEmpty(request.Filter))
            {
                query = query.OptionalFilter(request.Filter);
            }
            var response = await DefaultPagedResponse(query, request, ct,
                        DefaultOrdering<Host>.Property("FirstName"));
            return Ok(response);

        }

        #endregion


        /// <summary>
        /// Reads the visit-to-APG join rows for this visit and projects each to its group.
        /// Filtering and paging still run in the database, ordered by Name by default.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/APG/selected")]
        public async Task<IActionResult> SelectedAPG(
                [FromRoute] int visitId,
                [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request,
                CancellationToken ct = default)
        {

            var session = await GetAdminSession();

            if (!session.HasPermission(Permissions.View_Visits,
                Permissions.Edit_Visits))
            {
                return Forbid();
            }
            using var db = await GetDb();

            IQueryable<AccessPrivilegeGroup> query = db.VisitAPGs
                                    .Where(x => x.VisitId == visitId)
                                    .Select(x => x.AccessPrivilegeGroup);

            if (!string.IsNullOrEmpty(request.Filter))
                query = query.OptionalFilter(request.Filter);

            var response = await DefaultPagedResponse(query,
                                                      request,
                                                      ct,
                                                      DefaultOrdering<AccessPrivilegeGroup>.Property("Name"));

            return Ok(response);

        }


        /// <summary>
        /// Returns the groups that could still be added. They must not be soft-deleted, must not
        /// already be on the visit, and must be in the visit's partition. Example: if the partition
        /// has A, B and C and the visit holds B, the result is A and C.
        /// </summary>
        [HttpGet("/api/Visits/{visitId}/APG/unselected")]
        public async Task<IActionResult> UnselectedAPG(
                [FromRoute] int visitId,
                [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request,
                CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.View_Visits,
                                       Permissions.Edit_Visits))
            {
                return Forbid();
            }

            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, visitId, Permissions.View_Visits);
            var selected = visit.APGs.Select(a => a.AccessPrivilegeGroup);

            var unselected = db.AccessPrivilegeGroups
                                   .FilterSoftDeleted()
                                   .Where(x => !selected.Contains(x)
                                            && x.PartitionId == visit.PartitionId);
            if (!string.IsNullOrEmpty(request.Filter))
                unselected = unselected.OptionalFilter(request.Filter);

            var response = await DefaultPagedResponse(unselected,
                                                       request,
                                                       ct,
                                                       DefaultOrdering<AccessPrivilegeGroup>.Property("Name"));

            return Ok(response);

        }


        /// <summary>
        /// Checks run in this order: visit exists, visit has not started, more than one attendee
        /// remains, visit is approved, partition access under Edit_Visits. The visit is loaded with
        /// tracking on, so the removal below is saved.
        /// </summary>
        [HttpDelete("/api/Visits/attendee/remove")]
        public async Task<IActionResult> RemoveAttendee([FromBody] RemoveAttendeeRequest req)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);

            if (visit is null) return ReturnNotFoundError(nameof(RemoveAttendeeRequest.VisitId), req.VisitId);

            if (visit.UtcStartTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.VisitHasStarted);
            }

            // Removing the last attendee is refused, because a visit must keep at least one.
            if (visit.Attendees.Count == 1)
            {
                return await ReturnValidationError(VisitManagement.AttendeeIsRequired);
            }

            if (!(visit.Status == VisitStatus.Approved))
            {
                return await ReturnValidationError(VisitManagement.NotApprovedVisit);
            }

            if (await ValidatePartitionSelection(null,
                                            session,
                                            new[] { req.PartitionId },
                                            Permissions.Edit_Visits))
            {

                // The cancellation email is sent before RemoveAttendee, while the attendee entry
                // is still on the visit.
                var attendee = visit.GetAttendee(req.UserId);
                await _emailMgr.SnedVisitCancellationEmailToAttendee(session.TenantId, attendee);

                visit.RemoveAttendee(req.UserId);
                await db.SaveChangesAsync();

                return Ok(new GenericDeleteResponse(req.UserId));
            }

            return Forbid();

        }
        /// <summary>
        /// Needs Edit_Visits without a partition check. Attendees can still be added after the
        /// start, as long as the visit has not ended and is approved.
        /// </summary>
        [HttpPost("/api/Visits/attendee/add")]
        public async Task<IActionResult> AddAttendee([FromBody] AddAttendeeRequest req)
        {

            var session = await GetAdminSession();
            using var db = await GetDb();

            if (!session.HasPermission(Permissions.Edit_Visits))
            {
                return Forbid();
            }

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);

            if (visit is null) return ReturnNotFoundError(nameof(AddAttendeeRequest.VisitId), req.VisitId);

            if (visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.ExpiredVisit);
            }

            if (!(visit.Status == VisitStatus.Approved))
            {
                return await ReturnValidationError(VisitManagement.NotApprovedVisit);
            }
            var roomName = "";

            // Adds the user as an attendee (isHost false). The User navigation is then loaded
            // explicitly, so the credential and email steps can read the user's details.
            await _visitMgr.AddUserToVisitAsync(db, session.TenantId, visit, new[] { req.UserId }, false);

            var attendee = visit.GetAttendee(req.UserId);
            attendee.User = db.Users.Where(u => u.Id == req.UserId).SingleOrDefault()!;

            if (visit.IsRoomSelected)
            {
                var room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);
                roomName = room.Name;
            }

            // The credential is created and the invitation sent before SaveChangesAsync, so the
            // email goes out even if the save then fails.
            var (card, isNew) = await _visitMgr.AddUserCredential(db, attendee);

            await _emailMgr.SendInvitationEmailToAttendee(session.TenantId, attendee, card, roomName, isNew);
            await db.SaveChangesAsync();
            return Ok(new GenericAddResponse()
            {
                Id = req.UserId
            });
        }

        /// <summary>
        /// Re-sends an attendee's invitation for an approved visit that has not ended.
        /// AddUserCredential is called again, and its isNew flag tells the email whether the card
        /// was just created.
        /// </summary>
        [HttpPost("/api/Visits/resendInvitation")]
        public async Task<IActionResult> ResendInvitationEmail([FromBody] ResendInvitation rqst)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, rqst.VisitId, Permissions.View_Visits);

            if (visit is null) return ReturnNotFoundError(nameof(ResendInvitation.VisitId), rqst.VisitId);

            if (visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.ExpiredVisit);
            }

            if (!(visit.Status == VisitStatus.Approved))
            {
                return await ReturnValidationError(VisitManagement.NotApprovedVisit);
            }
            var roomName = "";

            if (visit.IsRoomSelected)
            {
                var room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);
                roomName = room.Name;
            }

            var attendee = visit.GetAttendee(rqst.UserId);
            var (card, isNew) = (await _visitMgr.AddUserCredential(db, attendee))!;

            await _emailMgr.SendInvitationEmailToAttendee(session.TenantId, attendee, card, roomName, isNew);
            return Ok(new GenericAddResponse()
            {
                Id = rqst.UserId,
                Message = VisitManagement.SendInviataionSuccess
            });
        }



        /// <summary>
        /// A host can be removed until the visit ends, unlike attendees, who are locked at the
        /// start. The last remaining host cannot be removed. The visit must be approved and the
        /// partition check must pass.
        /// </summary>
        [HttpDelete("/api/Visits/host/remove")]
        public async Task<IActionResult> RemoveHost([FromBody] RemoveHostRequest req)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);
            if (visit is null) return ReturnNotFoundError(nameof(RemoveAttendeeRequest.VisitId), req.VisitId);

            if (visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.ExpiredVisit);
            }

            if (visit.Hosts.Count == 1)
            {
                return await ReturnValidationError(VisitManagement.HostIsRequired);
            }

            if (!(visit.Status == VisitStatus.Approved))
            {
                return await ReturnValidationError(VisitManagement.NotApprovedVisit);
            }

            if (await ValidatePartitionSelection(null, session, new[] { req.PartitionId }, Permissions.Edit_Visits))
            {
                // The host is read and emailed before RemoveHost takes them off the visit. The
                // change is then saved through the tracked visit.
                var host = visit.GetHost(req.UserId);
                await _emailMgr.SendVisitCancellationEmailToHost(session.TenantId, host.User.Email, visit);
                visit.RemoveHost(req.UserId);
                await db.SaveChangesAsync();

                return Ok(new GenericDeleteResponse(req.UserId));
            }
            return Forbid();
        }

        /// <summary>
        /// Refused once the visit has started or ended, or when it is not approved. A temporary
        /// user is refused as a host. Otherwise the user is added with isHost true, gets a
        /// credential and an invitation, and the changes are saved.
        /// </summary>
        [HttpPost("/api/Visits/host/add")]
        public async Task<IActionResult> AddHost([FromBody] AddHostRequest req)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);
            if (visit is null) return ReturnNotFoundError(nameof(RemoveAttendeeRequest.VisitId), req.VisitId);

            if (visit.UtcStartTime <= DateTime.UtcNow || visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.VisitHasStarted);
            }

            if (!(visit.Status == VisitStatus.Approved))
            {
                return await ReturnValidationError(VisitManagement.NotApprovedVisit);
            }

            var user = await _userMgr.GetUserById(session.TenantId, req.UserId);

            if (user.IsTemporary)
            {
                return await ReturnValidationError(VisitManagement.TempUserCannotBeHost);
            }

            if (await ValidatePartitionSelection(null, session, new[] { req.PartitionId }, Permissions.Edit_Visits))
            {

                await _visitMgr.AddUserToVisitAsync(db, session.TenantId, visit, new[] { req.UserId }, isHost: true);

                var host = visit.GetHost(req.UserId);
                // Loads the User navigation, because the email below reads host.User.Email.
                host.User = db.Users.Where(u => u.Id == req.UserId).SingleOrDefault()!;

                await _visitMgr.AddUserCredential(db, host);
                await _emailMgr.SendInvitationEmailToHost(session.TenantId, host.User.Email, visit);
                await db.SaveChangesAsync();
                return Ok(new GenericAddResponse()
                {
                    Id = req.UserId
                });
            }

            return Forbid();
        }



        /// <summary>
        /// Refused once the visit has started. The last APG cannot be removed, since a visit with
        /// no APGs would have no access source unless it has a room. There is no approval check
        /// here.
        /// </summary>
        [HttpDelete("/api/Visits/apg/remove")]
        public async Task<IActionResult> RemoveAPG([FromBody] RemoveAPGRequest req)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);

            if (visit is null) return ReturnNotFoundError(nameof(RemoveAPGRequest.VisitId), req.VisitId);

            if (visit.UtcStartTime <= DateTime.UtcNow || visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.VisitHasStarted);
            }

            if (visit.APGs.Count == 1)
            {
                return await ReturnValidationError(VisitManagement.APGIsRequired);
            }

            if (await ValidatePartitionSelection(null, session, new[] { req.PartitionId }, Permissions.Edit_Visits))
            {

                visit.RemoveAPG(req.APGId);
                await db.SaveChangesAsync();
                return Ok(new { Success = true });
            }
            return Forbid();
        }


        /// <summary>
        /// Refused once the visit has started. After the partition check, the APG is added to the
        /// tracked visit and saved.
        /// </summary>
        [HttpPost("/api/Visits/apg/add")]
        public async Task<IActionResult> AddAPG([FromBody] AddAPGRequest req)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, req.VisitId, Permissions.Edit_Visits, true);

            if (visit is null) return ReturnNotFoundError(nameof(RemoveAPGRequest.VisitId), req.VisitId);

            if (visit.UtcStartTime <= DateTime.UtcNow || visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.VisitHasStarted);
            }


            if (await ValidatePartitionSelection(null, session, new[] { req.PartitionId }, Permissions.Edit_Visits))
            {
                visit.AddAPG(req.APGId);
                await db.SaveChangesAsync();
                return Ok(new GenericAddResponse()
                {
                    Id = req.APGId
                });
            }
            return Forbid();

        }

        /// <summary>
        /// Used by the lobby without a session. Looks up the visit by check-in key and refuses it
        /// if it has ended. Otherwise it returns the visit and the matching attendee.
        /// </summary>
        [HttpGet("/api/Visits/checkin/{key}")]
        public async Task<IActionResult> GetVisitByCheckInKey(string key)
        {
            var visit = await _visitMgr.GetVisitByKeyAsync(key);

            if (visit is null) return ReturnNotFoundError(nameof(key), key);
            if (visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.ExpiredVisit);
            }

            // Check-in opens one hour before the start. Example: with a 10:00 UTC start, a call at
            // 08:30 UTC fails with a message showing LocalStartTime minus one hour, while 09:15
            // UTC passes.
            if (visit.UtcStartTime.AddHours(-1) > DateTime.UtcNow)
            {
                return await ReturnValidationError(string.Format(VisitManagement.CheckinStartFrom, visit.LocalStartTime.AddHours(-1)));
            }

            var attendee = visit.Attendees.Where(a => a.CheckInKey == key).SingleOrDefault();

            // Clears the attendee's back-reference, so the serialized attendee does not carry the
            // visit again inside the response.
            attendee!.Visit = null;

            return Ok(new { Visit = visit.ToDTO(true), Attendee = attendee });
        }

        /// <summary>
        /// Same lookup as the check-in key endpoint, but with no time-window checks and matching on
        /// CheckOutKey.
        /// </summary>
        [HttpGet("/api/Visits/checkout/{key}")]
        public async Task<IActionResult> GetVisitByCheckOutKey(string key)
        {
            var visit = await _visitMgr.GetVisitByKeyAsync(key);

            if (visit is null) return ReturnNotFoundError(nameof(key), key);

            var attendee = visit.Attendees.Where(a => a.CheckOutKey == key).SingleOrDefault();
            attendee!.Visit = null;

            return Ok(new { Visit = visit.ToDTO(true), Attendee = attendee });
        }

        /// <summary>
        /// Cancels only the room reservation for the visit and saves. The scheduled check-in and
        /// check-out jobs are left in place.
        /// </summary>
        [HttpDelete("/api/Visits/schedule/{visitId}")]
        public async Task<IActionResult> Cancel([FromRoute] int visitId)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.Remove_Visits))
            {
                return Forbid();
            }
            using var db = await GetDb();


            await _resMgr.Cancel(db!, visitId);
            await db!.SaveChangesAsync();

            return Ok(new { });
        }


        #region Check in/out

        // do not add session validation
        // as Visit` lobby front end has no 
        // idea about tenantId, userId and authentication information
        [HttpPost("/api/Visits/checkin")]
        public async Task<IActionResult> CheckIn([FromBody] CheckInRequest request)
        {

            // Because there is no session, the tenant id and visit id both come from the parsed
            // check-in key. The visit is loaded with tracking on, so the attendee's CheckIn state
            // is saved below.
            var checkInKey = Key.Parse(request.CheckInKey);
            var visitId = checkInKey.VisitId;
            var tenantId = checkInKey.TenantId;

            using var db = await GetDb();
            var visit = await _visitMgr.GetVisitAsync(db, visitId, tracking: true);

            if (visit is null) return ReturnNotFoundError(nameof(visitId), visitId);

            if (visit.UtcEndTime <= DateTime.UtcNow)
            {
                return await ReturnValidationError(VisitManagement.ExpiredVisit);
            }

            // Same one-hour opening rule as GetVisitByCheckInKey. The message here is built from
            // the TimeOnly StartTime rather than LocalStartTime.
            if (visit.UtcStartTime.AddHours(-1) > DateTime.UtcNow)
            {
                return await ReturnValidationError(string.Format(VisitManagement.CheckinStartFrom, visit.StartTime.AddHours(-1)));
            }


            // Single throws InvalidOperationException if no attendee, or more than one, holds this
            // key.
            var attendee = visit.Attendees.Where(a => a.CheckInKey == request.CheckInKey).Single();

            // Only an attendee still in the NotYet state may check in, so a second scan returns
            // AlreadyCheckedIn.
            if (attendee.CheckInStatus != CheckInStatus.NotYet)
            {
                return await ReturnValidationError(VisitManagement.AlreadyCheckedIn);
            }
            //add access privilege just in time;

            Room? room = null;
            if (visit.IsRoomSelected)
                room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);


            // Access is granted only now, at check-in: one assignment per APG, using the visit's
            // APGs or else the room's.
            var apgCollection = visit.APGs.Count > 0 ? visit.APGs.Select(a => a.AccessPrivilegeGroupId) : room.APGs.Select(a => a.AccessPrivilegeId);
            foreach (var accessGroupId in apgCollection)
            {
                await _visitMgr.AddUserAssignmentAsync(db, accessGroupId, attendee.UserId, visit.Id);
            }

            attendee.CheckIn();

            foreach (var host in visit.Hosts)
            {
                await _emailMgr.SendCheckInSuccessEmailToHost(tenantId, attendee, host);
            }

            await _emailMgr.SendCheckInSuccessEmailToAttendee(tenantId, attendee);


            // A non-empty Body is forwarded from the attendee's email address to the visit
            // creator. If the user is missing or soft-deleted, the method returns not-found before
            // the SaveChangesAsync below runs.
            if (!string.IsNullOrEmpty(request.Body))
            {
                var user = await db.Users.AsNoTracking()
                    .FilterSoftDeleted()
                    .SingleOrDefaultAsync(u => u.Id == attendee.UserId);
                if (user is null) return ReturnNotFoundError("user", attendee.UserId);

                await _emailMgr.SendMessageToAdmin(tenantId, user.Email, visit.Creator.EmailAddress, request.Body);

            }
            await db.SaveChangesAsync();

            // The temp-user window is recorded after the save. It runs from UtcStartTime to
            // UtcAutoCheckOutTime.
            await _tempUserMgr.AddTempUser(tenantId, attendee.UserId, visit.UtcStartTime, visit.UtcAutoCheckOutTime);

            return Ok(new { Success = true, Message = VisitManagement.CheckinSuccess });
        }

        // do not add session validation
        // as Visit` lobby front end has no 
        // idea about tenantId, userId and authentication information
        [HttpPost("/api/Visits/checkout")]
        public async Task<IActionResult> CheckOut([FromBody] CheckOutRequest request)
        {
            // Rejects a null or empty key by throwing rather than returning a result. A non-empty
            // key is parsed for the tenant id and visit id.
            if (string.IsNullOrEmpty(request.CheckOutKey))
            {
                throw new ValidationErrorException(new ValidationResult(VisitManagement.InvalidCheckOutKey));
            }


            var key = Key.Parse(request.CheckOutKey);
            var tenantId = key.TenantId;
            var visitId = key.VisitId;

            // Declared with method scope before the context, so the context is disposed first and
            // the scope last. The scope commits only if Complete was reached inside the block.
            using var scope = new System.Transactions.TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
            }, TransactionScopeAsyncFlowOption.Enabled);

            using (var db = await GetDb())
            {
                var visit = await _visitMgr.GetVisitAsync(db, visitId);

                if (visit is null) return ReturnNotFoundError(nameof(visitId), visitId);

                // Single throws if the key matches zero or several attendees. The temp user is
                // deleted before the manager's CheckOut runs on the key.
                var attendee = visit.Attendees.Where(a => a.CheckOutKey == request.CheckOutKey).Single();
                await _tempUserMgr.DeleteTempUser(tenantId, attendee.UserId);
                await _visitMgr.CheckOut(db, tenantId, request.CheckOutKey);

                Room? room = null;
                if (visit.IsRoomSelected)
                    room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);


                // The same APG-or-room choice as at check-in. Each assignment granted at check-in
                // is removed again, and DeleteTempUser is repeated for each APG.
                var apgCollection = visit.APGs.Count > 0 ? visit.APGs.Select(e => e.AccessPrivilegeGroupId) : room.APGs.Select(e => e.AccessPrivilegeId);

                foreach (var apgId in apgCollection)
                {
                    await _tempUserMgr.DeleteTempUser(tenantId, attendee.UserId);
                    await _visitMgr.DeleteUserAssignment(db, apgId, attendee.UserId);

                }

                scope.Complete();
            }
            return Ok(new { Success = true, Message = VisitManagement.CheckoutSuccess });
        }

        /// <summary>
        /// As an [ApiController] action, the complex ForceCheckOout parameter binds from the body.
        /// The permission is Edit_Visits without a partition check. The visit is tracked, so the
        /// attendee's CheckOut state is saved.
        /// </summary>
        [HttpPut("/api/visits/checkout")]
        public async Task<IActionResult> ForceCheckOut(ForceCheckOout rqst)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.Edit_Visits))
            {
                return Forbid();
            }
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, rqst.VisitId, tracking: true);
            if (visit is null) return ReturnNotFoundError(nameof(ForceCheckOout.VisitId), rqst.VisitId);

            Room? room = null;
            if (visit.IsRoomSelected)
                room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);

            // Removes the user's assignment for each APG, from the visit or else from the room,
            // and deletes the temp user once per APG.
            var apgCollection = visit.APGs.Count > 0 ? visit.APGs.Select(a => a.AccessPrivilegeGroupId) : room.APGs.Select(a => a.AccessPrivilegeId);

            foreach (var apg in apgCollection)
            {
                await _tempUserMgr.DeleteTempUser(session.TenantId, rqst.UserId);
                await _visitMgr.DeleteUserAssignment(db, apg, rqst.UserId);
            }


            // SingleOrDefault returns null when the user is not an attendee of the visit. CheckOut
            // is then called on that result with the visit's Recurring flag.
            var attendee = visit.Attendees.Where(a => a.UserId == rqst.UserId).SingleOrDefault();

            attendee.CheckOut(visit.Recurring);

            await db.SaveChangesAsync();

            return Ok(new { Success = true, Message = VisitManagement.CheckoutSuccess });

        }

        /// <summary>
        /// Removes every attendee's and host's assignment for each APG, then checks everyone out
        /// and saves. Unlike RemoveVisit, the visit and its scheduled jobs are kept.
        /// </summary>
        [HttpPost("/api/Visits/{visitId}/checkout")]
        public async Task<IActionResult> ForceAllCheckOut([FromRoute] int visitId)
        {
            var session = await GetAdminSession();
            if (!session.HasPermission(Permissions.Edit_Visits))
            {
                return Forbid();
            }
            using var db = await GetDb();

            var visit = await _visitMgr.GetVisitAsync(db, visitId);
            if (visit is null) return ReturnNotFoundError(nameof(visitId), visitId);

            Room? room = null;
            if (visit.IsRoomSelected)
                room = await _roomMgr.GetRoomAsync(db, visit.ReservationRoomId.Value);

            var apgCollection = visit.APGs.Count > 0 ? visit.APGs.Select(a => a.AccessPrivilegeGroupId) : room.APGs.Select(a => a.AccessPrivilegeId);

            foreach (var apg in apgCollection)
            {
                foreach (var attendee in visit.Attendees)
                {
                    await _tempUserMgr.DeleteTempUser(session.TenantId, attendee.UserId);
                    await _visitMgr.DeleteUserAssignment(db, apg, attendee.UserId);
                }

                foreach (var host in visit.Hosts)
                {
                    await _tempUserMgr.DeleteTempUser(session.TenantId, host.UserId);
                    await _visitMgr.DeleteUserAssignment(db, apg, host.UserId);
                }
            }

            await _visitMgr.CheckOutAll(db, session.TenantId, visitId);
            await db.SaveChangesAsync();

            return Ok(new { Success = true, Message = VisitManagement.CheckoutSuccess });

        }
        #endregion

        /// <summary>
        /// Request body for CreateTempUser. The required fields use localized messages from the
        /// Validation resource, and the two names use display labels from InputInfo, so model-state
        /// errors come out localized.
        /// </summary>
        public class TempUserRequest
        {
            [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
            [Display(Name = "User_FirstName_Label", ResourceType = typeof(InputInfo))]
            public string FirstName { get; set; }

            [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
            [Display(Name = "User_LastName_Label", ResourceType = typeof(InputInfo))]
            public string LastName { get; set; }

            /// <summary>
            /// The email is required but its format is not checked by an attribute.
            /// </summary>
            [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
            public string Email { get; set; }

            public bool IsTemporary { get; set; }

            /// <summary>
            /// The single partition the new user is placed in, and the one checked for Add_Users.
            /// </summary>
            public int PartitionId { get; set; }
        }

        [HttpPost("/api/Visits/createTempUser")]
        public async Task<IActionResult> CreateTempUser([FromBody] TempUserRequest request)
        {
            ActionResult? invalidModel = null;
            // Model-state failures from the attributes on TempUserRequest are returned before any
            // session or database work.
            if (!ValidateModelState(out invalidModel)) return invalidModel!;

            var session = await GetAdminSession();
            if (!session.HasPermission(request.PartitionId, Permissions.Add_Users))
            {
                return Forbid();
            }

            using var db = await GetDb();

            // Creates the user in exactly one partition, with the IsTemporary flag taken from the
            // request.
            var result = await _userMgr.CreateUser(db, new AddUser
            {
                FirstName = request.FirstName,
                LastName = request.LastName,
                Email = request.Email,
                IsTemporary = request.IsTemporary,
                Partitions = new List<int> { request.PartitionId }
            });

            // The activity entry is recorded and saved before the result is checked.
            // _adminActivityFactory, _linkingManager and _privilegeCache are inherited from
            // SydeRo.
            await _adminActivityFactory.SaveLinked(db, result.User, ActivityType.Added);
            await db.SaveChangesAsync();

            // ValidationResult.Success is null, so this branch runs when CreateUser reported no
            // validation error.
            if (result.ValidationResult == ValidationResult.Success)
            {
                // Fires the linking trigger for a user being added, once for each partition the
                // new user belongs to.
                foreach (var partition in result.User.Partitions)
                {
                    await _linkingManager.TriggerDbUser(session.TenantId,
                                                        session,
                                                        db,
                                                        result.User.CustomerId,
                                                        partition.PartitionId,
                                                        result.User,
                                                        UserDbTriggers.Added,
                                                        null,
                                                        null);
                }

                // Runs InclusivePartitionAdd for the user's first partition under Add_Users, then
                // returns the new user's id.
                await db.InclusivePartitionAdd(session,
                                               _privilegeCache,
                                               Permissions.Add_Users,
                                               result.User.Partitions.First().PartitionId,
                                               result.User);

                return new OkObjectResult(new GenericAddResponse()
                {
                    Id = result.User.Id
                });
            }

            // On failure, returns the request together with the validation result that CreateUser
            // produced.
            return await ReturnValidationError(request, result.ValidationResult);
        }
    }
}
