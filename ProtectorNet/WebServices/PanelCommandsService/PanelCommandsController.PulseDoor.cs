/*
 * Sends a momentary pulse to the doors and locksets the caller may pulse, within a site or among
 * the requested ids, and logs an activity for each panel door. Five device kinds are each filtered
 * by the Pulse_Door permission: panel doors grouped by panel MAC address, Schlage locks, DSR
 * access points, Evo-Saffire locksets and lockset integration doors. Panel doors go out in one web
 * link call, while the other kinds are started as background tasks or queued work items that this
 * request does not await. A running total of dispatched devices is compared with the number of
 * requested ids only after the activity records are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.ModelBinder;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Utilities.Queueing;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService;

public partial class PanelCommandsController : SydeRo
{
    /// <summary>
    /// Requires ManualLockControl OR SetLockDownSecurityMode at any partition. (mutation)
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Pulse_Door)]
    [HttpPost("/api/PanelCommands/PulseDoor")]
    [HttpPost("/api/PanelCommands/PulseSchlageLockset")]
    [HttpPost("/api/PanelCommands/PulseEvoSaffireLockset")]
    [HttpPost("/api/PanelCommands/PulseLocksetIntegrationDoor")]
    [HttpPost("/api/PanelCommands/{siteId}/PulseDoor")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<PulseDoorResponse>> PulseDoor([FromRoute] int? siteId, [FromBody] PulseDoor request)
    {
        using var db = await GetDb();

        // The session's permissions filter every device query below, and its TenantId addresses
        // every command that is sent.
        var session = await GetAdminSession();

        // This query is only composed here and runs only when a branch adds ToListAsync.
        var sitePanels = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

        Dictionary<string, List<Door>> panelCollection;

        var pulsedLocks = new Dictionary<string, string>();

        var pulsedDsr = new List<DSRAccessPoint>();

        var evoSaffirePulse = new List<string>();

        var pulsedLocksIntegration = new List<LocksetIntegrationDoor>();

        // A route siteId takes precedence, and any DoorIds in the body are then ignored.
        if (siteId.HasValue)
        {
            // Only this branch leaves out panels whose model is "Evo-Saffire". Include loads
            // ParentPanel so the doors can be grouped by PanelMacAddress.
            var doors = await sitePanels.Where(a => a.SiteId == siteId)
                .Where(t => t is DoorPanel && t.PanelModel != "Evo-Saffire")
                .Select(a => (DoorPanel)a)
                .SelectMany(a => a.Doors).Include(e => e.ParentPanel)
                .Where(t => t is Door)
                .Select(a => (Door)a)
                .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Pulse_Door)
                .FilterSoftDeleted()
                .ToListAsync();

            panelCollection = doors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

            // The key joins gateway serial and link id, so one link id on two gateways gives two
            // entries. For example, serial G1 and link L7 give "G1:L7" with value L7, and the
            // serial is split back out when the pulse is sent.
            pulsedLocks = await db.SchlageLocks
                                            .Where(e => e.ParentPanel!.SiteId == siteId)
                                            .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.Pulse_Door)
                                            .FilterSoftDeleted()
                                            .ToDictionaryAsync(a => $"{a.GatewaySerialNumber}:{a.LinkId}", a => a.LinkId);

            pulsedDsr = await db.DSRAccessPoint
                                            .Where(e => e.ParentPanel!.SiteId == siteId)
                                            .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.Pulse_Door)
                                            .FilterSoftDeleted()
                                            .ToListAsync();

            // Only the device ids are kept, because the whole list is later passed to PulseDoors
            // in one call.
            evoSaffirePulse = await db.EvoSaffireLocksets
                                                    .Where(e => e.ParentPanel!.SiteId == siteId)
                                                    .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.Pulse_Door)
                                                    .Select(e => e.KabaEvoDeviceId!)
                                                    .ToListAsync();

            // The ContinueWith step runs in memory after the query and drops doors missing either
            // external id, since the integration payload carries both.
            pulsedLocksIntegration = await db.Set<LocksetIntegrationDoor>()
                .Where(d => d.ParentPanel!.SiteId == siteId)
                .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, Permissions.Pulse_Door)
                .FilterSoftDeleted()
                .AsNoTracking()
                .ToListAsync()
                .ContinueWith(t => t.Result.Where(x => !string.IsNullOrWhiteSpace(x.ParentExternalDeviceId) && !string.IsNullOrWhiteSpace(x.ExternalDeviceId)).ToList());
        }
        else if (request.DoorIds is { Count: > 0 })
        {
            // Copied to an array so Contains can be translated into the database query.
            var targetDoorIds = request.DoorIds.ToArray();

            var doors = await sitePanels
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors).Include(e => e.ParentPanel)
                .Where(t => t is Door)
                .Select(a => (Door)a)
                .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Pulse_Door)
                .Where(a => targetDoorIds.Contains(a.Id))
                .FilterSoftDeleted()
                .ToListAsync();

            panelCollection = doors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

            // Each device table is matched against the same id array, so any id can select a
            // device of any of the five kinds.
            pulsedLocks = await db.SchlageLocks
                    .Where(e => targetDoorIds.Contains(e.Id))
                    .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.Pulse_Door)
                    .FilterSoftDeleted()
                .ToDictionaryAsync(a => $"{a.GatewaySerialNumber}:{a.LinkId}", a => a.LinkId);

            pulsedDsr = await db.DSRAccessPoint
                                            .Where(e => targetDoorIds.Contains(e.Id))
                                            .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.Pulse_Door)
                                            .FilterSoftDeleted()
                                            .ToListAsync();

            evoSaffirePulse = await db.EvoSaffireLocksets
                                                    .Where(e => targetDoorIds.Contains(e.Id))
                                                    .FilterDevicesByPermission<EvoSaffireLockset, HardwarePanel>(session, Permissions.Pulse_Door)
                                                    .Select(e => e.KabaEvoDeviceId!)
                                                    .ToListAsync();

            pulsedLocksIntegration = await db.Set<LocksetIntegrationDoor>()
                .Where(d => targetDoorIds.Contains(d.Id))
                .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, Permissions.Pulse_Door)
                .FilterSoftDeleted()
                .ToListAsync();
        }
        else
        {
            return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.SiteOrDoorRequired, new[] { "SiteId", "DoorIds" }));
        }

        // Nothing is sent or logged only when all five collections are empty, and the error then
        // depends on whether ids were requested.
        if (panelCollection.Count == 0 && pulsedLocks.Count == 0 && pulsedDsr.Count == 0 && evoSaffirePulse.Count == 0 && pulsedLocksIntegration.Count == 0)
        {
            if (request.DoorIds != null && request.DoorIds.Count != 0)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Door(s) not pulsed Due to Incorrect Permission"));
            }
            else
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.DoorsRequired));
            }
        }
        else
        {
            // Doors with a null IndexOnPanel are left out of the command. For example, panel M1
            // with doors at index 2 and null sends {M1: [2]}.
            _webLink.PulseDoors(session.TenantId, panelCollection.Select(a => new { a.Key, Value = a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList() }).ToDictionary(a => a.Key, a => a.Value));

            var total = 0;

            foreach (var pulseDoor in panelCollection)
            {

                foreach (var doorItem in pulseDoor.Value)
                {
                    // Counts each matched panel door, including those left out of the command for
                    // lacking an index.
                    total++;

                    // Only panel doors get an activity record in this method.
                    _adminActivityFactory.Create(db, doorItem, ActivityType.PulseDoor);
                }
            }


            foreach (var item in pulsedLocks)
            {
                // Without a gateway link a Schlage lock is neither pulsed nor counted, which can
                // lead to the partial-pulse error below.
                if (_engageLink.Gateway != null)
                {
                    total++;

                    // Started without awaiting, so the response does not wait for the gateway
                    // call. Split(":")[0] recovers the gateway serial from the key.
                    _ = Task.Run(async () => await _engageLink.Gateway.EdgeDeviceLockPulseControl(session.TenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "momentaryUnlock" }));
                }

            }

            foreach (var item in pulsedDsr)
            {
                total++;

                // Also started without awaiting, one task per access point.
                _ = Task.Run(() => _dsrAccessPointLink.LockControl(session.TenantId, item, AssaLockControl.Pulse));
            }

            // The Evo-Saffire devices are pulsed in one batch and are not added to the total.
            if (evoSaffirePulse.Count > 0) { _ = Task.Run(async () => { await _kabaEventServer.PulseDoors(session.TenantId, evoSaffirePulse); }); }

            foreach (var it in pulsedLocksIntegration)
            {
                total++;

                // A fresh correlation id, formatted as 32 hex digits, is also passed as the work
                // item's correlation id.
                var payload = new ProtectorNet.Lockset.IntegrationWorker.Commands.IntegrationDoorCommandPayload(
                    session.TenantId,
                    it.IntegrationConfigId,
                    "Dorma",
                    it.ParentExternalDeviceId!,
                    it.ExternalDeviceId!,
                    ProtectorNet.Lockset.Abstract.Commands.DoorCommandKind.Pulse,
                    Guid.NewGuid().ToString("N")
                );
                // The first argument is built from the tenant and the gateway external id. The
                // processor is resolved from the provider passed to the work item when it runs,
                // not from this request.
                _workQueue.Enqueue(new ScopedWorkItem(
                    $"tenant:{session.TenantId}:intgw:{payload.GatewayExternalId}",
                    "door.command",
                    async (sp, ct) => await sp.GetRequiredService<IDoorCommandProcessor>().ExecuteAsync(payload, ct),
                    WorkPriority.High,
                    payload.CorrelationId)
                );
            }


            // Saves the activity records only after every command has been started or queued.
            await db.SaveChangesAsync();

            if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                var requestedCount = request.DoorIds.Count;

                // Example: three ids requested but two devices counted gives 2 < 3, so this error
                // is returned even though those two were already pulsed and logged.
                if (total < requestedCount)
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Some Doors Were Not Pulsed due to Incorrect Permissions"));
                }
            }

            // The response lists only panel door indexes per MAC address, the same ones sent to
            // the panels, and leaves out the other device kinds.
            return new OkObjectResult(new PulseDoorResponse(panelCollection.Select(a => new { a.Key, Value = a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList() }).ToDictionary(a => a.Key, a => a.Value)));
        }
    }
}
