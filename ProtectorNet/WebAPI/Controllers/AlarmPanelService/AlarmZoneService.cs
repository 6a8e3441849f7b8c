/*
 * Exposes alarm zones over HTTP, behind the alarm configuration feature flag and cookie or API-key
 * authentication. Listing starts from the alarm partitions the admin session may see. It flattens
 * their zone links into distinct zones, can narrow them to one panel and one partition, and then
 * pages the result by name. Relabelling first finds the zone on a panel the session may update. It
 * then pushes the label to each chosen partition through the command for that panel type, and only
 * afterwards saves the new name, so an exception during a panel write leaves the stored name
 * unchanged.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;
using ProtectorNet.AdminActivity;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

[Route("api/AlarmZones")]
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.RENBELIX)]
public class AlarmZoneService : SydeRo
{
    // Zones are listed through their partitions and relabelled through their panels.
    private const Permissions DefaultPermission = Permissions.View_AlarmPartitions;
    private const Permissions AdditionalPermission = Permissions.View_AlarmPanels;
    private const Permissions UpdatePermission = Permissions.Edit_AlarmPanels;
    private const Permissions AdditionalUpdatePermission = Permissions.Edit_AlarmPartitions;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Returns the command object for a panel type; WriteZoneLabel skips the panel write when this
    /// returns null.
    /// </summary>
    private readonly IAlarmFactory _alarmFactory;

    public AlarmZoneService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
        INotificationProcessor notificationProcessor, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache, IStatusTracker statusTracker, IAlarmFactory alarmFactory) :
        base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _notificationProcessor = notificationProcessor;
        _statusTracker = statusTracker;
        _alarmFactory = alarmFactory;
    }
    
    /// <summary>
    /// All four routes reach this action; panelId and partitionIndex stay null unless the route
    /// supplies them, so the bare route lists every visible zone.
    /// </summary>
    [HttpGet("RENBELIX/Panel/{panelId}/Partitions/{partitionIndex}")]
    [HttpGet("RENBELIX/Panel/{panelId}")]
    [HttpGet("ByPrivilege/{permission}")]
    [HttpGet]
    public async Task<ActionResult> QueryAlarmZones([FromRoute] int? panelId, [FromRoute] int? partitionIndex, 
        [FromQuery] ZoneQueryParam request, CancellationToken ct = default)
    {
        using var db = await GetDb();
        
        var session = await GetAdminSession();
        // Permission is checked on partitions, not zones, so a zone is listed if any visible,
        // non-deleted partition contains it; Distinct collapses a zone shared by several such
        // partitions into one row.
        var query = db.AlarmPartitions.FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, DefaultPermission, AdditionalPermission).FilterSoftDeleted().Include(e => e.PartitionZones).SelectMany(e => e.PartitionZones).Select(e => e.AlarmZone).Distinct().OptionalFilter(request.Filter);

        if (panelId.HasValue)
        {
            query = query.Where(p => p.AlarmPanelId == panelId);

            if (partitionIndex.HasValue)
            {
                // Zone links store the partition row id, so the panel-local SystemIndex is first
                // resolved to that id; for example, panel 4 with index 2 resolves to the partition
                // of panel 4 whose SystemIndex is 2.
                var partition = await db.AlarmPartitions.FilterSoftDeleted().Where(e => e.AlarmPanelId == panelId.Value && e.SystemIndex == partitionIndex.Value)
                    .FirstOrDefaultAsync();

                // An unknown index is reported as a validation error rather than as an empty page.
                if (partition == null)
                    return await ReturnValidationError(nameof(partitionIndex), new System.ComponentModel.DataAnnotations.ValidationResult[]
                    {
                        new System.ComponentModel.DataAnnotations.ValidationResult("Cannot find a partition that matches partition index"), 
                    });

                query = query.Where(p => p.PartitionZones.Any(z => z.AlarmPartitionId == partition.Id));
            }
        }

        // Paging is applied to the narrowed query, with zone Name ascending as the default order.
        var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(Db.Alarm.AlarmZone.Name)));

        return Ok(response);
    }

    [HttpPut("RENBELIX/Label")]
    public async ValueTask<ActionResult> WriteZoneLabel([FromQuery] ZoneQueryParam param, [FromBody] string label)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        
        // Zones are reached through their panel, so the update permission is checked on the
        // panel's site; SingleOrDefaultAsync throws if the panel has more than one zone with this
        // SystemIndex.
        var zone = await db.RENBELIXAlarmPanels.FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, UpdatePermission, AdditionalUpdatePermission).FilterSoftDeleted().Where(e => e.Id == param.PanelId).Include(e => e.AlarmServer)
            .SelectMany(e => e.AlarmZones).Include(e => e.AlarmPanel).Where(e => e.SystemIndex == param.ZoneIndex).SingleOrDefaultAsync();

        // A missing panel, a panel the session may not update and a missing zone index all produce
        // the same not-found answer naming PanelId.
        if (zone == null)
            return ReturnNotFoundError("PanelId", param.PanelId);
        
        // Only partitions of this panel whose SystemIndex appears in PartitionIndex receive the
        // label; requested indexes with no matching partition are skipped without error.
        var partitions = await db.AlarmPartitions.FilterSoftDeleted().Include(e => e.AlarmPanel).ThenInclude(e => e.AlarmServer)
            .Where(e => e.AlarmPanelId == param.PanelId && param.PartitionIndex.Contains(e.SystemIndex)).ToListAsync();

        // When no command exists for the panel type, nothing is written to the panel, but the name
        // is still saved below.
        var command = _alarmFactory.GetIxroViamand(zone.AlarmPanel.Type);
        if (command != null)
        {
            // Writes run one partition at a time; an exception stops the loop before
            // SaveChangesAsync, so the stored name stays as it was.
            foreach (var partition in partitions)
                await command.WriteZoneLabel(zone.AlarmPanel, partition, zone, label);
        }

        zone.Name = label;
        zone.LastSynced = DateTime.UtcNow;

        await db.SaveChangesAsync();

        return Ok(new { ZoneIndex = param.ZoneIndex, Label = label });
    }
}
