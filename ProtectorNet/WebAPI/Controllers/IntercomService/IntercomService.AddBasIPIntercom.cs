/*
 * Registers a new intercom and its integration record in one request, after a series of checks
 * that each return early with an error. The admin session is fetched first, and its permissions
 * scope every site, recording server, door and elevator lookup. Entities are only added to the
 * database context after all checks pass, so any early return leaves nothing tracked or saved.
 * After saving, if the target recording server has a live session, the new integration and
 * intercom are queued to it under a fresh config id, which the response returns along with the
 * intercom id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public partial class IntercomService : SydeRo
{
    [HttpPost("/api/Intercoms/BasIP")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CameraConfigResponse>> AddBasIPIntercom([FromBody] AddIntercomRequest request)
    {
        // The session is needed before any query because the permission filters and the
        // recording-session lookup at the end both read from it.
        HCCustomSession session = await GetAdminSession();
            await using MainDatabaseContext context = await GetDb();
            // The vendor feature gate answers with 404 rather than a validation error, so the
            // endpoint looks absent when this integration type is disabled.
            if (!_vendorFeatures.IntercomIntegrators.Contains(IntercomIntegrationType.BasIP))
            {
                return NotFound();
            }

            // The matched model is kept because its Type later becomes the intercom's
            // InterfaceType.
            var model = _intercomModelManager.GetModels().FirstOrDefault(m => m.Model == request.Model);
            if (model is null)
            {
                return await ReturnValidationError(request, new ValidationResult("Model not found"));
            }

            Site? site = await context.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites).FirstOrDefaultAsync(e => e.Id == request.SiteId);
            if (site == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteNotFound));
            }

            var recordingServer = await context.RecordingServers.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Camera_Systems).FirstOrDefaultAsync(e => e.Id == request.RecordingServerId);

            if (recordingServer == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound));
            }

            // Because the site and server must share a partition, the door and elevator checks
            // below can use the server's PartitionId and still match the site.
            if (recordingServer.PartitionId != site.PartitionId)
            {
                return await ReturnValidationError(request, new ValidationResult("Recording Server must belong to same partition as the selected site.", new[] { nameof(request.RecordingServerId) }));
            }

            // Address uniqueness is scoped to one recording server, so the same address may exist
            // on a different server.
            var address = ValidateHTTPAddress(request.IpAddress);
            var sameAddressExists = await context.IntercomIntegrations.FilterSoftDeleted().AnyAsync(e => e.Address.ToLower() == address.ToLower() && e.RecordingServerId == request.RecordingServerId);
            if (sameAddressExists)
            {
                return await ReturnValidationError(request, new ValidationResult("Intercom with the same address already exists on the Recording Server.", new[] {nameof(IntercomIntegration.Address)}));
            }

            // Null, zero and negative ids all mean no primary SIP host. For example, PrimarySIPId
            // = 0 skips the lookup and leaves PrimarySIPId unset on the integration.
            bool primarySIPIdSpecified = request.PrimarySIPId is not null && request.PrimarySIPId > 0;
            if (primarySIPIdSpecified)
            {
                // The host must belong to the SIP service of the chosen recording server, not just
                // exist somewhere.
                bool primarySIPExists = await context.RecordingServers.Where(e => e.Id == request.RecordingServerId).Select(e => e.SIPService).
                    AnyAsync(e => e.Hosts.Any(e => e.Id == request.PrimarySIPId));
                if (!primarySIPExists)
                {
                    return await ReturnValidationError(request, new ValidationResult("Primary Outbound SIP host not found"));
                }

            }

            // Extensions must be unique among all intercoms whose integration points at the same
            // recording server.
            var intercomExists = await context.Intercoms.FilterSoftDeleted().AnyAsync(e => e.Integration.RecordingServerId == request.RecordingServerId && e.Extension == request.Extension);
            if (intercomExists)
            {
                return await ReturnValidationError(request, new ValidationResult($"Extension '{request.Extension}' is already in use by another device.", new List<string> {nameof(request.Extension)}));
            }

            var integration = new IntercomIntegration()
            {
                IntegrationType = IntercomIntegrationType.BasIP,
                Name = request.Name,
                CreatedOn = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                Address = address,
                Username =  request.Username,
                Password = request.Password,
                RecordingServerId = request.RecordingServerId
            };

            if (primarySIPIdSpecified)
            {
                // Value is only read here when the flag above has already shown the id is
                // non-null.
                integration.PrimarySIPId = request.PrimarySIPId!.Value;
            }

            // When the request gives no Secret, a 24-character one from GeneratePassword(24) is
            // used instead.
            var intercom = new Db.Intercoms.Intercom()
            {
                Name = request.Name,
                Description = request.Description,
                Model = request.Model,
                CreatedOn = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                InterfaceType = model.Type,
                SiteId = request.SiteId,
                Integration = integration,
                SerialNumber = request.SerialNumber,
                FirmwareVersion = request.FirmwareVersion,
                MacAddress = request.MacAddress,
                Extension = request.Extension,
                Config = request.Config,
                Secret = request.Secret ?? GeneratePassword(24),
                Doors = new(),
                Elevators = new(),
            };

            // Each door is queried on its own and must pass the permission filter and sit under a
            // panel in the server's partition. The first failure returns before anything is added
            // to the context. Repeated door ids are not merged, so each one adds another
            // association.
            foreach (var door in request.Doors)
            {
                bool doorExists = await context.Doors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.View_Sites).AnyAsync(e => e.ParentPanel.PartitionId == recordingServer.PartitionId && e.Id == door.Id);
                if (!doorExists)
                {
                    return await ReturnValidationError($"Door {door.Id} does not exist");
                }

                intercom.Doors.Add(new IntercomDoorAssociation()
                {
                    DoorId = door.Id,
                    DTMFCode = door.Code,
                    UnlockDelay = door.UnlockDelay
                });
            }

            // Elevators follow the same rules as doors: a per-item query, a partition match and an
            // early return on the first miss.
            foreach (var elevator in request.Elevators)
            {
                bool elevatorExists = await context.Elevators.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.View_Sites).AnyAsync(e => e.ParentPanel.PartitionId == recordingServer.PartitionId && e.Id == elevator.Id);
                if (!elevatorExists)
                {
                    return await ReturnValidationError($"Elevator {elevator.Id} does not exist");
                }

                intercom.Elevators.Add(new IntercomElevatorAssociation()
                {
                    ElevatorId = elevator.Id,
                    DTMFCode = elevator.Code,
                    UnlockDelay = elevator.UnlockDelay
                });
            }

            // The integration is added explicitly as well as through intercom.Integration, so both
            // are tracked by the same context.
            context.IntercomIntegrations.Add(integration);
            context.Intercoms.Add(intercom);
            // The response reads intercom.Id after this call, so this save has to complete before
            // the response is built.
            await _adminActivityFactory.SaveLinked(context, intercom, CommonActors.ActivityType.Added);
            Guid? configId = null;

            // ConfigId stays null when no session exists for this tenant and server, or when the
            // stored session is not a RecordingSession.
            if (_recordingSessionStore.TryGetSession(session.TenantId, request.RecordingServerId, out var rec)
                && rec is RecordingSession serverSession)
            {
                // A single Guid keys the user's config token and both config entries, so the
                // server can fetch the integration and the intercom together.
                configId = Guid.NewGuid();
                serverSession.AddConfigToken(session.UserName, configId.Value);
                serverSession.Config.Add(configId.Value, integration);
                serverSession.Config.Add(configId.Value, intercom);
            }

            return Ok(new CameraConfigResponse()
            {
                Id = intercom.Id,
                ConfigId = configId
            });
    }
}
