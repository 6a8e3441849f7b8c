/*
 * Edits a set of one-time runtime zones for doors in a single PUT request. The request's dates are
 * applied to each listed door: existing entries are rewritten when they match the request's Id or
 * group, and new entries are created otherwise. Entries sharing the request's group that were not
 * touched are then soft-deleted. A group id is kept only when more than one entry results, and
 * partition access is granted for newly created entries after saving.
 */
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService;

/// <summary>
/// Perform actions on one time runtime zones.
/// </summary>
public partial class OneTimeRunTimeZonesController : SydeRo
{
    [HttpPut("/api/OneTimeRunTimeZones/Doors")] 
    [RequiresAccessToAnyPartition(Permissions.Edit_Door_OneTimeRuns)]
    public async Task<ActionResult<GenericAddResponse>> Put([FromBody] EditDoorOTRTimeZones request)
    {
        // Per-door ceiling on non-deleted entries, counting the dates in this request.
        const uint MaxCountOtr = 32;
        if (ValidateModelState(out var validateResult) == false)
            return validateResult;

        // The context is disposed when the method returns, so every change below is tracked by
        // this one instance until the single save.
        using var db = await GetDb();

        var session = await GetAdminSession();

        if (request.Doors == null || request.Doors.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired));

        var toChange = new List<DoorOneTimeRunTimeZone>();
        var toAdd = new List<DoorOneTimeRunTimeZone>();
        // The request's GroupId wins if given; otherwise a fresh group is made only when several
        // dates or doors are involved. For example, one door with two dates gets a new Guid, while
        // one door with one date gets null and takes the single-entry update path.
        var groupId = request.GroupId ?? ((request.Dates.Count > 1 || request.Doors.Count > 1) ? Guid.NewGuid() : null);
        foreach (var doorEntry in request.Doors)
        {
            // The door must belong to the session's customer, to a non-deleted site, panel and
            // door the admin may see, and to a door panel. The site's partition is captured so
            // that new entries can inherit it.
            var doorInfo = await db.Sites
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Door_OneTimeRuns)
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .FilterSoftDeleted()
                .Distinct()
                .Where(a => a.Id == doorEntry.Id)
                .Select(c => new { door = c, partitionId = c.ParentPanel.Site.PartitionId})
                .FirstOrDefaultAsync();

            if (doorInfo is null)
                return await ReturnValidationError(request, new ValidationResult(Validation.FloorNotFound));

            var allExistingDates = await db.DoorOneTimeRunTimeZones.FilterSoftDeleted().Where(a => a.DoorId == doorInfo.door.Id).ToListAsync();
            // The entry being edited and the request's group members are left out of the count
            // because their dates are replaced. For
            // example, 30 existing entries, one of them request.Id, plus 3 requested dates gives
            // 29 + 3 = 32, which is not above 32 and so is allowed.
            var countExcludingCurrentOTR = allExistingDates.Count(a => a.Id != request.Id && (request.GroupId == null || a.GroupId != request.GroupId));

