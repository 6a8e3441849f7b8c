/*
 * Handles a POST that adds a floor to an existing elevator and returns the new floor's id. The
 * elevator is looked up only among records that are not soft-deleted and that the caller may edit,
 * and every elevator on the same panel is then loaded with its floors so the relay map sees every
 * slot already taken. The first free expander and relay pair goes to the new floor. Name, number,
 * time zone and holiday group are then checked in turn, and only after all four pass is the floor
 * saved with its admin activity record.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

#nullable enable
namespace ProtectorNet.WebServices.ElevatorsService;

public partial class ElevatorController : SydeRo {
    /// <summary>
    /// The caller needs either hardware-edit or access-rule rights on some partition, matching the
    /// permission filter applied to the elevator query below.
    /// </summary>
    [RequiresAccessToAnyPartition(
        Permissions.Manage_Elevator_Floors)]
    [HttpPost("/api/Elevators/{elevatorId}/Floors")]
    public async Task<ActionResult<GenericAddResponse>> AddFloor(
        [FromRoute] int elevatorId,
        [FromBody] AddFloor request) {
        // A malformed body returns the model-state result before any database work.
        if (!ValidateModelState(out var v)) {
            return v;
        }

        // With await using, the context is disposed on every return path, including the early
        // validation errors.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // get the elevator we're adding to
        var record = await (
            from a in db.Sites
                .Include("Panels.Elevators")
                .Include("Panels.Elevators.Floors")
                .Include("Panels.Elevators.ParentPanel")
                .FilterSoftDeleted()
                .SelectMany(a=>a.Panels).FilterSoftDeleted().Where(t=>t is ElevatorPanel).Select(a=>(ElevatorPanel)a).SelectMany(a=>a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Floors)
            where a.Id == elevatorId
            select a).FirstOrDefaultAsync();

        // A missing elevator, a soft-deleted one and one the caller lacks rights to all give the
        // same not-found error.
        if (record == null) {
            return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound));
        }
        
        // get all elevators for the panel
        record.ParentPanel.Elevators = 
            await (from e in db.Elevators.Include(e => e.Floors) 
                where e.ParentPanelId == record.ParentPanelId 
                     select e).ToListAsync();
        
        // find the next spot available on the panel
        var relay = record.ParentPanel.CreateRelayMap();
        // A non-null spot holds the expander index in Item1 and the relay index in Item2, and null
        // means every relay on the panel is taken.
        var spot = relay.FindNextAvailableFloorForElevator(elevatorId);
        if (spot == null) {
            return await ReturnValidationError(
                request,
                new ValidationResult(string.Format(Validation.FloorNoPort)));
        }
        
        var newRecord = new Floor {
            CustomerId = record.ParentPanel.CustomerId,
            Parent = record,
            Name = request.Name,
            FloorNumber = request.FloorNumber,
            FloorTimeZoneId = request.FloorTimeZoneId,
            HolidayTimeZoneGroupId = request.HolidayTimeZoneGroupId,
            ExpanderIndex = spot.Item1,
            RelayIndex = spot.Item2
        };
        // The floor joins the elevator's collection and is marked for insert in the context before
        // the validators run.
        record.Floors.Add(newRecord);

        db.Floors.Add(newRecord);

        ValidationResult validationResult;
        // The checks run in a fixed order, and the first one that fails returns its error, so the
        // later ones are skipped.
        if ((validationResult = await ValidateUniqueFloorName(db, newRecord, null, newRecord.Name)) != ValidationResult.Success) {
            return await ReturnValidationError(request, validationResult);
        }

        if ((validationResult = await ValidateUniqueFloorNumber(db, newRecord, null, newRecord.FloorNumber)) != ValidationResult.Success) {
            return await ReturnValidationError(request, validationResult);
        }

        if ((validationResult = await ValidateFloorTimeZone(db, newRecord, null, newRecord.FloorTimeZoneId)) != ValidationResult.Success) {
            return await ReturnValidationError(request, validationResult);
        }

        if ((validationResult = await ValidateFloorHolidayGroup(db, newRecord, null, newRecord.HolidayTimeZoneGroupId)) !=
            ValidationResult.Success) {
            return await ReturnValidationError(request, validationResult);
        }

        // Every failure path returns before this call, and the floor's id is read only after it.
        await _adminActivityFactory.SaveLinked(db, newRecord, CommonActors.ActivityType.Added);

        return new OkObjectResult(new GenericAddResponse { Id = newRecord.Id });
    }
}
