/*
 * Two admin-facing delete endpoints first narrow sites to non-deleted elevator panels, then to
 * elevators the session may act on, and return 404 when the target is outside that set. Deleting a
 * floor removes its one-time-run time zone rows and map objects, soft-deletes the floor, records
 * the activity and drops its cache entries. Removing a reader soft-deletes the elevator's reader
 * and deletes its group assignments. In each endpoint, tracked changes are written by a single
 * SaveChangesAsync at the end, so an early return persists none of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.NCE;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.ElevatorsService
{
    public partial class ElevatorController : SydeRo
    {
        #region floors

        /// <summary>
        ///     Delete floor
        /// </summary>
        ///<response code="400">System.Collections.Generic.I­Dictionary`2[[System.String, System.Private.CoreLib, Version=7.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.String[], System.Private.CoreLib, Version=7.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]</response>
        [RequiresAccessToAnyPartition(Permissions.Delete_Elevators)]
        [HttpDelete("/api/Elevators/{elevatorId}/Floors/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteFloor([FromRoute] int elevatorId, [FromRoute] int id)
        {
            using var db = await GetDb();
            var adminSession = await GetAdminSession();

            var panels = db.Sites.Include("Panels.Elevators.Floors.OTRTimeZones")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels).FilterSoftDeleted();

            var relevantPanels = panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a);

            var accessibleElevators = relevantPanels
                .SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.Manage_Elevator_Floors);

            // The elevator id filter runs before the floor lookup, so a floor id that belongs to
            // another elevator, or to one the session lacks Read and DeleteFloor rights for, gives
            // 404 instead of a delete. Parent is loaded because the cache prefix below reads it.
            var floor = await accessibleElevators
                .Where(a => a.Id == elevatorId)
                .SelectMany(a => a.Floors).FilterSoftDeleted()
                .Include(a => a.Parent)
                .FirstOrDefaultAsync(a => a.Id == id);
            if (floor == null)
                return new NotFoundObjectResult(id);

            //remove floor OTR time zones
            var floorOTRTimezones = floor.OTRTimeZones.ToList();
            foreach (var floorOTRTimezone in floorOTRTimezones)
                db.FloorOneTimeRunTimeZones.Remove(floorOTRTimezone);

            // Map objects are deleted over the context's own connection, apart from the change
            // tracker, and before the floor is soft-deleted.
            await _databaseOperations.DeleteMapObjectsByFloor(db.Database.GetDbConnection(), floor.Id);

            floor.DoSoftDelete();
            _adminActivityFactory.Create(db, floor, ActivityType.Deleted);

            // Cache keys are scoped by tenant. The prefix removal clears every floor entry of the
            // parent panel, not just this floor's: with ParentPanelId 12, all keys starting
            // "Floor::12::" go.
            _cacheClient.Remove(adminSession.TenantId, $"Comm::CameraIntegration::Floor::{floor.Id}");
            _cacheClient.Remove(adminSession.TenantId, $"FloorId::{floor.Id}");
            _cacheClient.RemoveStartingWith(adminSession.TenantId,
                $"Floor::{floor.Parent.ParentPanelId}::");

            // Commits the time zone removals and the floor's soft-delete in one save.
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }

        #endregion

        #region elevator panels

        /// <summary>
        ///     Delete an existing Reader that is assigned to the Elevator 
        /// </summary>
        /// <param name="id">Elevator Id</param>
        ///<response code="400">System.Collections.Generic.I­Dictionary`2[[System.String, System.Private.CoreLib, Version=7.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.String[], System.Private.CoreLib, Version=7.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]</response>
        [RequiresAccessToAnyPartition(Permissions.Manage_Elevator_Reader)]
        [HttpDelete("/api/Elevators/{id}/Reader")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteReaderFromElevator([FromRoute] int id)
        {
            using var db = await GetDb();
            var adminSession = await GetAdminSession();
            var panels = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();
            var relevantPanels = panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a);

            // The session needs Read plus delete or update rights on the elevator. Reader is
            // eagerly loaded so the null check below reflects the stored assignment.
            var elevator = await relevantPanels.SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(adminSession, Permissions.Manage_Elevator_Reader)
                .Include(a => a.Reader)
                .FirstOrDefaultAsync(a => a.Id == id);
            if (elevator == null)
                return new NotFoundObjectResult(id);

            var reader = elevator.Reader;
            // An elevator without a reader gets a validation error, not a 404, and nothing is
            // changed.
            if (reader == null)
                return await ReturnValidationError(id, new ValidationResult(Validation.ReaderNotFound));

            // The activity is recorded against the elevator, not against the reader being removed.
            _adminActivityFactory.Create(db, elevator, ActivityType.Deleted);

            reader.DoSoftDelete();
            // The assignments are listed before removal so that deleting each group assignment row
            // does not alter the collection being looped over.
            var readerAssignments = reader.AssignedToGroups.ToList();

            foreach (var readerAssignment in readerAssignments)
                db.APGReaderAssignments.Remove(readerAssignment);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }
        #endregion

    }
}
