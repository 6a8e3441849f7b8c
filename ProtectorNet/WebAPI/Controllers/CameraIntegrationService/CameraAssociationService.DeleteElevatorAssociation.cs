/*
 * Handles an HTTP DELETE that finds one elevator through a query over elevator panels filtered by
 * permissions and soft deletion, deletes its matching camera associations, saves, and then drops
 * cached entries. The admin session drives both the permission filter and the tenant used for
 * every cache key. Saving comes before cache clearing, so if the save throws, no cache entry is
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public partial class CameraAssociationService : SydeRo
    {
        [ServiceReturnType(typeof(RemoveElevatorAssociationResponse))]
        [HttpDelete("/api/Elevators/{ElevatorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(
              Permissions.Manage_Elevator_Cameras
          )]
        public async Task<ActionResult<RemoveElevatorAssociationResponse>> DeleteElevatorAssociation(
          [FromRoute]int elevatorId, [FromRoute]int id
          )
        {
            // The context is disposed when the method returns, after the save and cache clearing
            // are done.
            using var _db = await GetDb();
            var session = await this.GetAdminSession();

            // Associations and Floors are eagerly loaded here because the removal and floor cache
            // clearing below read them from the fetched elevator. Soft-deleted panels are dropped
            // before flattening to elevators, and soft-deleted elevators are dropped after.
            var query = _db.Panels
                .Where(t => t is ElevatorPanel)
                .Include(a => (a as ElevatorPanel).Elevators).ThenInclude(e => e.Associations)
                .Include(a => (a as ElevatorPanel).Elevators).ThenInclude(e => e.Floors)
                .Select(a => (ElevatorPanel)a).FilterSoftDeleted()
                .SelectMany(a => a.Elevators)
                .FilterDevicesByPermission<Elevator, ElevatorPanel>(session,
                    Permissions.Manage_Elevator_Cameras)
                .FilterSoftDeleted();

            // The Id match runs on the filtered query, so an elevator that is hidden by permission
            // or soft deletion also gives the not-found error.
            var elevator = await query.Where(a => a.Id == elevatorId).FirstOrDefaultAsync();
            if (elevator == null)
                return await ReturnValidationError(id, new ValidationResult(Validation.ElevatorNotFound, new[] { "ElevatorId" }));

            // Matches associations whose CameraId equals the route id; for id 3, every
            // association with camera 3 goes. ToList copies them first, so the loop does not
            // enumerate a collection while it is being changed. If nothing matches, the save
            // changes nothing and Ok is still returned.
            var removeItems = elevator.Associations.Where(e => e.CameraId == id).ToList();
            foreach (var item in removeItems)
                _db.CameraAssociations.Remove(item);

            await _db.SaveChangesAsync();
            // Each cache key is scoped to the session's tenant.
            _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Elevator::" + elevator.Id);
            if (elevator.ReaderId != null)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + elevator.ReaderId);
            foreach (var item in elevator.Floors)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Floor::" + item.Id);
            
            // Echoes the route values rather than anything read from the database.
            return new OkObjectResult(new RemoveElevatorAssociationResponse { ElevatorId = elevatorId, Id = id });
        }
    }
}
