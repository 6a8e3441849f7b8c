/*
 * Two HTTP endpoints on the elevator controller: one adds a floor to an existing elevator, and one
 * soft-deletes an elevator together with its floors, their one-time run time zones and its panel's
 * camera associations that have no elevator. Both start by getting a database context and an admin
 * session, then find the elevator by walking sites to panels to elevators, limited to devices the
 * session may reach under the Elevators or Floors permission. Adding picks a free expander and
 * relay slot from the parent panel's relay map and runs four checks before saving. Deleting links
 * each changed entity before one final save through _adminActivityFactory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.NCE;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder.SqlFactories;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.Db.SQL;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices.ElevatorsService.DTO;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.TimeFrame.Processing;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime;
using ProtectorNet.TimeFrame.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.AspNetCore.Http;

namespace ProtectorNet.WebServices.ElevatorsService
{
    public partial class ElevatorController : SydeRo
    {
        /// <summary>
        /// Returns the new floor's Id on success, or a validation error when the model is invalid,
        /// the elevator is not found, no relay slot is free or a check fails.
        /// </summary>
        [HttpPost]
        [Route("{elevatorId:int}/floors")]
        [Permissions(AccessType.ReadWrite, Permissions.Elevators)]
        public async Task<ActionResult<GenericAddResponse>> AddFloor([FromRoute][LocalizedDescription("elevatorId_Path")] int elevatorId, [FromBody] AddFloor request)
        {
            // An invalid request body ends the call here, before any database work.
            if(!ValidateModelState(out var errorResult)) 
                return errorResult;

            var db = await GetDb();
            var session = await GetAdminSession();

            //Now get our target elevator...
            var elevator = await db.Sites
                .Include("Panels.Elevators")
                .Include("Panels.Elevators.Floors")
                .Include("Panels.Elevators.ParentPanel")
                .FilterSoftDeleted()
                .SelectMany(x => x.Panels)
                .FilterSoftDeleted()
                .Where(x => x is ElevatorPanel)
                .Select(x => (ElevatorPanel)x)
                .SelectMany(x => x.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Elevators | Permissions.Floors)
                .FirstOrDefaultAsync(x => x.Id == elevatorId);

            // A missing elevator is reported as a validation error, not a 404 as in Delete.
            if (elevator == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound));

            // Item1 of the returned pair becomes the floor's ExpanderIndex and Item2 its
            // RelayIndex.
            var relayMap = elevator.ParentPanel.CreateRelayMap();
            var attachmentSpot = relayMap.FindNextAvailableFloorForElevator(elevatorId);

            // A null slot means the panel has no free port for another floor on this elevator, so
            // the request fails with FloorNoPort.
            if (attachmentSpot == null)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.FloorNoPort)));

            // CustomerId comes from the parent panel, not from the request.
            var floor = new Floor
            {
                CustomerId = elevator.ParentPanel.CustomerId,
                Parent = elevator,
                Name = request.Name,
                FloorNumber = request.FloorNumber,
                FloorTimeZoneId = request.FloorTimeZoneId,
                HolidayTimeZoneGroupId = request.HolidayTimeZoneGroupId,
                ExpanderIndex = attachmentSpot.Item1,
                RelayIndex = attachmentSpot.Item2
            };

            // The floor is attached to the elevator and the context before the checks run, and all
            // four checks receive the floor itself.
            elevator.Floors.Add(floor);
            db.Floors.Add(floor);

            //Validate
            var validationResult = ValidationResult.Success;
            // Each check returns ValidationResult.Success for an acceptable value. The first
            // non-Success result ends the request, so later checks are skipped.
            validationResult = await ValidateUniqueFloorName(db, floor, null, floor.Name);
            if (validationResult != ValidationResult.Success)
                return await ReturnValidationError(request, validationResult);

            validationResult = await ValidateUniqueFloorNumber(db, floor, null, floor.FloorNumber);
            if (validationResult != ValidationResult.Success)
                return await ReturnValidationError(request, validationResult);

            validationResult = await ValidateFloorTimeZone(db, floor, null, floor.FloorTimeZoneId);
            if (validationResult != ValidationResult.Success)
                return await ReturnValidationError(request, validationResult);

            validationResult = await ValidateFloorHolidayGroup(db, floor, null, floor.HolidayTimeZoneGroupId);
            if (validationResult != ValidationResult.Success)
                return await ReturnValidationError(request, validationResult);

            //Do it
            await _adminActivityFactory.SaveLinked(db, floor, ActivityType.Added);

            //Done
            return new OkObjectResult(new GenericAddResponse { Id = floor.Id });
        }

        /// <summary>
        /// Returns 404 when no permitted elevator matches the id. Otherwise it returns an empty
        /// GenericDeleteResponse.
        /// </summary>
        [HttpDelete]
        [Route("{id:int}")]
        [Permissions(AccessType.ReadWrite, Permissions.Elevators)]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute][LocalizedDescription("ElevatorId_Path")] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Panels are loaded with their elevators and camera associations so the loops below
            // can reach them.
            var elevator = await db.Sites
                .Include(x => x.Panels).ThenInclude(x => (x as ElevatorPanel).Elevators)
                .Include(x => x.Panels).ThenInclude(x => (x as ElevatorPanel).CameraAssociations)
                .WithChildren(x => x.Panels)
                .FilterDevicesByPermission<HardwarePanel, ElevatorPanel>(x => (ElevatorPanel)x, x => x.Elevators, session, Permissions.Elevators | Permissions.Floors)
                .SelectMany(x => (x as ElevatorPanel).Elevators)
                .FirstOrDefaultAsync(x => x.Id == id);


            if (elevator == null)
                return NotFound();

            // Each soft-deleted entity is then passed to LinkChild with its parent, or with itself
            // when the parent is null, before the single SaveLinked call.
            elevator.SoftDelete();
            _adminActivityFactory.LinkChild(elevator, elevator.ParentPanel ?? elevator);

            // Floors are soft-deleted one level deep, and for each floor so are its one-time run
            // time zones.
            foreach (var floor in elevator.Floors)
            {
                floor.SoftDelete();
                _adminActivityFactory.LinkChild(floor, floor.Parent ?? floor);

                foreach (var ott in floor.FloorOneTimeRunTimeZones)
                {
                    ott.SoftDelete();
                    _adminActivityFactory.LinkChild(ott, ott.Floor ?? ott);
                }
            }

            // Camera associations are read from the elevator's parent panel, not from the
            // elevator.
            var parentPanel = elevator.ParentPanel;

            //Delete all elevator CameraAssociations records from db that doesn't has Elevator associated
            var cameraAssociations = parentPanel.CameraAssociations.ToList();
            foreach (var cameraAssociation in cameraAssociations)
            {
                // Associations that still reference an elevator are left untouched. Only those
                // with a null Elevator are soft-deleted.
                if (cameraAssociation.Elevator != null)
                {
                    continue;
                }

                _adminActivityFactory.LinkChild(cameraAssociation, cameraAssociation.ParentPanel ?? cameraAssociation);
                cameraAssociation.SoftDelete();
            }

            // The save is recorded as a Deleted activity against the elevator.
            await _adminActivityFactory.SaveLinked(db, elevator, ActivityType.Deleted);
            return new OkObjectResult(new GenericDeleteResponse());
        }
    }
}
