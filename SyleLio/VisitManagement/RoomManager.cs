/*
 * Serves room reads and edits for the signed-in user. Every lookup is first narrowed by
 * soft-delete and by the session's permissions, so a room or access privilege group the user may
 * not see is treated as absent. The session is built once per instance from the current request.
 * Each method works on the caller's database context and only stages changes, so the caller must
 * call SaveChanges. Creating and assigning require each access privilege group to share the room's
 * partition, and deleting only marks the room.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Visitor;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.VisitManagement;

public class RoomManager
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Built once in the constructor, and read by every permission filter below.
    /// </summary>
    private readonly WebServices.HCCustomSession _session;

    public RoomManager(IServiceScopeFactory serviceScopeFactory, IHttpContextAccessor httpContextAccessor, IPrivilegeCache privilegeCache)
    {
        _serviceScopeFactory = serviceScopeFactory;
        var httpContext = httpContextAccessor.HttpContext;
        // A session is built from claims only for an authenticated cookie or API key identity. A
        // missing HttpContext or any other scheme gives a not-authenticated session.
        _session = httpContext?.User?.Identity is not null && httpContext.User.Identity.IsAuthenticated && (httpContext?.User.Identity.AuthenticationType == "Cookies" || httpContext?.User.Identity.AuthenticationType == "apikey")
            ? WebServices.HCCustomSession.FromClaims(httpContext.User, httpContext.Request, privilegeCache)
            : WebServices.HCCustomSession.NotAuthenticated();
    }

    /// <summary>
    /// Returns a query that has not yet run, and the caller enumerates it. A null, zero or negative
    /// partitionId applies no partition filter. The permission filter receives AccessVisits and
    /// AccessRooms together with substitutePermission.
    /// </summary>
    public IQueryable<Room> GetRoomsAsync(MainDatabaseContext db, int? partitionId, Permissions? substitutePermission, string? filter = null)
    {
        var query = db.Rooms
            .FilterSoftDeleted()
            .AsQueryable();
        if (partitionId.HasValue && partitionId.Value > 0)
            query = query.Where(r => r.PartitionId == partitionId.Value);
        return PermissionQueryableHelpers.FilterActorByPermission(query, _session, Permissions.View_Rooms,
                    substitutePermission)
            .Include(r => r.Partition)
            .OptionalFilter(filter);
    }

    /// <summary>
    /// Permission filtering runs only when a permission is passed. A room that is missing, deleted
    /// or filtered out yields null. SingleOrDefaultAsync throws if more than one row matches.
    /// </summary>
    public Task<Room?> GetRoomAsync(MainDatabaseContext db, int roomId, Permissions? permission = null)
    {
        var query = db.Rooms
            .FilterSoftDeleted()
            .Where(x => x.Id == roomId);
        if (permission.HasValue)
            query = PermissionQueryableHelpers.FilterActorByPermission(query, _session, permission.Value);
        return query
            .Include(r => r.Partition)
            .Include(r => r.APGs)
            .ThenInclude(a => a.AccessPrivilege)
            .Include(r => r.Reservations)
            .ThenInclude(r => r.Visits)
            .SingleOrDefaultAsync();
    }

    public async Task<Room> CreateRoomAsync(MainDatabaseContext db, string name, string? description, int partitionId, List<int> APGIds)
    {
        // Errors are collected so that every problem is reported in one ValidationErrorException.
        List<ValidationResult> validationErrors = [];
        var partition = await db.Partitions.FilterSoftDeleted()
            .FilterPartitionByPermission(_session, Permissions.Manage_Rooms)
            .FirstOrDefaultAsync(e => e.Id == partitionId);
        // Groups the session may not edit are left out of apgs, so the loop below reports their
        // ids as invalid.
        var apgs = await db.AccessPrivilegeGroups.Where(a => APGIds.Contains(a.Id))
            .FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .ToListAsync();

        if (partition is null)
            validationErrors.Add(new ValidationResult($"Partition Id {partitionId} is not a valid Id"));

        if (!APGIds.Any())
            validationErrors.Add(new ValidationResult(Lang.VisitManagement.APGIsRequired, ["APG"]));

        // Distinct gives one error per id. For example, [3, 3, 7] with 7 hidden reports only "APG
        // Id 7".
        foreach (var APGId in APGIds.Distinct())
        {
            if (!apgs.Any(a => a.Id == APGId))
                validationErrors.Add(new ValidationResult($"APG Id {APGId} is not a valid Id"));
        }

        foreach (var apg in apgs)
        {
            // The mismatch check needs a resolved partition, so an invalid partition is not
            // reported a second time for every group.
            if (partition is not null && apg.PartitionId != partitionId)
                validationErrors.Add(new ValidationResult($"APG {apg.Name} is not in partition {partition.Name}"));
        }
        if (validationErrors.Count > 0)
            throw new ValidationErrorException(validationErrors.ToArray());

        Room room = new()
        {
            Name = name,
            Description = description,
            PartitionId = partitionId
        };
        // The room is tracked before it is linked. Each RoomAPG points at the Room object rather
        // than an Id, so the key is filled in when the changes are saved.
        db.Rooms.Add(room);
        foreach (var APGId in APGIds ?? Enumerable.Empty<int>())
        {
            room.AddAPG(new RoomAPG
            {
                Room = room,
                AccessPrivilegeId = APGId
            });
        }
        return room;
    }

    public async Task AssignAPG(MainDatabaseContext db, int roomId, int APGId)
    {
        List<ValidationResult> validationErrors = [];
        var room = await db.Rooms.FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .Where(r => r.Id == roomId)
            .Include(r => r.Partition)
            .SingleOrDefaultAsync();
        if (room is null)
            validationErrors.Add(new ValidationResult($"Room Id {roomId} is not a valid Id"));

        var apg = await db.AccessPrivilegeGroups.FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .FirstOrDefaultAsync(e => e.Id == APGId);
        if (apg is null)
            validationErrors.Add(new ValidationResult($"APG Id {APGId} is not a valid Id"));

        // A zero error count means both room and apg were found, which makes the property reads
        // below safe to run.
        if (validationErrors.Count == 0 && room.PartitionId != apg.PartitionId)
            validationErrors.Add(new ValidationResult($"APG {apg.Name} is not in partition {room.Partition.Name}"));

        if (validationErrors.Count > 0)
            throw new ValidationErrorException(validationErrors.ToArray());

        room.AddAPG(new RoomAPG
        {
            RoomId = roomId,
            AccessPrivilegeId = APGId
        });
    }

    public async Task UnassignAPG(MainDatabaseContext db, int roomId, int APGId)
    {
        List<ValidationResult> validationErrors = [];
        var room = await db.Rooms.FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .Where(r => r.Id == roomId)
            .Include(r => r.Partition)
            .SingleOrDefaultAsync();
        if (room is null)
            validationErrors.Add(new ValidationResult($"Room Id {roomId} is not a valid Id"));

        var apg = await db.AccessPrivilegeGroups.FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .FirstOrDefaultAsync(e => e.Id == APGId);
        if (apg is null)
            validationErrors.Add(new ValidationResult($"APG Id {APGId} is not a valid Id"));
        var roomAPG = await db.RoomAPGs.Where(r => r.RoomId == roomId && r.AccessPrivilegeId == APGId).SingleOrDefaultAsync();
        // A missing room, a missing group, or a missing link between them all end in
        // KeyNotFoundException.
        if (room is null || apg is null || roomAPG is null)
        {
            throw new KeyNotFoundException();
        }
        db.RoomAPGs.Remove(roomAPG);
    }

    public async Task<Room> DeleteRoom(MainDatabaseContext db, int id)
    {
        // Reservations and their visits are loaded here so the checks below run in memory.
        var room = await db.Rooms
            .FilterSoftDeleted()
            .FilterActorByPermission(_session, Permissions.Manage_Rooms)
            .Where(r => r.Id == id)
            .Include(r => r.APGs)
            .Include(r => r.Reservations)
            .ThenInclude(r => r.Visits)
            .SingleOrDefaultAsync() ?? throw new KeyNotFoundException();
        // This sequence is lazy and is evaluated only by the Any check below.
        var visits = room.Reservations!.SelectMany(r => r.Visits);

        // A reservation blocks deletion only when it has an occupied slot and a date after today's
        // UTC date. A visit blocks it when its start is later than the current UTC time. For
        // example, a reservation dated today with an occupied slot fails the first test, so only
        // its visits that have not yet started can block.
        if (room.Reservations!.Where(r => r.Slots!.Any(s => s.IsOccupied) && r.Date > DateOnly.FromDateTime(DateTime.UtcNow)).Any()
            || visits.Where(v => v.UtcStartTime > DateTime.UtcNow).Any())

        {
            throw new InvalidOperationException();
        }
        // The row is kept and only DeletedOn is stamped. The change takes effect when the caller
        // saves.
        room.DeletedOn = DateTime.UtcNow;
        return room;
    }
}
