/*
 * Exposes HTTP endpoints for rooms: paged listing, single lookup, create, property-based update,
 * delete, linking and unlinking access privilege groups, paged lists of a room's linked and
 * unlinked groups, and a search for free start times. Each action opens its own database context
 * through the base class and disposes it when the action returns. Each action hands the work to
 * the injected room, reservation or visit manager. Write actions commit with SaveChangesAsync only
 * after the manager call returns. The schedule action converts the caller's time to UTC, loads one
 * or two days of reservation bits, merges them shifted by the offset in quarter hours, and returns
 * the free start times.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.VisitManagement;
using ProtectorNet.VisitManagement.Requests;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.VisitManagementService;

/// <summary>
/// Handles Visitor Room operations.
/// </summary>
public class RoomService : SydeRo
{
    /// <summary>
    /// Room manager used by every action for lookup, permission-checked fetch, create, delete and
    /// group linking.
    /// </summary>
    private readonly RoomManager _roomMgr;
    /// <summary>
    /// Reservation manager used only by GetSchedule, to load the bit mask of one room for one date.
    /// </summary>
    private readonly ReservationManager _resMgr;
    /// <summary>
    /// Visit manager used only by GetSchedule when an existing visit is being edited.
    /// </summary>
    private readonly IVisitManager _visitMgr;

    /// <summary>
    /// Initialize a new instance.
    /// </summary>
    /// <param name="multiTenantConfigurationManager">The module configuration manager</param>
    /// <param name="dbLocator">The database locator.</param>
    /// <param name="linkingManager">The linking manager.</param>
    /// <param name="adminActivityFactory">The admin activity factory.</param>
    /// <param name="privilegeCache">The privilege cache.</param>
    /// <param name="roomMgr">The room manager.</param>
    /// <param name="resMgr">The reservation manager</param>
    /// <param name="visitMgr">The visit manager</param>
    public RoomService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
                              ILinkingManager linkingManager,
                              IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
                              RoomManager roomMgr, ReservationManager resMgr, IVisitManager visitMgr)
                        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        // The managers are shared across all actions, but each call receives the action's own
        // context, so no context outlives a request.
        this._roomMgr = roomMgr;
        this._resMgr = resMgr;
        this._visitMgr = visitMgr;
    }

    /// <summary>
    /// Gets paginated list of rooms under a partition.
    /// </summary>
    /// <param name="permission">Specify the required permission.</param>
    /// <param name="request">Pagination request.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>List of rooms in JSON format.</returns>
    /// <response code="200">OK</response>
    [HttpGet("/api/rooms")]
    [HttpGet("/api/rooms/ByPrivilege/{permission}")]
    public async Task<IActionResult> GetRoomsAsync([FromRoute] Permissions? permission,
                                                   [FromQuery] GetRoomsByPartitionId request,
                                                   CancellationToken ct = default)
    {
        using var db = await GetDb();

        // The /api/rooms route leaves permission null, and the ByPrivilege route fills it from the
        // path. Both values go straight to the manager together with the partition and filter. The
        // result is a query that is paged afterwards rather than loaded here.
        var query = _roomMgr.GetRoomsAsync(db, request.PartitionId, permission, request.Filter);

        var roomsPerPage = await DefaultPagedResponse(
            query, request, ct, new OrderByDefinition(OrderByDirection.Asc, "Name"));

        return Ok(roomsPerPage);
    }

    /// <summary>
    /// Gets one room by Id.
    /// </summary>
    /// <param name="id">The Id of the room to get.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>A room in JSON format.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.View_Rooms)]
    [HttpGet("/api/rooms/{id}")]
    public async Task<IActionResult> GetRoomAsync([FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();

        // A null result covers both a missing id and a room that this permission does not reach,
        // and both give the same not-found reply.
        var room = await _roomMgr.GetRoomAsync(db, id, Permissions.View_Rooms);
        if (room == null)
            return ReturnNotFoundError(nameof(id), id);

        return Ok(new GenericFindResponse<RoomDTO>(room.ToDTO()));
    }

    /// <summary>
    /// Creates a new room.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_Rooms)]
    [HttpPost("/api/rooms")]
    public async Task<IActionResult> CreateRoomAsync([FromBody] CreateRoomRequest req)
    {
        using var db = await GetDb();

        var room = await _roomMgr.CreateRoomAsync(db, req.Name, req.Description, req.PartitionId, req.APGs);

        // The DTO is built after the save, so any store-generated key on the new room is already
        // filled in.
        await db.SaveChangesAsync();

        return Ok(new GenericFindResponse<RoomDTO>(room.ToDTO()));
    }

    /// <summary>
    /// Updates an existing room
    /// </summary>
    /// <param name="id">The room id.</param>
    /// <param name="request">The request.</param>
    /// <returns>An update response</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_Rooms)]
    [HttpPut("/api/rooms/{id}")]
    public async Task<IActionResult> UpdateRoom(int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();

        // The room is fetched with Manage_Rooms, unlike the read actions, which pass
        // ViewRooms.
        var room = await _roomMgr.GetRoomAsync(db, id, Permissions.Manage_Rooms);

        if (room == null)
            return ReturnNotFoundError(nameof(id), id);

        // Copies the named properties from the request onto the tracked room and passes the
        // context to the binder.
        await ModelBinder.ModelBinder.Bind(room, request.Properties, db);

        // Update marks every property of the room as modified, so the save writes all columns, not
        // only the bound ones.
        db.Rooms.Update(room);

        // The count of affected rows is returned to the caller as-is and may be zero.
        var changes = await db.SaveChangesAsync();

        return Ok(new GenericUpdateResponse(id, changes));
    }

    /// <summary>
    /// Deletes a room.
    /// </summary>
    /// <param name="id">The id of the room to delete.</param> 
    /// <returns>A generic delete response.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_Rooms)]
    [HttpDelete("/api/rooms/{id}")]
    public async Task<IActionResult> DeleteRoom([FromRoute] int id)
    {
        using var db = await GetDb();

        await _roomMgr.DeleteRoom(db, id);

        await db.SaveChangesAsync();

        // The reply echoes the requested id and does not depend on the number of rows the save
        // affected.
        return Ok(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Assigns an Access Privilege Group to a room.
    /// </summary>
    /// <param name="id">Room Id.</param>
    /// <param name="APGId">Access Privilege Group Id.</param>
    /// <returns>A response to accessing the API.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_Rooms)]
    [HttpPut("/api/rooms/{id}/APG/{APGId}")]
    public async Task<IActionResult> AssignAPGAsync([FromRoute] int id, [FromRoute] int APGId)
    {
        using var db = await GetDb();

        await _roomMgr.AssignAPG(db, id, APGId);

        // The number of rows written is reported back, so a repeated link that changes nothing
        // shows up as zero.
        var changeCount = await db.SaveChangesAsync();

        return Ok(new GenericUpdateResponse(id, changeCount));
    }

    /// <summary>
    /// Unassigns an Access Privilege Group from a room
    /// </summary>
    /// <param name="id">Room Id.</param>
    /// <param name="APGId">Access Privilege Group Id.</param>
    /// <returns>A response to accessing the API.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_Rooms)]
    [HttpDelete("/api/rooms/{id}/APG/{APGId}")]
    public async Task<IActionResult> UnassignAPGAsync([FromRoute] int id, [FromRoute] int APGId)
    {
        using var db = await GetDb();

        await _roomMgr.UnassignAPG(db, id, APGId);

        await db.SaveChangesAsync();

        return Ok(new GenericDeleteResponse(id));
    }

    /// <summary>
    /// Gets assigned Access Privilege Groups
    /// </summary>
    /// <param name="id">Room Id.</param>
    /// <param name="request">Paginated request.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>Assigned Access Privilege Groups.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.View_Rooms)]
    [HttpGet("/api/rooms/{id}/assignedAPG")]
    public async Task<IActionResult> GetAssignedAPG([FromRoute] int id, [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request, CancellationToken ct = default)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();

        // This check makes a room outside the caller's reach answer not-found before any link rows
        // are queried.
        var room = await _roomMgr.GetRoomAsync(db, id, Permissions.View_Rooms);
        if (room == null)
            return ReturnNotFoundError(nameof(id), id);

        // The join rows of this room are projected to their groups, so paging and the Name
        // ordering apply to the group entities.
        var query = db.RoomAPGs.Where(r => r.RoomId == id).Include(r => r.AccessPrivilege).Select(r => r.AccessPrivilege);
        var apgPerPage = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, "Name"));

        return Ok(apgPerPage);
    }

    /// <summary>
    /// Gets unassigned Access Privilege Groups
    /// </summary>
    /// <param name="id">Room Id.</param>
    /// <param name="request">Paginated request.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>Unassigned Access Privilege Groups.</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.View_Rooms)]
    [HttpGet("/api/rooms/{id}/unassignedAPG")]
    public async Task<IActionResult> GetUnassignedAPG([FromRoute] int id, [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request, CancellationToken ct = default)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();

        var room = await _roomMgr.GetRoomAsync(db, id, Permissions.View_Rooms);
        if (room == null)
            return ReturnNotFoundError(nameof(id), id);

        var assigned = db.RoomAPGs.Where(r => r.RoomId == id).Include(r => r.AccessPrivilege).Select(r => r.AccessPrivilege);
        // Assigned stays an unexecuted query, so the "not contained" test is composed into the
        // same database query instead of loading the linked groups first.
        var apgs = db.AccessPrivilegeGroups.Where(c => !assigned.Contains(c));

        var apgsPerPage = await DefaultPagedResponse(apgs, request, ct, new OrderByDefinition(OrderByDirection.Asc, "Name"));

        return Ok(apgsPerPage);
    }

    /// <summary>
    /// Gets room's schedule
    /// </summary>
    /// <param name="roomId">Room Id.</param>
    /// <param name="startDateTime">Start datetime</param>
    /// <param name="duration">Duration in Minutes</param>
    /// <param name="clientTimeZone">The clientTimezone is input as a difference, in minutes, between UTC time and local time. </param>
    /// <param name="timeZone">The timezone matching the clientTimezone.</param>
    /// <param name="recurring">The instance recurrent option </param>
    /// <param name="visitId">The visit Id.</param>
    /// <returns>Returns a list of available schedules</returns>
    /// <response code="200">OK</response>
    [RequiresAccessToAnyPartition(Permissions.View_Rooms)]
    [HttpGet("/api/rooms/" + "{roomId}" + "/schedule")]
    public async Task<IActionResult> GetSchedule([FromRoute] int roomId, [FromQuery] DateTime startDateTime, [FromQuery] int duration, [FromQuery] int clientTimeZone, [FromQuery] string timeZone, 
                                                [FromQuery] Recurrence recurring, [FromQuery] int visitId)
    {
        var session = await GetAdminSession();
        using var db = await GetDb();
        var room = await this._roomMgr.GetRoomAsync(db, roomId, Permissions.View_Rooms);
        if (room == null)
            return ReturnNotFoundError(nameof(roomId), roomId);
           
        // An unknown zone id throws TimeZoneNotFoundException, and a missing timeZone query value
        // throws ArgumentNullException. Neither case reaches the not-found reply.
        var targetTimezone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);

        // The client offset is subtracted, so startDateTime 14:00 with clientTimeZone -60 becomes
        // 15:00. Setting the kind to Unspecified avoids the ArgumentException that
        // ConvertTimeToUtc throws when a Utc- or Local-kind value is paired with a different
        // source zone.
        var clientSideDateTime = DateTime.SpecifyKind(startDateTime.AddMinutes(-clientTimeZone), DateTimeKind.Unspecified);

        var utcDateTime = TimeZoneInfo.ConvertTimeToUtc(clientSideDateTime, targetTimezone);
        // When the zone is in daylight saving at startDateTime, the UTC value is moved one hour
        // later before the offset is taken.
        utcDateTime = targetTimezone.IsDaylightSavingTime(startDateTime) ? utcDateTime.AddHours(1) : utcDateTime;
        // The offset is local minus UTC. For example, in a zone at UTC+2 outside daylight saving,
        // a local time of 10:00 gives a UTC time of 08:00, so the offset is +120.
        var diffMinutes = (int)(clientSideDateTime - utcDateTime).TotalMinutes;

        var utcStartDate = DateOnly.FromDateTime(utcDateTime);
        var localStartDate = DateOnly.FromDateTime(clientSideDateTime);
        List<Reservation> reservations = new List<Reservation>();

        // find local timezone slot date
        if (diffMinutes < 0)
        {
            // A negative offset, such as -300, puts the local day partly into the next UTC day. So
            // the local day is loaded first and the following day second.
            reservations.Add(this._resMgr.GetReservation(db, roomId, localStartDate, recurring));
            reservations.Add(this._resMgr.GetReservation(db, roomId, localStartDate.AddDays(1), recurring));
        }
        // find utc timezone slot date
        else if (diffMinutes > 0)
        {
            // A positive offset, such as +120, puts the local day partly into the previous UTC
            // day. So the previous day is loaded first and the local day second.
            reservations.Add(this._resMgr.GetReservation(db, roomId, localStartDate.AddDays(-1), recurring));
            reservations.Add(this._resMgr.GetReservation(db, roomId, localStartDate, recurring));
        }
        else
        {
            // With a zero offset, local and UTC dates are equal and a single day is enough.
            reservations.Add(this._resMgr.GetReservation(db, roomId, utcStartDate, recurring));
        }

        var clientSideStartTime = TimeOnly.FromDateTime(clientSideDateTime);

        List<int> bookedSlotsNumber = new List<int>();
        // used when edit visit
        if (visitId > 0)
        {
            Visit? visit = await this._visitMgr.GetVisitAsync(db, visitId, Permissions.View_Rooms, false);
            if (visit == null)
                return ReturnNotFoundError(nameof(visitId), visitId);

            // The slot numbers of the visit being edited come from its stored local start and end
            // times of day.
            bookedSlotsNumber.AddRange(Reservation.TimeToSlotNumbers(TimeOnly.FromDateTime(visit.LocalStartTime), TimeOnly.FromDateTime(visit.LocalEndTime)));
        }

        List<Slot> slots = new List<Slot>();
        var bits = reservations[0].Bits;
        // With a single loaded day, the second operand is an all-clear mask, so the merge sees
        // nothing beyond that day.
        var nextbits = reservations.Count == 1 ? new UInt128() : reservations[1].Bits;
        // The shift is the offset in whole quarter hours using integer division. So +120 gives 8,
        // -300 gives -20, and +345 gives 23 because the remaining 0 minutes are dropped.
        var mergedBits = Reservation.MergeBits(bits, nextbits, diffMinutes / 15);

        // The merged mask is wrapped in an in-memory reservation for the local date. Nothing in
        // this action passes it to db.
        var temp = new Reservation(roomId, localStartDate, mergedBits);
        if(visitId > 0)
            temp.Off(bookedSlotsNumber.ToArray()); //turn booked slots off

        // TimeOnly.AddMinutes wraps past midnight, so a start of 23:00 with a duration of 120 ends
        // at 01:00.
        slots.AddRange(temp.GetNConsecutiveEmptySlots(4, clientSideStartTime, clientSideStartTime.AddMinutes(duration)));

        var result = new List<string>();
        foreach (var slot in slots)
        {
            if (!slot.IsOccupied)
            {
                // The admin session decides the format. With MilitaryTime, 24-hour "HH:mm" is
                // used; otherwise the short time pattern of the current culture is used.
                if (session.MilitaryTime)
                    result.Add(slot.Time.ToString("HH:mm"));
                else
                    result.Add(slot.Time.ToShortTimeString());
            }
        }

        return Ok(result);
    }
  
    /// <summary>
    /// Request model for rooms using the partition Id filter
    /// </summary>
    public class GetRoomsByPartitionId : GenericPagedRequest<Room>
    {
        /// <summary>
        /// This value is bound from the query string and is 0 when absent, and it is passed
        /// unchanged to the room manager's listing query.
        /// </summary>
        public int PartitionId { get; set; }
    }
}
