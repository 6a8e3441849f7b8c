/*
 * Exposes two health endpoints for administrators. The server endpoint filters the tracker's
 * issues for the session's tenant through per-type health settings and attaches the configured
 * action. The device endpoint loads the panels, doors and elevator floors the session may see from
 * the tenant database and looks up each one's live status in the status tracker. Devices with no
 * status entry are reported as offline. The combined list is then sorted and paged.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Globalization;
using System.Collections.Generic;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Health.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.HealthService
{
    public class HealthService : SydeRo
    {
        private readonly Health.Abstract.IHealthTracker _healthTracker;
        private readonly Health.Abstract.IHealthSettingsManager _healthSettings;
        private readonly StatusManager.Abstract.IStatusTracker _statusTracker;
        /// <summary>
        /// The three health-related dependencies are stored for the endpoints; the rest go to the
        /// base constructor.
        /// </summary>
        public HealthService(CommonActors.IMultiTenantConfigurationManager mtConfigManager, MultiTenant.Database.ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AdminActivity.IAdminActivityFactory adminActivityFactory, Auth.Abstract.IPrivilegeCache privilegeCache, Health.Abstract.IHealthTracker healthTracker, StatusManager.Abstract.IStatusTracker statusTracker, Health.Abstract.IHealthSettingsManager healthSettings) : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _healthTracker = healthTracker;
            _statusTracker = statusTracker;
            _healthSettings = healthSettings;
        }

        [HttpGet("/api/Health/Server")]
        [RequiresAccessToAnyPartition(Permissions.HealthMonitoring)]
        public async Task<IActionResult> QuerySystemHealth()
        {
            // The session supplies the tenant id used for every tracker and settings lookup below.
            var session = await GetAdminSession();
            var issues = new List<HealthIssueRecord>();
            foreach (var issue in _healthTracker.GetIssues(session.TenantId))
            {
                // Issues whose type has no settings, or whose settings are disabled, are left out
                // of the response entirely rather than returned without an action.
                if (!_healthSettings.TryGetSettings(session.TenantId, issue.Type, out var settings)) continue;
                if (!settings.Enabled) continue;
                // The action stays null for any status other than Warning or Critical, so such
                // issues are still listed but carry no action.
                HealthActionFlags? action = default;
                if (issue.Status == Health.Abstract.HealthStatus.Warning) action = settings.WarningActions;
                else if (issue.Status == Health.Abstract.HealthStatus.Critical) action = settings.CriticalActions;
                issues.Add(new HealthIssueRecord
                {
                    Type = issue.Type,
                    Status = issue.Status,
                    Message = issue.GetLocalizedMessage((CultureInfo)null),
                    OccurredOn = issue.LastChange,
                    Value = issue.Value,
                    Action = action,
                });
            }
            return Ok(new { Issues = issues });
        }

        [HttpGet("/api/Health/Devices")]
        [RequiresAccessToAnyPartition(Permissions.HealthMonitoring)]
        public async Task<IActionResult> QueryDeviceHealth([FromQuery]GenericPagedRequest<EntityHealthSummary> request)
        {
            var session = await GetAdminSession();
            // The base class supplies both the session and the database; the session scopes every
            // permission filter and tracker lookup that follows.
            var db = await GetDb();
            var results = new DevicesHealthResult();

            // panels
            var allPanels = await db.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Panels, Permissions.HealthMonitoring)
                .Select(e => new {
                    e.Id,
                    e.PanelMacAddress,
                    Name = e.Name
                })
                .ToListAsync();
            // A panel is looked up directly by its id. With no tracked status it is added as
            // offline, keyed by its MAC address or an empty string when the address is null.
            foreach(var panel in allPanels)
            {
                var summary = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panel.Id);
                if (summary != null) results.AddSummary(summary.GetSummary(), panel.Name);
                else results.AddOffline(StatusEntityCategory.Panel, panel.Id, panel.PanelMacAddress ?? "", panel.Name);
            }

            // doors
            var allDoors = await db.AllDoors.FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.Doors, Permissions.HealthMonitoring)
                .Where(a => a.ParentPanel.DeletedOn == null && a.ParentPanel.Installed && a.ParentPanel.Site.DeletedOn == null && 
                    a.ParentPanel.Site.Partition.DeletedOn == null)
                .Select(e => new {
                    e.Id,
                    e.IndexOnPanel,
                    e.DoorType,
                    e.ParentPanelId,
                    e.ParentPanel.PanelMacAddress,
                    Name = e.Name
                })
                .ToListAsync();
            // Doors are matched in the tracker as children of their parent panel, so the child
            // index must follow the rules below.
            foreach(var door in allDoors)
            {
                // The index on the panel is used when present, except for elevator floor relays.
                // Otherwise a parking lot barrier uses Id + 64, so a barrier with Id 5 and no
                // panel index maps to 69. Any other door falls back to its Id.
                int index = door.Id;
                if (door.IndexOnPanel.HasValue && door.DoorType != DoorType.ElevatorFloorRelay) index = door.IndexOnPanel.Value;
                else if (door.DoorType == DoorType.ParkingLotBarrier) index = door.Id + 64;
                var summary = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, door.ParentPanelId, StatusEntityCategory.Door, index);
                if (summary != null) results.AddSummary(summary.GetSummary(), door.Name);
                else results.AddOffline(StatusEntityCategory.Door, index, $"{door.PanelMacAddress}::Door::{index}", door.Name);
            }

            // floors
            var allFloors = await db.Elevators.FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.Elevators, Permissions.HealthMonitoring)
                .SelectMany(e => e.Floors)
                .Select(e => new {
                    e.Id,
                    e.ParentlId,
                    e.Parent.ParentPanelId,
                    e.Parent.ParentPanel.PanelMacAddress,
                    e.Parent.ParentPanel.PanelModel,
                    e.RelayIndex,
                    e.ExpanderIndex,
                    Name = e.Name
                })
                .ToListAsync();
            foreach (var floor in allFloors)
            {
                // Expander and relay indexes are 1-based and each expander has eight relays, so
                // expander 2, relay 3 gives (2-1)*8 + (3-1) = 10.
                int index = ((floor.ExpanderIndex - 1) * 8  + (floor.RelayIndex - 1));
                // The floor's parent is fetched as a Relay child of the panel, using ParentlId as
                // the child index.
                var parent = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, floor.ParentPanelId, StatusEntityCategory.Relay, floor.ParentlId);
                if(parent == null)
                {
                    // Without a tracked parent the floor is reported offline under the computed
                    // floor index, not the parent's id.
                    results.AddOffline(StatusEntityCategory.Floor, index, $"{floor.PanelMacAddress}::Floor::{index}", floor.Name);
                    continue;
                }
                // When the parent exists, its floor child is created on demand with the panel
                // model, so this branch always yields a summary.
                var summary = parent.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, index, floor.PanelModel);
                results.AddSummary(summary.GetSummary(), floor.Name);
            }

            // The total is counted before paging, so it covers every device, not only the returned
            // page.
            results.TotalRecords = results.Results.Count();
            // The least healthy entries come first, and entries with the same health are ordered
            // from the earliest first report.
            results.Results = results.Results.AsQueryable().HandlePagination(request.PageNumber, request.PerPage, new[] {
                new OrderByDefinition(OrderByDirection.Descending, nameof(EntityHealthSummary.Health)),
                new OrderByDefinition(OrderByDirection.Ascending, nameof(EntityHealthSummary.FirstReported)),
            }).ToList();


            return Ok(results);
        }
    }
}
