/*
 * Registers a new intercom device together with its integration record for one recording server
 * through an admin-only POST endpoint. The request passes a fixed chain of checks, each returning
 * a validation error or 404 on failure: integration availability, model, site, recording server,
 * partition match, address and extension uniqueness, SIP host, and every linked door and elevator.
 * Nothing is added to the database context until all checks pass, so an early return leaves
 * nothing to save. After saving, the new integration and device are also registered under one
 * fresh GUID in a live recording session for that tenant and server, if one exists.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public partial class IntercomService : SydeRo
    {
        [HttpPost("/api/Intercoms/Akuvox")]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<CameraConfigResponse>> AddAkuvoxIntercom(
            [FromBody] AddIntercomRequest request)
        {
            // The session drives every permission filter below and supplies the tenant and user
            // name used for the recording session at the end.
            var session = await GetAdminSession();

            // The context is disposed when the using block ends, so any early return drops the
            // unsaved integration and device built below.
            using (var dbContext = await GetDb())
            {

                // This availability check runs before any request validation, so a disabled
                // integration yields 404 even for an invalid request.
                if (!_vendorFeatures.IntercomIntegrators.Contains(IntercomIntegrationType.Akuvox))
                {
                    return NotFound();
                }

                var model = _intercomModelManager.GetModels().FirstOrDefault(m => m.Model == request.Model);
                if (model == null)
                {
                    if (_intercomOptions.IgnoreAkuvoxModelCheck)
                    {
                        model = new IntercomModel
                        {
                            Model = request.Model,
                            Name = request.Model,
                            IntegrationType = IntercomIntegrationType.Akuvox,
                            Type = IntercomInterfaceType.SingleButton
                        };
                    }
                    else
                    {
                        return await ReturnValidationError(request, new ValidationResult("Model not found"));
                    }
                }

                // A site that is soft-deleted or not writable by this session gives the same
                // not-found error as one that does not exist.
                var site = await dbContext.Sites.FilterSoftDeleted().FilterActorByPermission(session,
                    Permissions.View_Sites)
                    .Where(e => e.Id == request.SiteId)
                    .FirstOrDefaultAsync();

                if (site == null)
                {
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.SiteNotFound));
                }

                // The recording server is looked up with the recording-servers permission; a
                // missing or inaccessible server reports the integrator-not-found message.
                var recordingServer = await dbContext.RecordingServers.FilterSoftDeleted()
                    .FilterActorByPermission(session,
                    Permissions.View_Camera_Systems)
                        .Where(e => e.Id == request.RecordingServerId)
                        .FirstOrDefaultAsync();
                if (recordingServer == null)
                {
                    return await ReturnValidationError(request,
                       new ValidationResult(Validation.CameraIntegratorNotFound));
                }

                // For example, a site in partition 3 and a server in partition 4 fail here, with
                // the error tied to the RecordingServerId field. Passing this check also lets the
                // door and elevator filters below use the server's partition as the site's
                // partition.
                if (recordingServer.PartitionId != site.PartitionId)
                {
                    return await ReturnValidationError(request,
                       new ValidationResult("Recording Server must belong to same partition as the selected site.",
                       new[] { nameof(request.RecordingServerId) })); 
                }

                // Address uniqueness is scoped to one recording server, so the same address on a
                // different server is allowed. The request address is compared as it is stored
                // (ValidateHTTPAddress), both lowercased.
                var address = ValidateHTTPAddress(request.IpAddress);
                if (await dbContext.IntercomIntegrations.FilterSoftDeleted()
                    .Where(e => e.Address.ToLower() == address.ToLower() &&
                e.RecordingServerId == request.RecordingServerId).AnyAsync())
                {
                    return await ReturnValidationError(request, 
                        new ValidationResult($"Intercom with the same address already exists on the Recording Server.",
                        new[] { "Address" }));
                }

                // PrimarySIPId is nullable, so null, 0 and negative values all mean no SIP host.
                // For example, null > 0 is false, while 5 turns the check on.
                var useSIP = request.PrimarySIPId > 0;
                if (useSIP)
                {
                    // The host must belong to the SIP service of this request's recording server;
                    // a valid host id from another server fails.
                    if (!await dbContext.RecordingServers.Where(e => e.Id == request.RecordingServerId)
                        .Select(e => e.SIPService).Where(e => e.Hosts.Any(h => h.Id == request.PrimarySIPId)).AnyAsync())
                    {
                        return await ReturnValidationError(request,
                            new ValidationResult($"Primary Outbound SIP host not found"));
                    }
                }
                // The address stored is the result of ValidateHTTPAddress, as in the uniqueness
                // query above.
                var integration = new IntercomIntegration
                {
                    IntegrationType = IntercomIntegrationType.Akuvox,
                    Name = request.Name,
                    CreatedOn = DateTime.UtcNow,
                    LastUpdated = DateTime.UtcNow,
                    Address = address,
                    Username = request.Username,
                    Password = request.Password,
                    RecordingServerId = request.RecordingServerId
                };

                if (request.PrimarySIPId > 0)
                {
                    integration.PrimarySIPId = request.PrimarySIPId.Value;
                }

                // Extensions are unique per recording server across all non-deleted intercoms,
                // reached through each intercom's integration.
                if (await dbContext.Intercoms.FilterSoftDeleted()
                    .Where(e => e.Integration.RecordingServerId == request.RecordingServerId
                    && e.Extension == request.Extension).AnyAsync())
                {
                    return await ReturnValidationError(request,
                        new ValidationResult($"Extension '{request.Extension}' is already in use by another device.",
                        new List<string> { nameof(request.Extension) }));
                }

                var device = new Intercom
                {
                    Name = request.Name,
                    Description = request.Description,
                    Model = request.Model,
                    CreatedOn = DateTime.UtcNow,
                    LastUpdated = DateTime.UtcNow,
                    InterfaceType = model.Type,
                    SiteId = request.SiteId,
                    Integration = integration,
                    Config = request.Config,
                    SerialNumber = request.SerialNumber,
                    FirmwareVersion = request.FirmwareVersion,
                    MacAddress = request.MacAddress,
                    Extension = request.Extension,
                    Secret = request.Secret ?? GeneratePassword(24),
                    Doors = new List<IntercomDoorAssociation>(),
                    Elevators = new List<IntercomElevatorAssociation>()
                };

                // Each door is checked on its own. It must be non-deleted, writable through the
                // doors permission, and on a panel in the server's partition. The first failing id
                // ends the request. Repeated ids in the request each add their own association.
                foreach (var door in request.Doors)
                {
                    var found = await dbContext.Doors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session,
                    Permissions.View_Doors, Permissions.View_Sites)
                    .Where(e => e.ParentPanel.PartitionId == recordingServer.PartitionId
                    && e.Id == door.Id).AnyAsync();
                    if (!found)
                    {
                        return await ReturnValidationError($"Door {door.Id} does not exist");
                    }

                    device.Doors.Add(new IntercomDoorAssociation
                    {
                        DoorId = door.Id,
                        DTMFCode = door.Code,
                        UnlockDelay = door.UnlockDelay
                    });
                }

                // Elevators follow the same rules as doors, using the elevators permission and
                // elevator panels.
                foreach (var elevator in request.Elevators)
                {
                    var found = await dbContext.Elevators.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session,
                    Permissions.View_Elevators, Permissions.View_Sites)
                    .Where(e => e.ParentPanel.PartitionId == recordingServer.PartitionId
                    && e.Id == elevator.Id).AnyAsync();
                    if (!found)
                    {
                        return await ReturnValidationError($"Elevator {elevator.Id} does not exist");
                    }
                    device.Elevators.Add(new IntercomElevatorAssociation
                    {
                        ElevatorId = elevator.Id,
                        DTMFCode = elevator.Code,
                        UnlockDelay = elevator.UnlockDelay
                    });
                }

                // Both entities are added only now, after every check has passed.
                dbContext.IntercomIntegrations.Add(integration);
                dbContext.Intercoms.Add(device);

                // The device is saved with a Post activity type. Its Id is read only after this
                // step.
                await _adminActivityFactory.SaveLinked(dbContext, device, CommonActors.ActivityType.Added);

                 // configId stays null when no live session exists, so the response then carries
                 // no ConfigId.
                 Guid? configId = default;
                // Add the config in here
                if (_recordingSessionStore.TryGetSession(session.TenantId, 
                    request.RecordingServerId, out var recordingSession)
                    && recordingSession is RecordingSession rs)
                {
                    // One GUID keys the user's config token and both config entries, so the
                    // integration and device are registered as a pair.
                    configId = Guid.NewGuid();
                    rs.AddConfigToken(session.UserName, configId.Value);
                    rs.Config.Add(configId.Value, integration);
                    rs.Config.Add(configId.Value, device);
                }
                return Ok(new CameraConfigResponse { Id = device.Id, ConfigId = configId });
            }
        }
    }
}