            var newDateCount = request.Dates.Count;
            if (countExcludingCurrentOTR + newDateCount > MaxCountOtr)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTRMaxCount, MaxCountOtr)));

            foreach (var otrDate in request.Dates)
            {
                // The comparison is inclusive, so an existing entry ending exactly when a new date
                // starts counts as overlapping. This unfiltered set is reused below to find a
                // group member to rewrite.
                var overlappingDates = allExistingDates.Where(a => a.StopTime >= otrDate.StartTime && a.StartTime <= otrDate.StopTime);
                var datesThatOverlap = overlappingDates;
                if (request.Id != null)
                {
                    datesThatOverlap = datesThatOverlap.Where(a => a.Id != request.Id);
                }
                
                if(request.GroupId != null)
                {
                    // Members of the request's own group are not conflicts, since they are
                    // rewritten or retired by this request.
                    datesThatOverlap = datesThatOverlap.Where(a => a.GroupId != request.GroupId);
                }

                if (datesThatOverlap.Any())
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTROverlap, datesThatOverlap.First().Name, doorInfo.door.Name)));
                }

                // Without a group, the request is treated as an edit of the single entry named by
                // request.Id on this door.
                if (groupId == null && request.Id != null && allExistingDates.Any(a => a.Id == request.Id))
                {
                    var doorToUpdate = db.DoorOneTimeRunTimeZones.FilterSoftDeleted().SingleOrDefault(a => a.Id == request.Id.Value && a.DoorId == doorInfo.door.Id);
                    doorToUpdate.Name = request.Name;
                    doorToUpdate.StartTime = otrDate.StartTime;
                    doorToUpdate.StopTime = otrDate.StopTime;
                    doorToUpdate.Description = request.Description;
                    doorToUpdate.TimeSpanState = request.Doors.Single(a => a.Id == doorInfo.door.Id).Mode;
                    db.DoorOneTimeRunTimeZones.Update(doorToUpdate);
                    toChange.Add(doorToUpdate);
                }
                else
                {
                    var doorToUpdate = db.DoorOneTimeRunTimeZones.FilterSoftDeleted().SingleOrDefault(a => a.Id == request.Id && a.DoorId == doorInfo.door.Id);
                    if(doorToUpdate is not null)
                    {
                        doorToUpdate.Name = request.Name;
                        doorToUpdate.StartTime = otrDate.StartTime;
                        doorToUpdate.StopTime = otrDate.StopTime;
                        doorToUpdate.Description = request.Description;
                        doorToUpdate.GroupId = groupId;
                        doorToUpdate.TimeSpanState = request.Doors.Single(a => a.Id == doorInfo.door.Id).Mode;
                        db.DoorOneTimeRunTimeZones.Update(doorToUpdate);
                        toChange.Add(doorToUpdate);
                        // After the first rewrite, later dates and doors no longer match by Id.
                        // They fall through to the group lookup or create new entries, so one
                        // existing entry is not overwritten repeatedly.
                        request.Id = null;
                    }
                    else
                    {
                        // Reuses an overlapping entry already in the same group instead of adding
                        // a duplicate. SingleOrDefault expects at most one such entry per date and
                        // door.
                        doorToUpdate = overlappingDates.Where(a => a.GroupId == request.GroupId).SingleOrDefault();
                        if (doorToUpdate is not null)
                        {
                            doorToUpdate.Name = request.Name;
                            doorToUpdate.StartTime = otrDate.StartTime;
                            doorToUpdate.StopTime = otrDate.StopTime;
                            doorToUpdate.Description = request.Description;
                            doorToUpdate.GroupId = request.GroupId;
                            doorToUpdate.TimeSpanState = request.Doors.Single(a => a.Id == doorInfo.door.Id).Mode;
                            db.DoorOneTimeRunTimeZones.Update(doorToUpdate);
                            toChange.Add(doorToUpdate);
                        }
                        else
                        {
                            var otrToAdd = new DoorOneTimeRunTimeZone()
                            {
                                Description = request.Description,
                                Door = doorInfo.door as Door,
                                Name = request.Name,
                                StartTime = otrDate.StartTime,
                                StopTime = otrDate.StopTime,
                                TimeSpanState = doorEntry.Mode,
                                PartitionId = doorInfo.partitionId,
                                GroupId = groupId,
                            };
                            toAdd.Add(otrToAdd);
                            db.DoorOneTimeRunTimeZones.Add(otrToAdd);
                            // Records admin activity for each new entry before the entry is saved.
                            _adminActivityFactory.Create(db, otrToAdd, ActivityType.AddedPermToTarget);
                        }
                    }
                }
            }
        }

        // Built as a query only and used inside the next filter, so that only group members on
        // doors this admin can reach are retired.
        var accessibleDoors = db.Sites
            .BindCustomer(session.CustomerId)
            .FilterSoftDeleted()
            .FilterActorByPermission(session, Permissions.Edit_Door_OneTimeRuns)
            .SelectMany(a => a.Panels)
            .FilterSoftDeleted()
            .Where(t => t is DoorPanel)
            .SelectMany(a => a.Doors);

        // Any member of the request's group that was not rewritten here is stale. Entries in
        // toChange were loaded through this same context, so Except removes them and they survive.
        var allWithSameGroups = db.DoorOneTimeRunTimeZones.FilterSoftDeleted()
            .Where(a => a.GroupId != null && a.GroupId == request.GroupId)
            .Where(a => accessibleDoors.Any(d => d.Id == a.DoorId))
            .ToList().Except(toChange);
        // Retired entries are soft-deleted by timestamp rather than removed from the table.
        foreach (var group in allWithSameGroups)
            group.DeletedOn = DateTime.UtcNow;

        // When the request leaves exactly one entry, whether updated or added, that entry is
        // ungrouped, because a group of one carries no meaning.
        if (toChange.Count == 1 && toAdd.Count == 0)
            toChange[0].GroupId = null;

        if (toChange.Count == 0 && toAdd.Count == 1)
            toAdd[0].GroupId = null;

        // All updates, additions and soft-deletes are committed together here.
        await db.SaveChangesAsync();

        // Partition access is granted only after saving, and only for newly created entries, using
        // the partition taken from each door's site.
        foreach (var otr in toAdd)
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Edit_Door_OneTimeRuns, otr.PartitionId, otr);

        return new OkObjectResult(new GenericUpdateResponse());
    }
}
