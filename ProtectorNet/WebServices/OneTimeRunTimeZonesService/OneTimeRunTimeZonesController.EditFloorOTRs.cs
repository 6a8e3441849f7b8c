/*
 * Edits the one-time run windows of elevator floors for one request, which carries a name, a
 * description, a list of date ranges and a list of floors with a mode for each. For each floor, it
 * looks the floor up within the session's customer and permissions. For each date, it checks the
 * window limit and conflicts, then updates the targeted window or adds a new one. Afterwards it
 * soft-deletes group members that were not touched, clears the group on a result of exactly one
 * window, saves once, and then registers partition access for each added window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    /// <summary>
    /// Any of the three named authentication schemes can authenticate the caller.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Edit_Floor_OneTimeRuns)]
        [HttpPut("/api/OneTimeRunTimeZones/Floors")]
        public async Task<ActionResult<GenericAddResponse>> Put([FromBody] EditFloorOTRTimeZones request)
        {
            if (!ValidateModelState(out var badResult))
                return badResult!;
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            if (request.Floors == null || request.Floors.Count == 0)
                return (await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired)))!;
            List<FloorOneTimeRunTimeZone> newOtrTimeZones = new();
            List<FloorOneTimeRunTimeZone> updatedOtrTimeZones = new();
            // The group id comes from the request when given. Otherwise a new one is made only
            // when the edit spans several windows, so 2 dates on 1 floor gets a new Guid while 1
            // date on 1 floor stays ungrouped.
            var groupId = request.GroupId != null ? request.GroupId.Value :
                request.Dates.Count > 1 || request.Floors.Count > 1 ? Guid.NewGuid()
                : (Guid?)null;
            foreach (var floorEntry in request.Floors)
            {
                // The query is scoped to the session's customer and view permission and skips
                // soft-deleted sites, panels, elevators and floors. It loads each floor's windows
                // eagerly, so the later limit and conflict checks run in memory, and it returns
                // the site's partition for new windows.
                var result = await db.Sites.Include("Panels.Elevators.Floors.OTRTimeZones")
                    .BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Edit_Floor_OneTimeRuns).SelectMany(a => a.Panels)
                    .FilterSoftDeleted().Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators).FilterSoftDeleted().SelectMany(a => a.Floors)
                    .FilterSoftDeleted().Distinct().Where(a => a.Id == floorEntry.Id).Select(c => new
                    {
                        floor = c,
                        partitionId = c.Parent.ParentPanel.Site.PartitionId
                    }).FirstOrDefaultAsync();
                // Nothing has been saved yet, so returning here drops any changes tracked for
                // earlier floors.
                if (result == null)
                    return (await ReturnValidationError(request, new ValidationResult(Validation.FloorNotFound)))!;
                var floor = result.floor;
                foreach (var date in request.Dates)
                {
                    const uint MAX_DATES = 32;
                    const uint maxDateUi = MAX_DATES * 2;
                    // Only non-deleted windows already on the floor count toward the limit, so a
                    // floor holding 32 rejects any further date. Members of the request's group
                    // count only once rewritten here, as the others are retired below.
                    if (floor.OTRTimeZones.Where(a => !a.Deleted && (request.GroupId == null || a.GroupId != request.GroupId || a.Id == 0 || updatedOtrTimeZones.Contains(a))).Count() >= MAX_DATES)
                        return (await ReturnValidationError(request, new ValidationResult(
                            string.Format(Validation.OTRMaxCount, maxDateUi))))!;
                    // The candidates are the floor's non-deleted windows that start at or after
                    // this date's start and end at or before its stop.
                    IEnumerable<FloorOneTimeRunTimeZone> otr = floor.OTRTimeZones!.Where(a =>
                        !a.Deleted &&
                        a.StopTime <= date.StopTime &&
                        date.StartTime <= a.StartTime);
                    IEnumerable<FloorOneTimeRunTimeZone> results = otr;
                    // Excluding the window being edited and the request's own group members keeps
                    // an edit from conflicting with itself.
                    if (request.Id != null)
                        results = results.Where(a => a.Id != request.Id.Value);
                    if (request.GroupId != null)
                        results = results.Where(a => a.GroupId != request.GroupId);
                    if (results.Any())
                        return (await ReturnValidationError(request, new ValidationResult(
                            string.Format(Validation.OTROverlap, results.First().Name, floor.Name))))!;
                    FloorOneTimeRunTimeZone? entity;
                    // Ungrouped requests edit exactly one existing window, found by its Id on this
                    // floor.
                    if (groupId == null && request.Id != null && floor.OTRTimeZones.Any(a => !a.Deleted && a.Id == request.Id))
                    {
                        entity = db.FloorOneTimeRunTimeZones.FilterSoftDeleted().SingleOrDefault(a =>
                            a.Id == request.Id.Value && a.FloorId == floor.Id);
                        entity!.Name = request.Name;
                        entity.StartTime = date.StartTime;
                        entity.StopTime = date.StopTime;
                        entity.Description = request.Description;
                        entity.TimeSpanState = request.Floors
                            .Where(a => a.Id == floorEntry.Id).Single().Mode;
                        db.FloorOneTimeRunTimeZones.Update(entity);
                        updatedOtrTimeZones.Add(entity);
                    }
                    else
                    {
                        // The Id condition sits inside the filter, so a request without an Id
                        // matches nothing and falls through to the later branches.
                        entity = db.FloorOneTimeRunTimeZones.FilterSoftDeleted().Where(a =>
                                request.Id != null && a.Id == request.Id.Value && a.FloorId == floor.Id)
                            .SingleOrDefault();
                        if (entity != null)
                        {
                            entity.Name = request.Name;
                            entity.StartTime = date.StartTime;
                            entity.StopTime = date.StopTime;
                            entity.Description = request.Description;
                            entity.GroupId = groupId;
                            entity.TimeSpanState = request.Floors
                                .Where(a => a.Id == floorEntry.Id).Single().Mode;
                            db.FloorOneTimeRunTimeZones.Update(entity);
                            updatedOtrTimeZones.Add(entity);
                            // The Id is cleared after its window is reused, so later dates and
                            // floors add new windows instead of rewriting the same row. For
                            // example, 3 dates with an Id update one window and add two.
                            request.Id = null;
                        }
                        else
                        {
                            // A second lookup for the requested Id searches this floor's candidate
                            // windows loaded above.
                            entity = otr.Where(a =>
                                request.Id != null && a.Id == request.Id.Value).SingleOrDefault();
                            if (entity != null)
                            {
                                entity.Name = request.Name;
                                entity.StartTime = date.StartTime;
                                entity.StopTime = date.StopTime;
                                entity.Description = request.Description;
                                entity.GroupId = request.GroupId;
                                entity.TimeSpanState = request.Floors
                                    .Where(a => a.Id == floorEntry.Id).Single().Mode;
                                db.FloorOneTimeRunTimeZones.Update(entity);
                                updatedOtrTimeZones.Add(entity);
                            }
                            else
                            {
                                // A new window takes the mode given for this floor entry and the
                                // partition of the floor's site.
                                var newEntity = new FloorOneTimeRunTimeZone
                                {
                                    Description = request.Description,
                                    Floor = floor,
                                    Name = request.Name,
                                    StartTime = date.StartTime,
                                    StopTime = date.StopTime,
                                    TimeSpanState = floorEntry.Mode,
                                    PartitionId = result.partitionId,
                                    GroupId = groupId
                                };
                                newOtrTimeZones.Add(newEntity);
                                db.FloorOneTimeRunTimeZones.Add(newEntity);
                                // Admin activity is recorded here only for inserts.
                                _adminActivityFactory.Create(db, newEntity, ActivityType.Added);
                            }
                        }
                    }
                }
            }

            // These are all non-deleted windows on permitted elevator floors whose group equals
            // the request's group, minus the instances updated above. When the request has no
            // group, the query matches nothing.
            var notUpdated =
                db.Sites.BindCustomer(session.CustomerId)
                    .FilterActorByPermission(session, Permissions.Edit_Floor_OneTimeRuns).SelectMany(a => a.Panels)
                    .Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a)
                    .SelectMany(a => a.Elevators).SelectMany(a => a.Floors)
                    .SelectMany(a => a.OTRTimeZones).FilterSoftDeleted()
                    .Where(a => a.GroupId != null &&
                                a.GroupId == request.GroupId)
                    .ToList()
                .Except(updatedOtrTimeZones);
            // Marking DeletedOn retires the leftover members without removing their rows.
            foreach (var notUpdate in notUpdated) notUpdate.DeletedOn = DateTime.UtcNow;
            // A result of one window keeps no group. For example, a grouped edit reduced to a
            // single updated window has its group cleared.
            if (updatedOtrTimeZones.Count == 1 && newOtrTimeZones.Count == 0)
                updatedOtrTimeZones[0].GroupId = null;
            if (updatedOtrTimeZones.Count == 0 && newOtrTimeZones.Count == 1)
                newOtrTimeZones[0].GroupId = null;
            // All updates, inserts, soft deletes and activity entries are committed in this one
            // save.
            await db.SaveChangesAsync();
            // Partition access is added for each new window only after the save.
            foreach (var otr in newOtrTimeZones)
                await db.InclusivePartitionAdd(session, _privilegeCache,
                    Permissions.Edit_Floor_OneTimeRuns,
                    otr.PartitionId,
                    otr);
            return new OkObjectResult(new GenericUpdateResponse());
        }
    }
}
