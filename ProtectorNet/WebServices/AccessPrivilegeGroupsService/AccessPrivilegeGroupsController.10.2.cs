/*
 * Two GET endpoints list door readers for the access privilege group screens: one returns the
 * readers assigned to a given group, the other every eligible reader in a partition. Both start
 * from panels that are DoorPanel or SchlageGateway, flatten them to readers, keep only readers
 * with an inside or outside door, apply soft-delete and permission filters, and project to DTOs.
 * The query stays unexecuted until DefaultPagedResponse pages it with a default ascending sort on
 * Name. Each method loads the db and admin session first because the permission filters need the
 * session.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

public partial class AccessPrivilegeGroupsController
{

    #region GroupDetails

    [HttpGet("v1/All/ReadersForGroups/{id}")]
    public async Task<ActionResult<GenericPagedResponse<ReaderAssignmentInfo>>> ReadersForGroup(
        int id,
        [FromQuery] GenericPagedRequest<ReaderAssignmentInfo> request,
        CancellationToken ct)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // The group is looked up through the View_Access_Privilege_Groups permission filter, so a
        // group the session may not view yields null, just as a missing or soft-deleted one does.
        var accessGroup = await db.AccessPrivilegeGroups
                            .FilterSoftDeleted()
                            .FilterActorByPermission(
                                session,
                                permission:Permissions.View_Access_Privilege_Groups)
                            .FirstOrDefaultAsync(e => e.Id == id, ct);

        var engageLockAssignments = await db.APGEngageLockAssignments
                                    .FilterSoftDeleted()
                                    .Where(e => e.AccessPrivilegeGroupId == id)
                                    .ToListAsync();

        // Any of those null cases answers not-found, naming the id parameter.
        if (accessGroup == null)
            return ReturnNotFoundError(nameof(id), id);

        // Readers are limited to the group's partition and then expanded to their assignments for
        // this group, so TimeZoneId comes from each assignment. When a reader has both doors, the
        // inside door wins: inside "Lobby" and outside "Street" give ParentName "Lobby" and the
        // inside door's Id.
        var query = db.Panels
                    .FilterSoftDeleted()
                    .Where(
                        e => e is DoorPanel || e is SchlageGateway)
                    .SelectMany(
                        e => e.Readers)
                    .FilterDoorReaderByPermission(
                        session,
                        Permissions.DoorPanelView | Permissions.DoorStateModify)
                    .FilterSoftDeleted()
                    .Where(
                        e => e.ParentPanel.PartitionId == accessGroup.PartitionId && (e.InsideDoor != null || e.OutsideDoor != null))
                    .SelectMany(
                        e => e.AssignedToGroups)
                    .Where(
                        e => e.AccessPrivilegeGroupId == accessGroup.Id)
                    .Select(e => new ReaderAssignmentInfo
                    {
                        Id = e.ReaderId,
                        Name = e.Reader.Name,
                        TimeZoneId = e.UserTimeZoneId,
                        ParentName = e.Reader.InsideDoor != null ? e.Reader.InsideDoor.Name : e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.Name : null,
                        ParentPanelId = e.Reader.ParentPanelId,
                        DoorId = e.Reader.InsideDoor != null ? e.Reader.InsideDoor.Id : e.Reader.OutsideDoor != null ? e.Reader.OutsideDoor.Id : 0
                    });

        // Unlike ReaderList, request.Filter is not applied here through OptionalFilter before
        // paging.
        return Ok(await
                 DefaultPagedResponse(query, request, ct,
                 new OrderByDefinition(OrderByDirection.Asc, "Name")));
    }   
    #endregion

    /// <summary>
    /// partitionId has no route segment, so it binds from the query string; readers are listed
    /// whether or not any group uses them.
    /// </summary>
    [HttpGet("ReaderList")]
    public async Task<ActionResult<GenericPagedResponse<ReaderInfo>>> ReaderList(
        int partitionId,
        [FromQuery] GenericPagedRequest<ReaderInfo> request,
        CancellationToken ct)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var query = db.Panels
            .FilterSoftDeleted()
            .Where(
                e => e is DoorPanel || e is SchlageGateway)
            .SelectMany(
                e => e.Readers)
            .Where(e => e.ParentPanel.PartitionId == partitionId && (e.InsideDoor != null || e.OutsideDoor != null))
            .FilterDoorReaderByPermission(
                session,
                Permissions.DoorPanelView | Permissions.DoorStateModify)
            .FilterSoftDeleted()
            .Select(
                e => new ReaderInfo
                {
                    Name = e.Name,
                    Id = e.Id,
                    ParentPanelId = e.ParentPanelId,
                    ParentName = e.InsideDoor != null ? e.InsideDoor.Name : e.OutsideDoor != null ? e.OutsideDoor.Name : null,
                    DoorId = e.InsideDoor != null ? e.InsideDoor.Id : e.OutsideDoor != null ? e.OutsideDoor.Id : 0
                });
        
        // The filter runs on the projected ReaderInfo fields, after permission and partition
        // filtering.
        query = query.OptionalFilter(request.Filter);
        return Ok(await
            DefaultPagedResponse(
                query,
                request,
                ct,
                new OrderByDefinition(OrderByDirection.Asc, "Name")));
    }
}
