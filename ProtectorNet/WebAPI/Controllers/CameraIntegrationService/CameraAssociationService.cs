/*
 * Answers read-only requests about which cameras are linked to which doors and elevators, always
 * against the database returned by GetDb and the session from GetAdminSession.
 * QueryCameraAssociations loads one camera with its associations and maps each to a device type,
 * id and name. QueryCamerasForDoor and QueryCameraForDoorById first find a permitted door, then
 * project matching cameras into CameraAssociationViewModel. A camera matches when it shares the
 * door's partition and camera integrator and is enabled. Each view model shows whether the camera
 * is linked to that door and with which preset. Each request opens and disposes its own database
 * context.
 */
namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    using ProtectorNet.ACE.Server;
    using ProtectorNet.AdminActivity;
    using ProtectorNet.Auth.Abstract;
    using ProtectorNet.CommonActors;
    using ProtectorNet.Controllers;
    using ProtectorNet.Db;
    using ProtectorNet.Lang;
    using ProtectorNet.MultiTenant.Database;
    using ProtectorNet.WebAPI.Common;
    using ProtectorNet.WebAPI.Common.DTOs;
    using System.Threading.Tasks;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.Generic;
    using ProtectorNet.WebServices;
    using ProtectorNet.WebServices.CameraIntegrationService;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using System.Linq;
    using ProtectorNet.Cameras.Abstract.Recording;
    using ProtectorNet.DateHelpers;
    using System.Threading;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.FeatureManagement.Mvc;
    using ProtectorNet.Cameras.Abstract;
    using ProtectorNet.StatusManager.Abstract;
    using ProtectorNet.Health.Abstract;

    /// <summary>
    /// Manages the CameraAssociation table that controls what camera
    ///  is associated with a door and its preset
    /// </summary>
    public partial class CameraAssociationService : SydeRo
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IRecordingSessionStore _recordingSessionStore;
        private readonly IStatusTracker _statusTracker;
        private readonly IPanelDataManager _panelDataManager;

        /// <summary>
        /// The tenant, database, linking, activity and privilege services go to SydeRo, and
        /// the four remaining services are kept in fields.
        /// </summary>
        public CameraAssociationService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IPanelDataManager panelDataManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, ITimeProvider timeProvider, IRecordingSessionStore recordingSessionStore, IStatusTracker statusTracker)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _recordingSessionStore = recordingSessionStore;
            _statusTracker = statusTracker;
            _panelDataManager = panelDataManager;
        }

        [HttpGet("/api/Cameras/{Id}/Associations")]
        public async Task<IActionResult> QueryCameraAssociations([FromRoute] int id, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Associations are included three times so that Door, Elevator and MonitoredDoor are loaded through
            // ThenInclude. The camera must pass FilterSoftDeleted and FilterActorByPermission with
            // Permissions.View_Cameras before the id match, so a camera the session may not see gives the
            // same not-found result as a missing id.
            var camera = await db.AllCameras.Include(e => e.Associations).ThenInclude(e => e.Door).Include(e => e.Associations).ThenInclude(e => e.Elevator).Include(e => e.Associations).ThenInclude(e => e.MonitoredDoor).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Cameras).Where(e => e.Id == id).FirstOrDefaultAsync();

            if (camera == null)
                return ReturnNotFoundError(nameof(id), id);

            var associations = new List<CameraAssocationResponse>();
            foreach (var e in camera.Associations)
            {
                var assoc = new CameraAssocationResponse() { IsPrimary = e.IsPrimary, Preset = e.CameraPreset };
                // The checks are ordered, and the first match wins. A linked door that exists and
                // is not deleted comes first, then a linked elevator under the same test, then the
                // monitored door. For example, an association whose DoorId points at a deleted
                // door but which has a MonitoredDoorId set is reported as that monitored door.
                if (e.DoorId != null && e.Door is { } doorObj && !doorObj.Deleted)
                {
                    assoc.DeviceType = "Door";
                    assoc.DeviceId = e.DoorId.Value;
                    assoc.DeviceName = doorObj.Name;
                }
                else if (e.ElevatorId != null && e.Elevator is { } elObj && !elObj.Deleted)
                {
                    assoc.DeviceType = "Elevator";
                    assoc.DeviceId = e.ElevatorId.Value;
                    assoc.DeviceName = elObj.Name;
                }
                else if (e.MonitoredDoorId != null)
                {
                    assoc.DeviceType = "Door";
                    assoc.DeviceId = e.MonitoredDoorId.Value;
                    assoc.DeviceName = e.MonitoredDoor.Name;
                }
                else
                    continue;
                // An association that matched none of the branches was skipped by the continue
                // above. The list therefore holds only links that resolved to a device, and it may
                // be empty even when the camera has associations.
                associations.Add(assoc);
            }
            
            return Ok(new GenericListResponse<CameraAssocationResponse>(associations));
        }

        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        [HttpGet("/api/Doors/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilterAttribute()]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> QueryCamerasForDoor([FromRoute] int id, [FromQuery] GenericPagedRequest<CameraAssociationViewModel> request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            
            // The door is reached through non-deleted panels and then filtered again for itself,
            // so both the panel and the door must be undeleted. The permission filter asks for
            // Read or Write together with Security or All. ParentPanel is included because its
            // PartitionId selects the candidate cameras below.
            var door = await db.Panels.FilterSoftDeleted().SelectMany(a => a.Doors).FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Manage_Door_Cameras, Permissions.View_Cameras).FilterSoftDeleted().Include(a=> a.ParentPanel).Where(a => a.Id == id).FirstOrDefaultAsync();
            if (door == null)
            {
                // An unknown or hidden door is reported as a validation error on the Id field, not
                // as a 404.
                return await ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.DoorNotFound, new[] { "Id" }) });
            }
            
            // A door with no integrator is treated as integrator 0, so only cameras whose
            // CameraIntegratorId is 0 match it.
            var integratorId = door.CameraIntegratorId != null ? door.CameraIntegratorId.Value : 0;
            // The caller's filter is applied before the projection. The ThirdPartyCamera fields
            // fall back to empty strings. The LocalCamera fields fall back to profile ids of 0,
            // with SupportPTZ set to true. Preset takes the first association with this door: a
            // stored "3" gives "3" and a stored "0" gives "1". A camera with no association to
            // this door gets null, because null is not equal to "0".
            var query = db.AllCameras.FilterSoftDeleted().Include(e=>e.PTZPresets).Where(a => a.PartitionId == door.ParentPanel.PartitionId && a.Enable == true && a.CameraIntegratorId == integratorId).OptionalFilter(request.Filter).Select(a => new CameraAssociationViewModel
            {
                Name = a.Name,
                Abilities = a.Abilities,
                Id = a.Id,
                Manufacturer = a.Manufacturer,
                Model = a.Model,
                SourceId = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).SourceId : "",
                SourceAddr = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).SourceAddr : "",
                ServerName = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).ServerName : "",
                IsAssigned = a.Associations.Where(b=>b.DoorId == door.Id).Any(),
                Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c=>c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                CameraIntegratorId = a.CameraIntegratorId,
                PartitionId = a.PartitionId,
                PTZPresets = a.PTZPresets.ToList(),
                PrimaryProfileId = (a as LocalCamera) != null ? (a as LocalCamera).PrimaryProfileId : 0,
                SecondaryProfileId = (a as LocalCamera) != null ? (a as LocalCamera).SecondaryProfileId : 0,
                SupportPTZ = (a as LocalCamera) != null ? (a as LocalCamera).SupportPTZ : true,
            });

            // When the request gives no order, the page is sorted by camera Name ascending.
            return new OkObjectResult(await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, nameof(CameraAssociationViewModel.Name))));
        }

        [HttpGet("/api/Doors/{DoorId}/Cameras/{CameraId}")]
        public async Task<ActionResult<GenericPagedResponse<CameraAssociationViewModel>>> QueryCameraForDoorById([FromRoute] int doorId, [FromRoute] int cameraId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The door lookup has the same shape as in QueryCamerasForDoor but uses the
            // FilterActorByPermission overload. That overload checks the permission against the
            // parent panel's partition and the door id.
            var door = await db.Panels.FilterSoftDeleted().SelectMany(a => a.Doors).FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.Manage_Door_Cameras, Permissions.View_Cameras).FilterSoftDeleted().Include(a => a.ParentPanel).Where(a => a.Id == doorId).FirstOrDefaultAsync();

            // Here a missing or hidden door gives a 404 whose body is the requested door id.
            if (door == null)
                return new NotFoundObjectResult(doorId);

            // The camera must meet the same partition, enabled and integrator rules as in the
            // list, plus the id match. The view model carries the same fallbacks and the same "0"
            // to "1" preset rule.
            var integratorId = door.CameraIntegratorId != null ? door.CameraIntegratorId.Value : 0;
            var query = db.AllCameras.FilterSoftDeleted().Where(a => a.PartitionId == door.ParentPanel.PartitionId && a.Enable == true && a.CameraIntegratorId == integratorId && a.Id == cameraId).Select(a => new CameraAssociationViewModel
            {
                Name = a.Name,
                Abilities = a.Abilities,
                Id = a.Id,
                Manufacturer = a.Manufacturer,
                Model = a.Model,
                SourceId = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).SourceId : "",
                SourceAddr = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).SourceAddr : "",
                ServerName = (a as ThirdPartyCamera) != null ? (a as ThirdPartyCamera).ServerName : "",
                IsAssigned = a.Associations.Where(b => b.DoorId == door.Id).Any(),
                Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                CameraIntegratorId = a.CameraIntegratorId,
                PartitionId = a.PartitionId,
                PrimaryProfileId = (a as LocalCamera) != null ? (a as LocalCamera).PrimaryProfileId : 0,
                SecondaryProfileId = (a as LocalCamera) != null ? (a as LocalCamera).SecondaryProfileId : 0,
                SupportPTZ = (a as LocalCamera) != null ? (a as LocalCamera).SupportPTZ : true,
            });

            // A camera id that does not pass these filters is not a 404. The result is still 200,
            // with a null item wrapped in GenericFindResponse.
            return new OkObjectResult(new GenericFindResponse<CameraAssociationViewModel>(await query.FirstOrDefaultAsync()));
        }

    }
}
