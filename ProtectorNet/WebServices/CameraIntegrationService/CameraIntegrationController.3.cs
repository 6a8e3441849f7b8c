/*
 * Handles HTTP requests that delete cameras and camera integrators, and that add, remove or
 * re-preset the links between a camera and a door or elevator. Each action gets the database
 * context, loads its target with its associations and narrows it by the admin's permission or a
 * device filter and by soft-delete state, and answers not-found or a validation error when nothing
 * matches. Changes are staged on the context and written with a single SaveChangesAsync. Only
 * after that save does each association action clear the tenant's panel cache entries for the
 * door, its readers or the elevator.
 */
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Mvc;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using System.Linq.Expressions;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.CameraIntegrationService.DTOs;
using ProtectorNet.WebAPI.Common.DTOs;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Contexts;
using ProtectorNet.WebAPI.CardConnectService.DTOs;
using ProtectorNet.WebAPI.CardConnectService.Validators;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.AdminActivity;
using ProtectorNet.AdminActivity.Abstract;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.FeatureManagement;
using ProtectorNet.Lang;
using ProtectorNet.Database.SQL.Abstract;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    public partial class CameraIntegrationController : SydeRo
    {
        #region Camera Integrator

        [HttpDelete("/api/CameraIntegrators/{IntegratorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_CAMERA_INTEGRATOR)]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteCamera([FromRoute] int integratorId, [FromRoute] int id)
        {
            // Both the context and the admin session are needed: the session drives the permission
            // filter on the integrator query.
            var db = await GetDb();
            var session = await GetAdminSession();

            // The camera is reached through its integrator, so it must belong to the integrator in
            // the route. With integrator 2 and camera 9, if camera 9 belongs to integrator 4 the
            // query finds nothing and the result is 404. The string Include loads Associations so
            // they can be removed below.
            var camera = await db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.MANAGE_CAMERA_INTEGRATOR)
                .Where(a => a.Id == integratorId)
                .SelectMany(a => a.Cameras)
                .Where(a => a.Id == id)
                .Include("Associations")
                .FirstOrDefaultAsync();

            if (camera == null)
            {
                return new NotFoundObjectResult(id);
            }

            // There are associations still. Remove them.
            var associationList = camera.Associations.ToList();
            // The associations are copied to a list first so the loop does not enumerate a
            // collection that removal can change.
            foreach (var association in associationList)
            {
                db.CameraAssociations.Remove(association);
            }
            db.Cameras.Remove(camera);
            
            // This works on the raw connection rather than through the change tracker. It is
            // awaited before SaveChangesAsync, so the map objects for the camera are handled
            // before the staged camera and association removals are written.
            await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), camera.Id);

            // One save writes the association removals and the camera removal together.
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }

        [HttpDelete("/api/CameraIntegrators/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.DELETE_CAMERA_INTEGRATOR)]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteCameraIntegrator([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Cameras, doors and elevators are eagerly loaded because all three are changed or
            // removed below. The permission filter means an integrator the admin cannot delete
            // gives 404, not a forbidden response.
            var ci = await db.CameraIntegrators
                .Include(a => a.Cameras)
                .Include(a => a.Doors)
                .Include(a => a.Elevators)
                .FilterActorByPermission(session, Permissions.DELETE_CAMERA_INTEGRATOR)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();
            
            if (ci == null)
            {
                return new NotFoundObjectResult(id);
            }

            // Doors are queried again rather than taken from the included collection, so only
            // doors passing FilterSoftDeleted are detached here.
            var doors = await db.AllDoors
                .FilterSoftDeleted()
                .Where(e => e.CameraIntegratorId == ci.Id)
                .ToListAsync();

            var elevators = ci.Elevators.ToList();

            // Nulling the foreign key unlinks each door and elevator from the integrator, so they
            // survive its removal.
            foreach (var door in doors)
                door.CameraIntegratorId = null;

            foreach (var elevator in elevators)
                elevator.CameraIntegratorId = null;

            // Camera ids are gathered so one query can fetch every association of every camera.
            // With no cameras the list is empty and no associations are removed.
            var camIdList = ci.Cameras.Select(a => a.Id).ToList();
            var associationsToDelete = await db.CameraAssociations
                .Where(a => camIdList.Contains(a.CameraId))
                .ToListAsync();

            foreach (var associationToDelete in associationsToDelete)
                db.CameraAssociations.Remove(associationToDelete);

            var camList = ci.Cameras.ToList();
            // Each camera is staged for removal and has its map objects deleted on the raw
            // connection, one call per camera, before the final save.
            foreach (var cam in camList)
            {
                db.Cameras.Remove(cam);
                await _databaseOperations.DeleteMapObjectsByCamera(db.Database.GetDbConnection(), cam.Id);
            }

            db.CameraIntegrators.Remove(ci);
            // The activity factory receives the context before the save, so anything it stages
            // there is written in the same SaveChangesAsync as the deletion.
            _adminActivityFactory.Create<CameraIntegrator>(db, ci, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse());
        }
        #endregion

        #region PacsObjectCameras

        [HttpDelete("/api/Elevators/{ElevatorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_ALARM_READERS)]
        [ServiceReturnType(typeof(RemoveElevatorAssociationResponse))]
        public async Task<ActionResult<RemoveElevatorAssociationResponse>> DeleteElevatorAssociation([FromRoute] int elevatorId, [FromRoute] int id)
        {
            // Elevator actions narrow devices with this filter condition instead of the
            // session-based permission filter used for doors.
            var filterCondition = await QueryHelpers.GetDeviceConditionForWebServices();
            var db = await GetDb();

            // Associations are included so the camera's links can be found in memory without
            // another query.
            var elevatorQuery = db.AllElevators
                .Where(filterCondition)
                .Include(a => a.Associations)
                .Where(e => e.Id == elevatorId)
                .FilterSoftDeleted();

            var elevator = await elevatorQuery.FirstOrDefaultAsync();

            if (elevator == null)
            {
                return await ReturnValidationError(elevatorId, new[] { new ValidationResult(Lang.Validation.DoorNotFound, new[] { "DoorId" }) });
            }

            // All links to the camera are removed. If there are none, the save changes nothing and
            // the call still returns OK.
            var associations = elevator.Associations.Where(a => a.CameraId == id).ToList();
            foreach (var association in associations)
            {
                db.CameraAssociations.Remove(association);
            }

            await db.SaveChangesAsync();

            // The elevator's panel cache entry is cleared only after the save. The key joins the
            // prefix and the elevator id, so elevator 3 gives
            // "Comm::CameraIntegration::Elevator::3".
            _panelDataManager.ClearCacheEntry(this.TenantId, "Comm::CameraIntegration::Elevator::" + elevatorId);

            return new OkObjectResult(new RemoveElevatorAssociationResponse { ElevatorId = elevatorId, Id = id });
        }

        [HttpDelete("/api/Doors/{DoorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_DOOR_CONFIG)]
        public async Task<ActionResult<RemoveDoorAssociationResponse>> DeleteDoorAssociation([FromRoute] int doorId, [FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Doors are reached through panels that pass FilterSoftDeleted, then filtered for
            // their own soft-delete state and for the admin's permission. A door under a
            // soft-deleted panel is treated as not found.
            var door = await db.Panels
                .FilterSoftDeleted()
                .SelectMany(a => a.Doors)
                .FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.MANAGE_DOOR_CONFIG)
                .Where(a => a.Id == doorId)
                .Include("Associations")
                .FirstOrDefaultAsync();

            if (door == null)
            {
                return await ReturnValidationError(doorId, new[] { new ValidationResult(Lang.Validation.DoorNotFound, new[] { "DoorId" }) });
            }

            // As with elevators, every link to the camera is removed, and zero matches still leads
            // to a successful response.
            var associations = door.Associations.Where(a => a.CameraId == id).ToList();
            foreach (var association in associations)
            {
                db.CameraAssociations.Remove(association);
            }

            await db.SaveChangesAsync();

            // The door entry and the entries for its inside and outside readers are all cleared
            // after the save.
            _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Door::" + door.Id);

            // The HasValue checks skip a missing reader. Without them, a null id would concatenate
            // as an empty string and clear the key "Comm::CameraIntegration::Reader::".
            if (door.InsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.InsideReaderId);
            if (door.OutsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.OutsideReaderId);

            return new OkObjectResult(new RemoveDoorAssociationResponse() { DoorId = doorId, Id = id });
        }

        [HttpPost("/api/Elevators/{ElevatorId}/Cameras/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_ALARM_READERS)]
        [ServiceReturnType(typeof(AddElevatorAssociationResponse))]
        public async Task<ActionResult<AddElevatorAssociationResponse>> AddElevatorAssociation([FromRoute] int elevatorId, [FromRoute] int id, [FromBody] AddElevatorAssociation request)
        {
            var filterCondition = await QueryHelpers.GetDeviceConditionForWebServices();
            var db = await GetDb();
            // The elevator is loaded with its associations so the duplicate check below runs on
            // the loaded collection.
            var elevator = await db.AllElevators
                .Where(filterCondition)
                .Include(a => a.Associations)
                .Where(e => e.Id == elevatorId)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (elevator == null)
            {
                return await ReturnValidationError(elevatorId, new[] { new ValidationResult(Lang.Validation.DoorNotFound, new[] { "DoorId" }) });
            }

            // The camera is checked only after the elevator is found, so a missing elevator is
            // reported first.
            var camera = await QueryHelpers.GetCameraForWebService(id);
            if (camera == null)
            {
                return await ReturnValidationError(elevatorId, new[] { new ValidationResult(Lang.CameraIntegration.CameraNotExist, new[] { "DoorId" }) });
            }


            // Should been done in model as Required attribute but not captured for some reason
            if (request == null)
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.PresetCanNotBeEmpty, new[] { "DoorId" }) });
            }

            // A null or empty preset is rejected before any association is created.
            if (string.IsNullOrEmpty(request.CameraPreset))
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.PresetCanNotBeEmpty, new[] { "DoorId" }) });
            }
            // Check to see if this association already exists
            var associations = elevator.Associations.Where(a => a.CameraId == id);
            // Any existing link between this elevator and camera gives 409 Conflict. For example,
            // if camera 5 is already linked to elevator 3, a second POST for that pair adds
            // nothing.
            if (associations.Any())
            {
                return Conflict(Lang.CameraIntegration.ErrorMsgCameraAssocitionAlreadyExists);
            }
            // The new association holds only the elevator id, camera id and preset. Its door side
            // is left unset.
            CameraAssociation association = new CameraAssociation
            {
                ElevatorId = elevatorId,
                CameraId = id,
                CameraPreset = request.CameraPreset
            };
            db.CameraAssociations.Add(association);
            await db.SaveChangesAsync();
            _panelDataManager.ClearCacheEntry(this.TenantId, "Comm::CameraIntegration::Elevator::" + elevatorId);
            return new OkObjectResult(new AddElevatorAssociationResponse { ElevatorId = elevatorId, Id = id });
        }

        /// <summary>
        /// The preset comes from the route, and parameters bind by name, so their order in the
        /// signature does not matter.
        /// </summary>
        [HttpPost("/api/Elevators/{ElevatorId}/Cameras/{Id}/Preset/{CameraPreset}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_ALARM_READERS)]
        public async Task<ActionResult<UpdateElevatorAssociationPresetResponse>> UpdateElevatorAssociation([FromRoute] int id, [FromRoute] int elevatorId, [FromRoute] string cameraPreset)
        {
            var filterCondition = await QueryHelpers.GetDeviceConditionForWebServices();
            var db = await GetDb();
            var elevator = await db.AllElevators
                .Where(filterCondition)
                .Include(a => a.Associations)
                .Where(e => e.Id == elevatorId)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();
            if (elevator == null)
            {
                return new NotFoundObjectResult(id);
            }
            // Only the first association for the camera is updated. If there is none, the result
            // is 404.
            var associations = elevator.Associations.Where(a => a.CameraId == id).FirstOrDefault();
            if (associations == null)
            {
                return new NotFoundObjectResult(elevatorId);
            }
            associations.CameraPreset = cameraPreset;
            // As with add and delete, the panel cache entry is cleared after the save.
            await db.SaveChangesAsync();
            _panelDataManager.ClearCacheEntry(this.TenantId, "Comm::CameraIntegration::Elevator::" + elevatorId);
            return new OkObjectResult(new UpdateElevatorAssociationPresetResponse { CameraPreset = cameraPreset, ElevatorId = elevatorId, Id = id });
        }

        [HttpPost("/api/Doors/{DoorId}/Cameras/{Id}/Preset/{CameraPreset}")]
        [RequiresAccessToAnyPartition(Permissions.MANAGE_DOOR_CONFIG)]
        public async Task<ActionResult<UpdateDoorAssociationPresetResponse>> UpdateDoorAssociationPreset([FromRoute] int id, [FromRoute] int doorId, [FromRoute] string cameraPreset)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The door lookup repeats the panel, soft-delete and permission chain used for
            // removing a door association. Here Associations is included with a lambda rather than
            // a string.
            var door = await db.Panels
                .FilterSoftDeleted()
                .SelectMany(a => a.Doors)
                .FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.MANAGE_DOOR_CONFIG)
                .Where(a => a.Id == doorId)
                .Include(a => a.Associations)
                .FirstOrDefaultAsync();

            if (door == null)
                return new NotFoundObjectResult(id);

            var association = door.Associations.Where(a => a.CameraId == id).FirstOrDefault();
            if (association == null)
            {
                return new NotFoundObjectResult(doorId);
            }

            // The change-tracked association is changed in place, so the save issues an update and
            // adds no new row.
            association.CameraPreset = cameraPreset;
            await db.SaveChangesAsync();
            // The door entry is cleared, then each reader entry whose id is set, as in door
            // association removal.
            _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Door::" + door.Id);
            if (door.InsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.InsideReaderId);
            if (door.OutsideReaderId.HasValue)
                _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::CameraIntegration::Reader::" + door.OutsideReaderId);
            return new OkObjectResult(new UpdateDoorAssociationPresetResponse() { CameraPreset = cameraPreset, DoorId = doorId, Id = id });
        }
        #endregion
    }
}
