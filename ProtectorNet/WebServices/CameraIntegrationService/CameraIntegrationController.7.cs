/*
 * Serves three admin endpoints for camera integration. Each one opens a database context and an
 * admin session first, then limits its queries by that session's permissions.
 * RemoveElevatorAssociation deletes one integrator's camera associations from an elevator and then
 * clears the cached camera-integration entries for the elevator, its reader and its floors.
 * GetCameraIntegrators returns a paged, permission-filtered list of integrators, optionally
 * narrowed by partition. GetElevatorCameraView groups the cameras on an elevator's reader by
 * integrator and marks which of them are already associated.
 */
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.APIKey.Client;
using ProtectorNet.WebServices.CameraIntegrationService.Model;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Camera Integration Service", "Manage third party camera integration with Protector.Net")]
    [FeatureGate(VendorFeatureFlags.Cameras)]
    public partial class CameraIntegrationController : SydeRo
    {


        [HttpPost("RemoveElevatorAssociation")]
        public async Task<ActionResult<RemoveElevatorAssociationResponse>> RemoveElevatorAssociation(int elevatorId, int id)
        {
            using var DbContext = await GetDb();
            var SessionContext = await GetAdminSession();

            // The elevator is reached only through non-soft-deleted elevator panels and only if
            // the admin holds one of the listed permissions on it. Associations and floors are
            // loaded eagerly because both are read after the save.
            var E = await DbContext.Panels.Where(t => t is ElevatorPanel).Include(a => (a as ElevatorPanel).Elevators).ThenInclude(e => e.Associations).Include(a => (a as ElevatorPanel).Elevators).ThenInclude(e => e.Floors).Select(a => (ElevatorPanel)a).FilterSoftDeleted().SelectMany(a => a.Elevators).FilterDevicesByPermission<Elevator, ElevatorPanel>(SessionContext, Permissions.EditMembers | Permissions.AddEditRemovePrivileges | Permissions.AddEditRemoveCards | Permissions.RemoteRelease).FilterSoftDeleted().Where(a => a.Id == elevatorId).FirstOrDefaultAsync();
            if (E == null)
            {
                // A missing elevator and one the admin may not act on both return the same
                // not-found error, keyed to ElevatorId.
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.ElevatorNotFound, new[] { "ElevatorId" }) });
            }

            // The matches are copied into a list first, so the removal loop does not enumerate the
            // navigation collection itself.
            var assocations = E.Associations.Where(a => a.CameraIntegratorId == id).ToList();
            foreach (var association in assocations)
            {
                DbContext.CameraAssociations.Remove(association);
            }
            // If no association matches, nothing is deleted, but the cache entries below are still
            // cleared and success is returned.
            await DbContext.SaveChangesAsync();
            // The caches are cleared after the save, so a later read rebuilds from saved data.
            // Keys are per tenant and per device; for example, elevator 5 gives
            // "Comm::CameraIntegration::Elevator::5".
            _panelDataManager.ClearCacheEntry(SessionContext.TenantId, $"Comm::CameraIntegration::Elevator::{E.Id}");
            if (E.ReaderId != null)
                _panelDataManager.ClearCacheEntry(SessionContext.TenantId, $"Comm::CameraIntegration::Reader::{E.ReaderId}");
            // Each floor of the elevator has its own cache entry, so each one is cleared
            // separately.
            foreach (var floor in E.Floors)
            {
                _panelDataManager.ClearCacheEntry(SessionContext.TenantId, $"Comm::CameraIntegration::Floor::{floor.Id}");
            }
            // The response only echoes the two input ids; it does not report how many associations
            // were removed.
            return new OkObjectResult(new RemoveElevatorAssociationResponse
            {
                ElevatorId = elevatorId,
                Id = id
            });
        }

        [HttpPost("GetCameraIntegrators")]
        public async Task<ActionResult<IPagedResultSet<CameraIntegrator>>> GetCameraIntegrators(int? partitionId, QueryCameraIntegrators request)
        {
            using var DbContext = await GetDb();
            var SessionContext = await GetAdminSession();

            // The base query holds only the integrators the admin may view camera systems for.
            IQueryable<CameraIntegrator> q = DbContext.CameraIntegrators.FilterActorByPermission(SessionContext, Permissions.View_Camera_Systems);
            // Any other flag value leaves the partition unfiltered, so the integrators the admin
            // may view in all partitions are returned.
            if (request.includePartition == PartitionIncludeFlag.IncludeSpecifiedPartition)
            {
                q = q.Where(a => a.PartitionId == partitionId);
            }
            else if (request.includePartition == PartitionIncludeFlag.ExcludeSpecifiedPartition)
            {
                q = q.Where(a => a.PartitionId != partitionId);
            }

            // The request object also supplies the paging input passed to FromQuery.
            var result = await GenericPagedResponse.FromQuery(q, request);
            return result;
        }


        [HttpPost("GetElevatorCameraView")]
        public async Task<ActionResult<CameraViewResponse>> GetElevatorCameraView(int id, ElevatorCameraList request)
        {
            using var DbContext = await GetDb();
            var SessionContext = await GetAdminSession();
            CameraViewResponse R = new CameraViewResponse();

            // The reader and its cameras are loaded eagerly, and the elevator must be visible to
            // the admin under the listed permissions.
            var E = await DbContext.Panels.Where(t => t is ElevatorPanel).Include(a => ((ElevatorPanel)a).Elevators).ThenInclude(e => e.Reader).ThenInclude(r => r.Cameras).SelectMany(a => ((ElevatorPanel)a).Elevators).FilterDevicesByPermission(SessionContext, Permissions.EditMembers | Permissions.AddEditRemovePrivileges | Permissions.AddEditRemoveCards | Permissions.RemoteRelease).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();
            if (E == null)
            {
                return await ReturnValidationError(id, Validation.ElevatorNotFound.AsValidationResult(nameof(id)));
            }
            // An elevator without a reader yields null here, which leaves the dictionary empty and
            // the response with no integrators.
            List<Camera> elevatorCameras = E.Reader?.Cameras.ToList();
            // The dictionary groups by the integrator entity itself. Within one tracking context,
            // EF Core returns one instance per integrator row, so cameras of the same integrator
            // land in the same list.
            Dictionary<CameraIntegrator, List<Camera>> dataStructure = new Dictionary<CameraIntegrator, List<Camera>>();
            if (elevatorCameras != null)
            {
                foreach (var elevatorCamera in elevatorCameras)
                {
                    if (!dataStructure.ContainsKey(elevatorCamera.Integrator))
                    {
                        dataStructure[elevatorCamera.Integrator] = new List<Camera>();
                    }
                    dataStructure[elevatorCamera.Integrator].Add(elevatorCamera);
                }
            }
            // Integrators are numbered 0, 1, 2 and so on in dictionary enumeration order. camSeq
            // restarts at 0 for each integrator.
            var sequence = 0;
            foreach (var integrator in dataStructure.Keys)
            {
                CameraViewResponse.Integrator I = new CameraViewResponse.Integrator
                {
                    Sequence = sequence++,
                    Id = integrator.Id,
                    Name = integrator.IntegratorName,
                    Partition = new ListMapping<Partition>() { id = integrator.PartitionId, value = integrator.Partition }
                };

                // The association lookup uses request.id rather than the id argument, and it runs
                // once per integrator.
                var assocations = await GetAssociatedElevatorCamerasIds(DbContext, request.id, integrator.Id);
                var camSeq = 0;
                foreach (var camera in dataStructure[integrator])
                {
                    // IsAssociated is true when this camera's CameraId appears among the ids
                    // returned for the current integrator.
                    var hasAssociation = assocations.Cast<int?>().Contains(camera.CameraId);

                    I.Cameras.Add(new CameraViewResponse.Camera { Sequence = camSeq++, CameraId = camera.CameraId, DeviceName = camera.DeviceName, IsAssociated = hasAssociation });
                }
                R.Integrators.Add(I);
            }
            return R;
        }

    }
}
