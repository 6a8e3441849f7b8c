/*
 * Returns doors from manual override by first gathering, either for the route's site or for the
 * body's door ids, four kinds of device that the admin session may control: panel doors grouped by
 * their panel's MAC address, wireless locks keyed by index on their panel, access points, and
 * integrated lockset doors. Panel doors are sent to _webLink in one batched call, and each gets an
 * admin activity record. Locks and access points are resumed through gateway tasks that are
 * started and not awaited. Lockset doors become queued work items. A single counter of dispatched
 * devices is compared with the number of requested ids to report partial results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Newtonsoft.Json;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Obsidian;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities.Queueing;
using ProtectorNet.WebAPI.Common;
using LinqKit;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Http.Features;
using System.Net.Mime;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Locksets.SolriRex.Common.DTO;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Resume Doors
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Door_Resume)]
        [HttpPost("/api/PanelCommands/ResumeDoor")]
        [HttpPost("/api/PanelCommands/ResumeSchlageLockset")]
        [HttpPost("/api/PanelCommands/ResumeLocksetIntegrationDoor")]
        [HttpPost("/api/PanelCommands/{siteId}/ResumeDoor")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<ResumeDoorResponse>> ResumeDoor([FromRoute] int? siteId, [FromBody] ResumeDoor request)
        {
            // The one context serves every query and also tracks the activity records created in
            // the dispatch loop, so they are written by the single SaveChangesAsync near the end.
            using (var db = await GetDb())
            {
                // The session drives both the permission filter on every query and the TenantId
                // carried by every command.
                var session = await GetAdminSession();
                // This is a deferred query over non-soft-deleted panels of non-soft-deleted sites.
                // It only runs when a branch below adds its filters and materialises it.
                var hardwarePanelQuery = db.Sites
                                .FilterSoftDeleted()
                                .SelectMany(a => a.Panels).FilterSoftDeleted();
                // It is left unassigned here because both selecting branches assign it and the
                // remaining branch returns, which satisfies definite assignment.
                Dictionary<string, List<Door>> overriddenDoorsWithDiffControllerType;
                // These start empty rather than null so the all-empty check after selection is
                // valid whichever branch ran.
                Dictionary<int, string> schlageLockKeys = new();
                List<DSRAccessPoint> accessPoints = new();
                List<LocksetIntegrationDoor> locksetIntegrationDoors = new();
                // Only the route siteId selects the site path. When it is present, body DoorIds
                // play no part in selection but are still compared with the dispatch count later.
                if (siteId.HasValue)
                {
                    // ParentPanel is included so the grouping below can read each door's panel MAC
                    // address without a further query.
                    var doors = await hardwarePanelQuery.Where(t => t is DoorPanel)
                                                .Select(a => (DoorPanel)a)
                                                .Where(a => a.SiteId == siteId)
                                                .SelectMany(a => a.Doors)
                                                .Include(e => e.ParentPanel)
                                                .Where(t => t is Door)
                                                .Select(a => (Door)a)
                                                .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Override_Door_Resume)
                                                .FilterSoftDeleted()
                                                .ToListAsync();

                    // For example, doors 1 and 2 on panel A and door 3 on panel B become {A: [1,
                    // 2], B: [3]}. GroupBy gives unique keys, so ToDictionary sees no duplicates.
                    overriddenDoorsWithDiffControllerType = doors
                    .GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

                    // Each lock is keyed by its index on its panel, because that index is the
                    // value the gateway resume call takes.
                    var schlageLocks = await db.SchlageLocks.FilterSoftDeleted()
                        .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.Override_Door_Resume)
                        .Where(e => e.ParentPanel.SiteId == siteId)
                        .Include(e => e.ParentPanel)
                        .ToDictionaryAsync(a => a.IndexOnPanel.Value, a => a.ParentPanel.PanelMacAddress);

                    schlageLockKeys = schlageLocks;

                    var accessPointsResults = await db.DSRAccessPoint
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.Override_Door_Resume)
                        .Where(e => e.ParentPanel.SiteId == siteId)
                        .ToListAsync();

                    accessPoints = accessPointsResults;

                    // The query uses AsNoTracking because these doors are only read to build
                    // command payloads.
                    var locksetIntegrationDoorQuery = db.Set<LocksetIntegrationDoor>()
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, Permissions.Override_Door_Resume)
                        .Where(d => d.ParentPanel.SiteId == siteId)
                        .AsNoTracking();

                    // Rows are loaded first and then filtered in memory, keeping only doors that
                    // have both a gateway external id and a door external id, since the payload
                    // needs both. A door with an empty ParentExternalDeviceId is dropped, so it is
                    // neither resumed nor counted.
                    var ListofLocksetIntegrationDoors = await locksetIntegrationDoorQuery.ToListAsync()
                        .ContinueWith(t => t.Result.Where(x => !string.IsNullOrWhiteSpace(x.ParentExternalDeviceId) && !string.IsNullOrWhiteSpace(x.ExternalDeviceId)).ToList());

                    locksetIntegrationDoors = ListofLocksetIntegrationDoors;
                }
                else if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    // The ids are copied into an array so Contains can be translated into a SQL IN
                    // list.
                    var doorIds = request.DoorIds.ToArray();
                    // There is no site filter here. Doors match by id across every site the
                    // permission filter leaves visible.
                    var doors = await hardwarePanelQuery.Where(t => t is DoorPanel)
                                               .SelectMany(a => a.Doors)
                                               .Include(e => e.ParentPanel)
                                               .Where(t => t is Door)
                                               .Select(a => (Door)a)
                                               .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Override_Door_Resume)
                                               .FilterSoftDeleted()
                                               .Where(a => doorIds.Contains(a.Id))
                                                .ToListAsync();

                    overriddenDoorsWithDiffControllerType = doors
                    .GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

                    // The same id array is matched against locks, access points and lockset doors,
                    // so one list can select any kind of device. An id found in more than one set
                    // is dispatched and counted once per set.
                    var schlageLocks = await db.SchlageLocks.FilterSoftDeleted()
                        .Include(e => e.ParentPanel)
                        .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.Override_Door_Resume)
                        .Where(a => doorIds.Contains(a.Id))
                        .ToDictionaryAsync(a => a.IndexOnPanel.Value, a => a.ParentPanel.PanelMacAddress);

                    schlageLockKeys = schlageLocks;

                    var accessPointsResults = await db.DSRAccessPoint
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.Override_Door_Resume)
                        .Where(a => doorIds.Contains(a.Id))
                        .ToListAsync();

                    accessPoints = accessPointsResults;

                    // Unlike the site path, this query does not drop lockset doors with blank
                    // external ids.
                    var locksetIntegrationDoorResults = await db.Set<LocksetIntegrationDoor>()
                       .FilterSoftDeleted()
                       .FilterDevicesByPermission<LocksetIntegrationDoor, HardwarePanel>(session, Permissions.Override_Door_Resume)
                       .Where(a => doorIds.Contains(a.Id))
                       .ToListAsync();

                    locksetIntegrationDoors = locksetIntegrationDoorResults;
                }
                else
                {
                    // With neither a route site nor any door ids, the request is rejected before
                    // anything is dispatched or saved.
                    return await BaseController.ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.SiteOrDoorRequired, new[] { "SiteId", nameof(request.DoorIds) }) });
                }

                // Nothing selected in any set means nothing can be resumed. If ids were given, the
                // error assumes the permission filter removed them; a site request with nothing
                // found reports that doors are required.
                if ((overriddenDoorsWithDiffControllerType.Count == 0 && schlageLockKeys.Count == 0 && accessPoints.Count == 0) && locksetIntegrationDoors.Count == 0)
                {
                    if (request.DoorIds != null && request.DoorIds.Count > 0)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult[] { new ValidationResult("Door(s) not resumed Due to Incorrect Permission") });
                    }
                    else
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult[] { new ValidationResult(Validation.DoorsRequired) });
                    }
                }

                // One batched call per tenant maps each panel MAC to its door indexes. Doors
                // without IndexOnPanel are left out of the command, yet the loop below still
                // counts them and records their activity.
                _webLink.ResumeOverriddenDoors(session.TenantId, overriddenDoorsWithDiffControllerType.Select(e => new
                {
                    MacAddress = e.Key,
                    DoorIndexes = e.Value.Where(e => e.IndexOnPanel.HasValue).Select(a => (int)a.IndexOnPanel.Value).ToList()
                }).ToDictionary(e => e.MacAddress, e => e.DoorIndexes));

                int commandSentCount = 0;

                foreach (var item in overriddenDoorsWithDiffControllerType)
                {
                    foreach (var door in item.Value)
                    {
                        commandSentCount++;
                        // The activity is only tracked by the context here and is persisted by the
                        // SaveChangesAsync that follows all dispatching.
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideDoorResume);
                    }
                }

                foreach (var item in schlageLockKeys)
                {
                    // Locks are dispatched and counted only while a gateway exists. Without one,
                    // requested lock ids count as not resumed in the partial-result check.
                    if (_engageLink.Gateway != null)
                    {
                        commandSentCount++;
                        // The task is discarded, so the response does not wait for the gateway,
                        // and failures inside it are not seen here. Each iteration captures its
                        // own item because foreach variables are scoped per iteration.
                        _ = Task.Run(() => _engageLink.ResumeDoor(session.TenantId, item.Key, item.Value));
                    }
                }
                foreach (var item in accessPoints)
                {
                    commandSentCount++;
                    _ = Task.Run(() => _dsrAccessPointLink.LockControl(session.TenantId, item, AssaLockControl.Normal));
                }

                foreach (var door in locksetIntegrationDoors)
                {
                    commandSentCount++;
                    // A new correlation id per door ties the payload to its work item.
                    var payload = new IntegrationDoorCommandPayload(
                        TenantId: session.TenantId,
                        IntegrationConfigId: door.IntegrationConfigId,
                        Provider: "Dorma",
                        GatewayExternalId: door.ParentExternalDeviceId,
                        DeviceExternalId: door.ExternalDeviceId,
                        Command: DoorCommandKind.Resume,
                        CorrelationId: Guid.NewGuid().ToString("N"));

                    // The lock key joins tenant and gateway external id; for example tenant 7 and
                    // gateway "gw1" give "tenant:7:intgw:gw1". The work delegate resolves the
                    // door command processor from the service provider it is handed at run time instead of
                    // capturing this request's services.
                    _workQueue.Enqueue(new ScopedWorkItem(
                        ScopeKey: $"tenant:{session.TenantId}:intgw:{payload.GatewayExternalId}",
                        Kind: "door.command",
                        ExecuteAsync: (sp, ct) => sp.GetRequiredService<IDoorCommandProcessor>().ExecuteAsync(payload, ct),
                        Priority: WorkPriority.High,
                        CorrelationId: payload.CorrelationId));
                }

                // Commands have already been sent at this point, so a failing save leaves doors
                // resumed without their activity records.
                await db.SaveChangesAsync();

                if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    var totalCommandSent = request.DoorIds.Count;

                    // For example, 5 requested ids with 3 dispatched devices gives 3 < 5, so an
                    // error is returned even though those 3 were resumed and their activity saved.
                    // Site requests skip this check.
                    if (commandSentCount < totalCommandSent)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult[] { new ValidationResult($"Some Doors Were Not Resumed due to Incorrect Permissions") });
                    }
                }

                // The response rebuilds the same MAC-to-indexes map sent to _webLink, so it lists
                // only panel doors, not locks, access points or lockset doors.
                return new OkObjectResult(new ResumeDoorResponse(
                    overriddenDoorsWithDiffControllerType.Select(e => new
                    {
                        // The key of the dictionary is which panel
                        MacAddress = e.Key,
                        // The value of the dictionary is which indexes on that panel should send the command to
                        DoorIndexes = e.Value.Where(e => e.IndexOnPanel.HasValue).Select(a => (int)a.IndexOnPanel.Value).ToList()
                    })
                    .ToDictionary(e => e.MacAddress, e => e.DoorIndexes)));
            }
        }
    }
}
