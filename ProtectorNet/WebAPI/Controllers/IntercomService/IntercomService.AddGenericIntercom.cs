/*
 * Registers a generic SIP intercom. The request is checked against the database in a fixed order,
 * and the first failure is returned as a validation error. If all checks pass, the code builds an
 * integration record and an intercom that references it, then adds both with an admin activity
 * entry. When a recording session is open for the tenant and server, it also queues both objects
 * for configuration under one new token. Every lookup skips soft-deleted rows and is limited by
 * the caller's admin-session permissions.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public partial class IntercomService
{
    /// <summary>
    /// Add a managed generic intercom into the Protector.NET system
    /// </summary>
    /// <response code="200">Created response</response>
    [HttpPost("/api/Intercoms/Generic")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CameraConfigResponse>> AddGenericIntercom([FromBody] AddGenericIntercomRequest request)
    {
        var mySession = await GetAdminSession();
        using var db = await GetDb();

        // When the vendor lacks the generic integrator, the code returns a bare 404 rather than a
        // validation error, so the endpoint looks absent.
        if (!_vendorFeatures.IntercomIntegrators.Contains(IntercomIntegrationType.Generic))
        {
            return NotFound();
        }

        Site? site = await db.Sites.FilterSoftDeleted().FilterActorByPermission(mySession, Permissions.View_Sites)
         .FirstOrDefaultAsync(e => e.Id == request.SiteId);
        if (site == null)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.SiteNotFound));
        }

        RecordingServer? recordingServer = await db.RecordingServers.FilterSoftDeleted().FilterActorByPermission(mySession, Permissions.View_Camera_Systems)
            .FirstOrDefaultAsync(e => e.Id == request.RecordingServerId);
        if (recordingServer == null)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound));
        }

        // Doors and elevators are later matched against the recording server's partition, so this
        // equality also binds them to the site's partition.
        if (recordingServer.PartitionId != site.PartitionId)
        {
            return await ReturnValidationError(request, new ValidationResult("Recording Server must belong to same partition as the selected site.", new List<string> { "RecordingServerId" }));
        }

        if (request.PrimarySIPId > 0 && !await db.RecordingServers
            .Where(e => e.Id == request.RecordingServerId)
            .Select(e => e.SIPService)
            .AnyAsync(e => e.Hosts.Any(e => e.Id == request.PrimarySIPId)))
        {
            return await ReturnValidationError(request, new ValidationResult("Primary Outbound SIP host not found"));
        }

        // Extensions only have to be unique among non-deleted intercoms on the same recording
        // server. For example, extension 100 is rejected if server 5 already uses it, but it is
        // accepted for server 6.
        if (await db.Intercoms.FilterSoftDeleted()
            .Where(e => e.Integration.RecordingServerId == request.RecordingServerId && e.Extension == request.Extension).AnyAsync())
        {
            return await ReturnValidationError(request, new ValidationResult($"Extension '{request.Extension}' is already in use by another device.", new List<string> { "Extension" }));
        }

        IntercomIntegration integration = new IntercomIntegration
        {
            IntegrationType = IntercomIntegrationType.Generic,
            Name = request.Name,
            CreatedOn = DateTime.UtcNow,
            LastUpdated = DateTime.UtcNow,
            RecordingServerId = request.RecordingServerId
        };

        if (request.PrimarySIPId > 0) 
        { 
            integration.PrimarySIPId = request.PrimarySIPId.Value;
        }

        // When the request gives no secret, GeneratePassword(24) supplies one.
        Intercom intercom = new Intercom
        {
            Name = request.Name,
            Description = request.Description,
            CreatedOn = DateTime.UtcNow,
            LastUpdated = DateTime.UtcNow,
            InterfaceType = IntercomInterfaceType.SIP,
            SiteId = request.SiteId,
            Integration = integration,
            Doors = new(),
            Elevators = new(),
            Extension = request.Extension,
            Secret = request.Secret ?? GeneratePassword(24)
        };


        // Check and add doors
        foreach (IntercomDeviceAssociation door in request.Doors)
        { 
            // Each door must be non-deleted, visible under both permissions and on a panel in the
            // recording server's partition. The first failing door ends the request before
            // anything is added to the context. Repeated door ids are not rejected, and each one
            // adds its own association.
            if (!(await db.Doors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(mySession, Permissions.View_Doors, Permissions.View_Sites)
                .AnyAsync(e => e.ParentPanel.PartitionId == recordingServer.PartitionId && e.Id == door.Id)))
            {
                return await ReturnValidationError($"Door {door.Id} does not exist");
            }

            intercom.Doors.Add(new IntercomDoorAssociation { DoorId = door.Id, DTMFCode = door.Code, UnlockDelay = door.UnlockDelay });
        }

        // Check and add elevators
        foreach (IntercomDeviceAssociation elevator in request.Elevators)
        {
            // These elevator checks follow the same rules as the door checks, but use the
            // elevator-control permission.
            if (!(await db.Elevators.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(mySession, Permissions.View_Elevators, Permissions.View_Sites)
                .AnyAsync(e => e.ParentPanel.PartitionId == recordingServer.PartitionId && e.Id == elevator.Id)))
            {
                return await ReturnValidationError($"Elevator {elevator.Id} does not exist");
            }

            intercom.Elevators.Add(new IntercomElevatorAssociation { ElevatorId = elevator.Id, DTMFCode = elevator.Code, UnlockDelay = elevator.UnlockDelay });
        }

        // Entities are added only after every check has passed, so a validation failure leaves the
        // context unchanged.
        db.IntercomIntegrations.Add(integration);
        db.Intercoms.Add(intercom);
        await _adminActivityFactory.SaveLinked(db, intercom, ActivityType.Added);

        Guid? configToken = null;
        // Queueing happens only when a session exists and is the concrete RecordingSession.
        // Otherwise the intercom is still saved, but configToken stays null.
        if (_recordingSessionStore.TryGetSession(mySession.TenantId, request.RecordingServerId, out IRecordingSession recordingSession) &&
            recordingSession is RecordingSession rs)
        {
            // Queue config items for update.
            configToken = Guid.NewGuid();
            // The token is registered to the user before the integration and intercom are queued
            // under it.
            rs.AddConfigToken(mySession.UserName, configToken.Value);
            rs.Config.Add(configToken.Value, integration);
            rs.Config.Add(configToken.Value, intercom);
        }

        // A null ConfigId tells the caller that no configuration was queued.
        return Ok(new CameraConfigResponse
        {
            Id = intercom.Id,
            ConfigId = configToken
        });
    }
}
