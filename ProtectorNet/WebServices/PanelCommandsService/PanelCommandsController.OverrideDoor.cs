/*
 * Handles one POST that overrides door modes for a whole site or for listed door ids across four
 * kinds of device: doors on door panels, gateway locks (unifiDoors), DSRAccessPoint outputs and
 * lockset integration doors. It first picks two permissions from the requested mode and override
 * type and loads each device kind through both permission filters. It then sends commands per
 * kind, logs an admin activity for each panel door and saves those records. When door ids were
 * sent, it compares how many devices it counted as overridden with how many ids came in, and
 * reports a shortfall as a validation error.
 */
using Microsoft.AspNetCore.Http;
using ProtectorNet.WebAPI.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.AspNetCore.Authorization;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.Utilities.Queueing;
using System.Threading.Tasks;
using ProtectorNet.Lang;
using System;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Any of the three listed authentication schemes admits the caller; the per-device permission
    /// filters below do the finer checks.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// All four routes share this handler; siteId is bound only by the last route and stays
        /// null for the others, which sends them to the DoorIds branch.
        /// </summary>
        [HttpPost("/api/PanelCommands/OverrideDoor")]
        [HttpPost("/api/PanelCommands/OverrideSchlageLockset")]
        [HttpPost("/api/PanelCommands/OverrideLocksetIntegrationDoor")]
        [HttpPost("/api/PanelCommands/{siteId}/OverrideDoor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideDoorResponse>> OverrideDoor([FromRoute] int? siteId, [FromBody]OverrideDoor request)
        {
            // The context is disposed when the method returns, after the activity records are
            // saved.
            using var db = await GetDb();
            // The session supplies the TenantId for every command and is the subject of every
            // FilterDevicesByPermission call.
            var session = await GetAdminSession();
            if (!ValidateModelState(out ActionResult res))
                return (ActionResult<OverrideDoorResponse>)res;

            // Only builds a query of live door panels on live sites; nothing runs until a branch
            // below adds filters and materializes it.
            var doorPanelsQuery = db.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is DoorPanel)
                .FilterSoftDeleted();

            // Every path through the branches below either assigns this or returns early.
            Dictionary<string, List<Door>> doorsByPanel;
            var unifiDoors = new Dictionary<string, string>();
            var dsxDoors = new List<DSRAccessPoint>();
            var integrationDoors = new List<LocksetIntegrationDoor>();

            // The default maps to the unlock permission, so any mode not listed also needs it; the
            // modes are exclusive, so at most one later line overrides it.
            var timeZonePermission = Permissions.Override_Door_Unlock;
            if (request.TimeZoneMode == DoorTimeZoneMode.Card) timeZonePermission = Permissions.Override_Door_Card;
            if (request.TimeZoneMode == DoorTimeZoneMode.Lockdown) timeZonePermission = Permissions.Override_Door_Lockdown;
            if (request.TimeZoneMode == DoorTimeZoneMode.Pin) timeZonePermission = Permissions.Override_Door_Pin;
            if (request.TimeZoneMode == DoorTimeZoneMode.CardOrPin) timeZonePermission = Permissions.Override_Door_CardOrPin;
            if (request.TimeZoneMode == DoorTimeZoneMode.CardAndPin) timeZonePermission = Permissions.Override_Door_CardAndPin;
            if (request.TimeZoneMode == DoorTimeZoneMode.UnlockWithFirstCardIn) timeZonePermission = Permissions.Override_Door_FirstCredentialIn;
            if (request.TimeZoneMode == DoorTimeZoneMode.DualCard) timeZonePermission = Permissions.Override_Door_DualCredential;

            // Until-resumed and any unlisted override type need the until-resumed permission;
            // next-schedule and timed each have their own.
            var overridePermission = Permissions.Override_Door_UntilResumed;
            if (request.OverrideType == OverrideTypes.Resume) overridePermission = Permissions.Override_Door_UntilResumed;
            else if (request.OverrideType == OverrideTypes.Schedule) overridePermission = Permissions.Override_Door_NextSchedule;
            else if (request.OverrideType == OverrideTypes.Time) overridePermission = Permissions.Override_Door_TimedOverride;

            // A siteId takes precedence: DoorIds are then ignored for selection but still used in
            // the count check at the end.
            if (siteId != null)
            {
                // Both permission filters are chained, so a door must pass the mode permission and
                // the override permission; the grouping by panel MAC address runs in the database.
                doorsByPanel = await doorPanelsQuery.Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.Doors)
                    .Where(t => t is Door).Select(a => (Door) a).FilterDevicesByPermission<Door, HardwarePanel>(session, timeZonePermission).FilterDevicesByPermission<Door, HardwarePanel>(session, overridePermission).FilterSoftDeleted()
                    .GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionaryAsync(a => a.Key, a => a.Select(b => b).ToList());

                // Keys join gateway serial and link id, e.g. serial "G1" with link "12" gives
                // "G1:12", so the same link id on two gateways stays distinct; ToDictionaryAsync
                // throws if two locks produce the same key.
                unifiDoors = await db.SchlageLocks.Where(e => e.ParentPanel.SiteId == siteId)
                    .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, timeZonePermission).FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, overridePermission).FilterSoftDeleted()
                    .ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId, a => a.LinkId);

                // Only access points of this exact type string are loaded for output overrides;
                // other DSRAccessPoint types are left out.
                dsxDoors = await db.DSRAccessPoint
                    .Where(e => e.ParentPanel.SiteId == siteId && e.AccessPointType == "SxPx External Powered")
                    .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, timeZonePermission)
                    .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, overridePermission)
                    .FilterSoftDeleted()
                    .ToListAsync();

                // After loading, rows missing either the gateway or device external id are dropped
                // in memory, since the queued commands address a door by both ids.
                integrationDoors = await db.Set<LocksetIntegrationDoor>()
                    .Where(d => d.ParentPanel.SiteId == siteId)
                    .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, timeZonePermission)
                    .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, overridePermission)
                    .FilterSoftDeleted()
                    .AsNoTracking()
                    .ToListAsync()
                    .ContinueWith(t => t.Result.Where(x => !string.IsNullOrWhiteSpace(x.ParentExternalDeviceId) && !string.IsNullOrWhiteSpace(x.ExternalDeviceId)).ToList());
            }
            else
            {
                // With neither a site nor any door ids there is nothing to select, so the request
                // is rejected.
                if (request.DoorIds?.Count > 0)
                {
                    // An array lets Contains translate into a database IN list.
                    var doorsArray = request.DoorIds.ToArray();
                    // ParentPanel is included because grouping by its MAC address happens in
                    // memory after ToListAsync.
                    doorsByPanel = (await doorPanelsQuery
                            .SelectMany(a => a.Doors)
                            .Include(e => e.ParentPanel)
                            .Where(t => t is Door)
                            .Select(a => (Door) a)
                            .Where(a => doorsArray.Contains(a.Id))
                            .FilterDevicesByPermission<Door, HardwarePanel>(session, timeZonePermission)
                            .FilterDevicesByPermission<Door, HardwarePanel>(session, overridePermission)
                            .FilterSoftDeleted()
                            .ToListAsync()
                        )
                        .GroupBy(a => a.ParentPanel.PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

                    // The same id list is matched against each device table, so an id found in
                    // more than one is counted once per table.
                    unifiDoors = await db.SchlageLocks.Where(e => doorsArray.Contains(e.Id))
                        .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, timeZonePermission).FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, overridePermission).FilterSoftDeleted()
                        .ToDictionaryAsync(a => a.GatewaySerialNumber + ":" + a.LinkId , a => a.LinkId);

                    dsxDoors = await db.DSRAccessPoint.Where(e => doorsArray.Contains(e.Id) && e.AccessPointType == "SxPx External Powered")
                        .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, timeZonePermission).FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, overridePermission).FilterSoftDeleted()
                        .ToListAsync();

                    integrationDoors = await db.Set<LocksetIntegrationDoor>()
                        .Where(d => doorsArray.Contains(d.Id))
                        .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, timeZonePermission)
                        .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, overridePermission)
                        .FilterSoftDeleted()
                        .ToListAsync();
                }
                else
                {
                    // The error names both fields because either one would have satisfied the
                    // request.
                    return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrDoorRequired, new [] {"SiteId", "DoorIds"}));
                }
                
            }

            // Reached when the filters left no device of any kind: with door ids this is reported
            // as a permission problem, with a site as no doors found.
            if (doorsByPanel.Count == 0 && unifiDoors.Count == 0 && dsxDoors.Count == 0 && integrationDoors.Count == 0)
            {
                if (request.DoorIds?.Count > 0)
                    return (ActionResult<OverrideDoorResponse>)await ReturnValidationError(request, new ValidationResult("Door(s) not overriden Due to Incorrect Permission"));
                return (ActionResult<OverrideDoorResponse>) await ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));
            }

            // Each panel gets the list of its doors' IndexOnPanel values; doors without an index
            // are left out of the command.
            _webLink.OverrideDoors(session.TenantId, doorsByPanel.ToDictionary(a => a.Key, 
                a => a.Value.Where(e => e.IndexOnPanel != null).Select(b => b.IndexOnPanel.Value).ToList()), 
                request.TimeZoneMode, request.OverrideType, request.Minutes);

            // Counts devices handled, for comparison with the number of requested ids.
            var overriddenDoorCount = 0;

            // Every loaded panel door is counted and logged, including doors whose null index kept
            // them out of the panel command.
            foreach (var door in doorsByPanel
                .SelectMany(a => a.Value))
            {
                overriddenDoorCount++;
                switch (request.OverrideType)
                {
                    case OverrideTypes.Schedule:
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideDoorAuto, request.TimeZoneMode.ToString());
                        break;
                    case OverrideTypes.Time:
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideDoorTimed, request.TimeZoneMode.ToString());
                        break;
                    case OverrideTypes.Resume:
                        // Only until-resumed records the Minutes value as an extra activity detail.
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideDoorResume, request.TimeZoneMode.ToString(), request.Minutes.ToString());
                        break;
                }
            }

            // Gateway locks are counted and sent only when a gateway link exists; without one they
            // count as not overridden, which can trigger the partial error below.
            if (_engageLink.Gateway != null)
            {
                overriddenDoorCount += unifiDoors.Count;
                await _engageLink.Gateway.OverrideDoors(session.TenantId, unifiDoors, request.OverrideType, request.TimeZoneMode);
            }

            // Each output is counted whatever the mode, but only Lockdown, Unlock and Card
            // start a command; the tasks are not awaited, so the response does not wait for them.
            foreach (var item in dsxDoors)
            {
                overriddenDoorCount++;
                if (request.TimeZoneMode == DoorTimeZoneMode.Lockdown)
                    Task.Run(async () => await _dsrAccessPointLink.LockControl(session.TenantId, item, AssaLockControl.SetLockdown));
                else if (request.TimeZoneMode == DoorTimeZoneMode.Unlock)
                    Task.Run(async () => await _dsrAccessPointLink.LockControl(session.TenantId, item, AssaLockControl.Unlock));
                else if (request.TimeZoneMode == DoorTimeZoneMode.Card)
                    Task.Run(async () => await _dsrAccessPointLink.LockControl(session.TenantId, item, AssaLockControl.Normal));
            }

            // Every integration door first gets an override cancel, so an earlier override is
            // cleared before any new profile applies.
            foreach (var door in integrationDoors)
            {
                overriddenDoorCount++;
                // Queue cancel-override first
                var payloadCancel = new IntegrationDoorCommandPayload(
                    session.TenantId,
                    door.IntegrationConfigId,
                    "Dorma",
                    door.ParentExternalDeviceId,
                    door.ExternalDeviceId,
                    DoorCommandKind.Resume,
                    Guid.NewGuid().ToString("N"));
                // The dedup key is per tenant and gateway, e.g. tenant 5 and gateway GW1 give
                // "tenant:5:intgw:GW1", so the cancel and apply items for doors on one gateway
                // share a key.
                _workQueue.Enqueue(new ScopedWorkItem(
                    $"tenant:{session.TenantId}:intgw:{payloadCancel.GatewayExternalId}",
                    "door.command",
                    async (sp, ct) => await sp.GetRequiredService<IDoorCommandProcessor>().ExecuteAsync(payloadCancel, ct),
                    WorkPriority.High,
                    payloadCancel.CorrelationId));

                // Lockdown and Unlock map to the lockset's lockdown and unlock commands; every other
                // mode leaves only the cancel queued.
                var cmdKind = request.TimeZoneMode switch
                {
                    DoorTimeZoneMode.Lockdown => (DoorCommandKind?)DoorCommandKind.Lockdown,
                    DoorTimeZoneMode.Unlock => (DoorCommandKind?)DoorCommandKind.Unlock,
                    _ => null
                };
                // The door was already counted above, so a cancel-only door still counts as
                // overridden.
                if (cmdKind is null) continue;

                var payload = new IntegrationDoorCommandPayload(
                    session.TenantId,
                    door.IntegrationConfigId,
                    "Dorma",
                    door.ParentExternalDeviceId,
                    door.ExternalDeviceId,
                    cmdKind.Value,
                    Guid.NewGuid().ToString("N"));

                _workQueue.Enqueue(new ScopedWorkItem(
                    $"tenant:{session.TenantId}:intgw:{payload.GatewayExternalId}",
                    "door.command",
                    async (sp, ct) => await sp.GetRequiredService<IDoorCommandProcessor>().ExecuteAsync(payload, ct),
                    WorkPriority.High,
                    payload.CorrelationId));
            }

            // Save activity records
            await db.SaveChangesAsync();

            // This validation is carried out based on door ids received, ommit this if doors are fetched based on site
            if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                // Compares with the ids sent: e.g. 3 ids with 2 devices counted returns this
                // error, although commands already went out and activities were saved for those 2.
                var doorsCount = request.DoorIds.Count;
                if (overriddenDoorCount < doorsCount)
                {
                    return (ActionResult<OverrideDoorResponse>)await ReturnValidationError(request, new ValidationResult("Some Doors Were Not Overriden due to Incorrect Permissions"));
                }
            }

            // Echoes the mode, override type and the same per-panel index lists that were sent to
            // the panels.
            return (ActionResult<OverrideDoorResponse>)new OkObjectResult(new OverrideDoorResponse(request.OverrideType, request.TimeZoneMode, doorsByPanel.ToDictionary(a => a.Key, 
                a => a.Value.Where(e => e.IndexOnPanel != null).Select(b => b.IndexOnPanel.Value).ToList())));
        }
    }
}
