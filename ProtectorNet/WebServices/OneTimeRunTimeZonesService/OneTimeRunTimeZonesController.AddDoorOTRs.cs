/*
 * Schedules one-time door mode overrides for each requested door. Each door is loaded through the
 * caller's customer, permission and soft-delete filters. New dates are checked against that door's
 * existing entries for the active-count cap and for overlaps, and one entity is staged per door
 * and date. Any failed check returns a validation error before SaveChangesAsync runs, so nothing
 * staged by this request is written. After the single save, each new entity is added to its
 * partition for the admin session.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using ProtectorNet.AdminActivity;
using ProtectorNet.DateHelpers;
using ProtectorNet.CacheTools;
using ProtectorNet.Auth;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        /// <summary>
        /// This method adds OTR time zones to the selected doors
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpPost("/api/OneTimeRunTimeZones/Doors")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddDoorOTRTimeZone request)
        {
            ActionResult validateModelState = null;
            if (!ValidateModelState(out validateModelState))
                return validateModelState;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // An absent or empty door list is rejected before any database query.
            if (request.Doors == null || request.Doors.Count == 0)
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.DoorsRequired, Array.Empty<string>()) });
            }

            // One door with one date gets no group id; otherwise a single Guid is shared by every
            // entry this request creates, e.g. 2 doors with 1 date each give both entries the same
            // GroupId.
            Guid? groupId = request.Dates.Count <= 1 && request.Doors.Count <= 1 ? null : Guid.NewGuid();

            List<DoorOneTimeRunTimeZone> outputItems = new();
            foreach (var doorEntry in request.Doors)
            {
                // Only finds doors on door panels, at sites of the session's customer that the
                // session may update; the site's partition id is carried along for the new
                // entries.
                var doorInfo = await db.Sites
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Add_Door_OneTimeRuns)
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .Where(t => t is DoorPanel)
                    .SelectMany(a => a.Doors)
                    .FilterSoftDeleted()
                    .Distinct()
                    .Where(a => a.Id == doorEntry.Id)
                    .Select(c => new { door = c, partitionId = c.ParentPanel.Site.PartitionId })
                    .FirstOrDefaultAsync();

                // Returning here also discards entries already staged for earlier doors, since the
                // save happens only after the loop.
                if (doorInfo == null || doorInfo.door is not Door)
                {
                    return await ReturnValidationError(request, new[] { new ValidationResult(Validation.DoorNotFound, Array.Empty<string>()) });
                }

                var existingOTRs = await db.DoorOneTimeRunTimeZones
                    .FilterSoftDeleted()
                    .Where(a => a.DoorId == doorInfo.door.Id)
                    .ToListAsync();

                //first check if the total for the existing and new don't go over the limit set. 32 to be more accurate
                var existingOTRsCount = existingOTRs.Count(a => a.StopTime >= _timeProvider.UtcNow());
                // Only existing entries whose StopTime is now or later count toward the cap, e.g.
                // 30 current entries plus 3 new dates gives 33 > 32 and is rejected. The overlap
                // check below still compares against all existing entries, including expired ones.
                var newOTRsCount = request.Dates.Count;

                if (existingOTRsCount + newOTRsCount > 32u)
                {
                    return await ReturnValidationError(
                        request, new[] { new ValidationResult(string.Format(Validation.OTRMaxCount, 32u), Array.Empty<string>()) });
                }

                // Bounds are compared inclusively, e.g. an existing 10:00–12:00 entry conflicts
                // with a new 12:00–13:00 one. The three tests cover a new start inside, a new stop
                // inside, or the existing range wholly inside the new one.
                foreach (var date in request.Dates)
                {
                    //Check to see that the date does not overlap with other dates that WILL cause conflict
                    var conflictingOTR = existingOTRs.Where(existingOtrEntry =>
                        date.StartTime >= existingOtrEntry.StartTime && date.StartTime <= existingOtrEntry.StopTime ||
                        date.StopTime >= existingOtrEntry.StartTime && date.StopTime <= existingOtrEntry.StopTime ||
                        existingOtrEntry.StartTime >= date.StartTime && existingOtrEntry.StopTime <= date.StopTime);

                    if (conflictingOTR.Any())
                    {
                        return await ReturnValidationError(request,
                            new[] { new ValidationResult(string.Format(Validation.OTROverlap,
                            conflictingOTR.First().Name,
                            doorInfo.door.Name), Array.Empty<string>()) });
                    }

                    DoorOneTimeRunTimeZone newOTRTE = new();
                    newOTRTE.Description = request.Description;
                    newOTRTE.Door = doorInfo.door as Door;
                    newOTRTE.Name = request.Name;
                    newOTRTE.StartTime = date.StartTime;
                    newOTRTE.StopTime = date.StopTime;
                    // The mode comes from the door entry, so different doors in one request can
                    // get different modes for the same dates.
                    newOTRTE.TimeSpanState = doorEntry.Mode;
                    newOTRTE.PartitionId = doorInfo.partitionId;
                    newOTRTE.GroupId = groupId;
                    outputItems.Add(newOTRTE);
                    existingOTRs.Add(newOTRTE);

                    db.DoorOneTimeRunTimeZones.Add(newOTRTE);

                    // The activity record is created with the same context, so it is saved
                    // together with the entries.
                    _adminActivityFactory.Create(db, newOTRTE, ActivityType.Added);
                }
            }

            await db.SaveChangesAsync();

            foreach (var item in outputItems)
            {
                // Partition assignment runs per item, only after all entries are saved.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Door_OneTimeRuns, item.PartitionId, item);
            }

            return new OkObjectResult(new GenericAddResponse());
        }
    }
}
