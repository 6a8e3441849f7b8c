/*
 * Creates one-time floor access schedules for every pair of requested floor and date range, all
 * sharing the request's name, description and a group id. Each floor is looked up through the
 * admin's permitted, non-deleted sites, panels and elevators, then checked against the active
 * schedule limit and for overlaps. New schedules and their activity records are saved together in
 * one call, and only after that is each schedule assigned to its partition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Auth;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService;

public partial class OneTimeRunTimeZonesController : SydeRo
{
    [RequiresAccessToAnyPartition(Permissions.Add_Floor_OneTimeRuns)]
    [HttpPost("/api/OneTimeRunTimeZones/Floors")]
    public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddFloorOTRTimeZone request)
    {
        if (!ValidateModelState(out var validationResult))
            return validationResult;

        using var context = await GetDb();

        var adminSession = await GetAdminSession();

        if (request.Floors == null || request.Floors.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired));

        var timeZones = new List<FloorOneTimeRunTimeZone>();
        // A group id is made only when more than one schedule can result: one date and one floor
        // gives null, while two dates on one floor share a new Guid.
        Guid? groupId = request.Dates.Count <= 1 && request.Floors.Count <= 1 ? null : Guid.NewGuid();

        foreach (var floorEntry in request.Floors)
        {
            // Each hierarchy level drops soft-deleted rows, and the site's partition id is carried
            // along so the new schedule gets it.
            var query = context.Sites.Include("Panels.Elevators.Floors.OTRTimeZones").BindCustomer(adminSession.CustomerId).FilterSoftDeleted()
                .FilterActorByPermission(adminSession, Permissions.Add_Floor_OneTimeRuns)
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .OfType<ElevatorPanel>()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .Distinct()
                .Where(a => a.Id == floorEntry.Id)
                .Select(c => new { floor = c, partitionId = c.Parent.ParentPanel.Site.PartitionId });

            // A floor that is missing, deleted or outside the admin's permissions gives null here.
            // Returning at this point skips the save, so schedules queued for earlier floors are
            // never stored.
            var floorEntityResult = await query.FirstOrDefaultAsync();

            if (floorEntityResult == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.FloorNotFound));

            var floor = floorEntityResult.floor;
            foreach (var date in request.Dates)
            {
                // Only schedules whose stop time is now or later count toward the limit.
                if (floor.OTRTimeZones.AsQueryable().FilterSoftDeleted().Count(a => a.StopTime >= _timeProvider.UtcNow()) >= 32)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTRMaxCount, 64u)));

                // Ranges that merely touch do not overlap: an existing stop of 10:00 and a new
                // start of 10:00 pass.
                var exist = floor.OTRTimeZones.AsQueryable().FilterSoftDeleted().Where(a => a.StartTime < date.StopTime && a.StopTime > date.StartTime);

                if (exist.Any())
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.OTROverlap, exist.First().Name, floor.Name)));

                var timeZone = new FloorOneTimeRunTimeZone
                {
                    Description = request.Description,
                    Floor = floor,
                    Name = request.Name,
                    StartTime = date.StartTime,
                    StopTime = date.StopTime,
                    TimeSpanState = floorEntry.Mode,
                    PartitionId = floorEntityResult.partitionId,
                    GroupId = groupId
                };

                timeZones.Add(timeZone);
                context.FloorOneTimeRunTimeZones.Add(timeZone);
                // The activity record is added to the same context, so it is saved together with
                // the schedule.
                _adminActivityFactory.Create(context, timeZone, ActivityType.Added);
            }
        }

        await context.SaveChangesAsync();

        // Partition assignment runs after the save, one schedule at a time.
        foreach (var timeZone in timeZones)
        {
            await context.InclusivePartitionAdd(adminSession, _privilegeCache, Permissions.Add_Floor_OneTimeRuns, timeZone.PartitionId, timeZone);
        }
        return new OkObjectResult(new GenericAddResponse());
    }
}
