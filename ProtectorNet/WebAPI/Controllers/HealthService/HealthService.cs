/*
 * Builds two health reports for the caller's tenant. The first collects installed panels, doors,
 * elevator floors and alarm panels that the admin session is permitted to see. It matches each one
 * against the live status tracker and lists it either as offline or with its current summary. It
 * then sorts and pages the combined list. The second filters the tracked server issues through the
 * per-tenant health settings and attaches the configured actions.
 */
using System.Globalization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.HealthService;

public class HealthService : SydeRo
{
    /// <summary>
    /// Source of the tenant's current server health issues, read by QuerySystemHealth.
    /// </summary>
    private readonly IHealthTracker _healthTracker;
    private readonly IHealthSettingsManager _healthSettings;
    /// <summary>
    /// Live device status store, queried by tenant, category and id; a null result from it is
    /// treated as the device being offline.
    /// </summary>
    private readonly IStatusTracker _statusTracker;

    public HealthService(IMultiTenantConfigurationManager mtConfigManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IHealthTracker healthTracker, IStatusTracker statusTracker, IHealthSettingsManager healthSettings) : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _healthTracker = healthTracker;
        _statusTracker = statusTracker;
        _healthSettings = healthSettings;
    }

    [HttpGet("/api/Health/Devices")]
    [RequiresAccessToAnyPartition(Permissions.View_Health_Status)]
    public async Task<IActionResult> QueryDeviceHealth([FromQuery] GenericPagedRequest<EntityHealthSummary> request)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        
        var result = new DevicesHealthResult();
        
        // The query is only started here and awaited by the loop below before the next query
        // begins, so only one query runs on the context at a time.
        var panels = db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, Permissions.View_Health_Status).Where(e => e.Installed).Select(e => new
        {
           e.Id,
           e.PanelMacAddress,
           e.Name
        }).ToListAsync();

        foreach (var panel in await panels)
        {
            // A panel with no tracked status is listed as offline under its MAC address, or an
            // empty string when none is stored.
            var key = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panel.Id);
            if (key == null)
                result.AddOffline(StatusEntityCategory.Panel, panel.Id, panel.PanelMacAddress ?? "", panel.Name);
            else
                result.AddSummary(key.GetSummary(), panel.Name);
        }
        
        var doors = db.AllDoors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.View_Health_Status).Where(a=>a.ParentPanel.DeletedOn == null && a.ParentPanel.Installed && a.ParentPanel.Site.DeletedOn == null && a.ParentPanel.Site.Partition.DeletedOn == null).Select(e => new
        {
            e.Id,
            e.IndexOnPanel,
            e.DoorType,
            e.ParentPanelId,
            e.ParentPanel.PanelMacAddress,
            e.Name
        }).ToListAsync();

        foreach (var door in await doors)
        {
            // The status id is the panel-relative index unless the door has no index or is a
            // monitored door. A monitored door gets Id + 64 and any other door without an index
            // keeps its Id. For example, a managed door with index 5 uses 5, and a monitored door
            // with Id 3 uses 67.
            var id = door.Id;
            if (door.IndexOnPanel.HasValue && door.DoorType != DoorType.Monitored)
                id = door.IndexOnPanel.Value;
            else if (door.DoorType == DoorType.Monitored)
                id = door.Id + 64;
            // Doors are tracked as children of their parent panel's status entry, not as top-level
            // entries.
            var key = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, door.ParentPanelId, StatusEntityCategory.Door, id);

            if (key != null)
            {
                var panel = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, door.ParentPanelId);
                var panelSummary = panel.GetSummary();
                // Two doors share each expander name: index 4 or 5 gives 4/2+1 = 3, so
                // "Expander3". A null index yields just "Expander".
                var expanderId = $"Expander{door.IndexOnPanel / 2 + 1}";
                var offlineExpander = panelSummary.Issues.Any(i => i.Prop == "Connection" && i.Value == "Offline");
                var unconfiguredExpander = panelSummary.Issues.Any(i => i.Prop == expanderId && i.Value == "Offline");
                
                // A door with live status is still reported offline if its panel reports a
                // Connection issue with the value Offline. The same happens if the panel reports
                // an Offline issue for the door's expander.
                if (offlineExpander || unconfiguredExpander)
                    key = null;
            }
            
            if (key == null)
                result.AddOffline(StatusEntityCategory.Door, id, $"{door.PanelMacAddress}::Door::{id}", door.Name);
            else
                result.AddSummary(key.GetSummary(), door.Name);
        }
        
        var floors = db.Elevators.FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.View_Health_Status).Where(a=>a.ParentPanel.DeletedOn == null && a.ParentPanel.Installed && a.ParentPanel.Site.DeletedOn == null && a.ParentPanel.Site.Partition.DeletedOn == null).SelectMany(e => e.Floors).Select(e => new
        {
            e.Id,
            e.ParentlId,
            e.Parent.ParentPanelId,
            e.Parent.ParentPanel.PanelMacAddress,
            e.Parent.ParentPanel.PanelModel,
            e.RelayIndex,
            e.ExpanderIndex,
            e.Name
        }).ToListAsync();

        foreach (var floor in await floors)
        {
            // Relay address from 1-based indexes, eight relays per expander: expander 2 and relay
            // 3 give (1)*8 + 2 = 10.
            var relayAddr = (floor.ExpanderIndex - 1) * 8 + (floor.RelayIndex - 1);
            // Only the elevator's status is looked up. Its absence marks each of its floors
            // offline, keyed by relay address.
            var key = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel,
                floor.ParentPanelId, StatusEntityCategory.Elevator, floor.ParentlId);

            if (key == null)
            {
                result.AddOffline(StatusEntityCategory.Floor, relayAddr, $"{floor.PanelMacAddress}::Floor::{relayAddr}", floor.Name);
                continue;
            }

            // The floor's status entry is obtained under the elevator's entry by relay address and
            // panel model, so a floor is listed with a summary whenever its elevator is tracked.
            var device = key.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, relayAddr, floor.PanelModel);
            result.AddSummary(device.GetSummary(), floor.Name);
        }
        
        var alarms = db.AlarmPanels.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id , Permissions.View_AlarmPanels, Permissions.View_Health_Status).Select(e => new
        {
            e.Id,
            Type = e.Type,
            e.Name
        }).ToListAsync();

        foreach (var alarm in await alarms)
        {
            var key = _statusTracker.Get(session.TenantId, StatusEntityCategory.AlarmPanel, alarm.Id);
            // Alarm panels have no MAC address, so the id text is used as the offline identifier.
            if (key == null)
                result.AddOffline(StatusEntityCategory.AlarmPanel, alarm.Id, alarm.Id.ToString(), alarm.Name);
            else
                result.AddSummary(key.GetSummary(), alarm.Name);
        }

        // The total is counted before paging so that it reflects all matching devices. The page is
        // then sorted by Health, highest first, with ties going to the earliest FirstReported.
        result.TotalRecords = result.Results.Count();
        result.Results = result.Results.AsQueryable().HandlePagination(request.PageNumber, request.PerPage, new[] {
            new OrderByDefinition(OrderByDirection.Descending, "Health"),
            new OrderByDefinition(OrderByDirection.Ascending, "FirstReported") }).ToList();

        return Ok(result);
    }

    [HttpGet("/api/Health/Server")]
    [RequiresAccessToAnyPartition(Permissions.View_Health_Status)]
    public async Task<IActionResult> QuerySystemHealth()
    {
        var session = await GetAdminSession();
        var issues = new List<HealthIssueRecord>();
        foreach (var issue in _healthTracker.GetIssues(session.TenantId))
        {
            // Issues with no settings for their type, or with disabled settings, are left out of
            // the response.
            if (!_healthSettings.TryGetSettings(session.TenantId, issue.Type, out var settings))
                continue;

            if (!settings.Enabled)
                continue;

            // Actions remain null for any status other than Warn or Critical.
            HealthActionFlags? actions = null;
            if (issue.Status == HealthStatus.Warning)
                actions = settings.WarningActions;
            else if (issue.Status == HealthStatus.Critical)
                actions = settings.CriticalActions;

            issues.Add(new HealthIssueRecord
            {
                Type = issue.Type,
                Status = issue.Status,
                Message = issue.GetLocalizedMessage(new CultureInfo(session.Language), session),
                OccurredOn = issue.LastChange,
                Value = issue.Value,
                Action = actions
            });
        }

        return Ok(new
        {
            Data = issues
        });
    }
    
}
