/*
 * Exposes alarm-panel partitions over HTTP. Each action opens a tenant database context and the
 * admin session. It then builds its query by applying the permission filter and the soft-delete
 * filter before narrowing by route or query values. Read actions return a single record, a page
 * sorted by name, or a live status object taken from the status tracker rather than the database.
 * Write actions change Enable or Name, stamp LastSynced with the current UTC time and save. A
 * rename first goes through the panel's command service when one exists for the panel type.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq.Expressions;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Alarm.Abstract.Status;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

[Route("api/AlarmPartitions")]
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.RENBELIX)]
public class AlarmPartitionService : SydeRo
{
    private readonly INotificationProcessor    _notificationProcessor;
    /// <summary>
    /// Holds live panel state, read here by tenant, panel Id and partition index rather than by the
    /// partition's database Id.
    /// </summary>
    private readonly IStatusTracker            _statusTracker;
    /// <summary>
    /// Resolves a command service for a panel type, used to push partition labels to the hardware.
    /// </summary>
    private readonly IAlarmFactory             _alarmFactory;
    public AlarmPartitionService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator, 
        INotificationProcessor notificationProcessor, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache, IStatusTracker statusTracker, IAlarmFactory alarmFactory) : base(multiTenantConfigurationManager, dbLocator, 
        linkingManager, adminActivityFactory, privilegeCache)
    {
        _notificationProcessor = notificationProcessor;
        _statusTracker = statusTracker;
        _alarmFactory = alarmFactory;
    }

    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [HttpGet("RENBELIX/{id}")]
    public async Task<ActionResult<GenericFindResponse<AlarmPartition>>> FindPartition([FromRoute] int id, CancellationToken ct = default)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // SingleOrDefaultAsync throws instead of picking a row if more than one matches. Zero rows
        // after both filters gives the same 404, whether the record is absent, deleted or outside
        // the session's permissions.
        AlarmPartition? record = 
            await db.AlarmPartitions
                .FilterActorByPermission(session, i => i.AlarmPanel.Site.PartitionId, i => i.Id, Permissions.View_AlarmPartitions, Permissions.View_AlarmPartitions)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .SingleOrDefaultAsync(ct);

        if (record == null) return ReturnNotFoundError("id", id);
        return Ok(new GenericFindResponse<AlarmPartition>(record));
    }

    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    [HttpGet("Partitions/{id}")]
    public async Task<ActionResult<GenericPagedResponse<AlarmPartition>>> GetAlarmPartitions([FromRoute] int id, [FromQuery] GenericPagedRequest<AlarmPartition> request, CancellationToken ct = default)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // The route id is compared with the site's PartitionId, not the alarm partition's Id. The
        // result is every visible alarm partition on panels whose site belongs to that partition.
        IQueryable<AlarmPartition> query = db.AlarmPartitions
            .FilterActorByPermission(session, i => i.AlarmPanel.Site.PartitionId, i => i.Id, Permissions.View_AlarmPartitions, Permissions.View_AlarmPartitions)
            .FilterSoftDeleted()
            .Where(e => e.AlarmPanel.Site.PartitionId == id);

        // Name ascending is passed as the default ordering for the paged result built from the
        // request.
        var res = await DefaultPagedResponse(query, request,  ct, new OrderByDefinition(OrderByDirection.Asc, nameof(AlarmPartition.Name)));
        return Ok(res);
    }

    [HttpGet("{id}/Status")]
    public async Task<IActionResult> QueryPartitionStatus([FromRoute] int id, CancellationToken ct = default)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        AlarmPartition? record = await db.AlarmPartitions
            .FilterActorByPermission(session, i => i.AlarmPanel.Site.PartitionId, i => i.Id, Permissions.View_AlarmPartitions, Permissions.View_AlarmPartitions)
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.Id == id, ct);
        if (record == null) return ReturnNotFoundError("id", id);

        // The tracker's child key is SystemIndex, the partition's index on its panel. For example,
        // a record with Id 42, AlarmPanelId 7 and SystemIndex 2 is looked up as panel 7, child 2.
        // A missing entry, or an entry that is not an AlarmPartitionStatusEntity, also returns 404
        // with the same id, so callers cannot tell it apart from a missing record.
        if (_statusTracker.GetChild(session.TenantId, StatusEntityCategory.AlarmPanel, record.AlarmPanelId, StatusEntityCategory.AlarmPartition, record.SystemIndex) is not AlarmPartitionStatusEntity status) return ReturnNotFoundError("id", id);
        return Ok(status);
    }

    [HttpPut("RENBELIX/{id}/Enable")]
    public async ValueTask<ActionResult> EnablePartition([FromRoute] int id,[FromBody] bool val)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // This query asks for the update permission where the read actions ask for view. No
        // cancellation token is passed, so the query and the save are not cancelled by the request
        // token.
        AlarmPartition? record =
            await db.AlarmPartitions
                .FilterActorByPermission(session, i => i.AlarmPanel.Site.PartitionId, i => i.Id, Permissions.View_AlarmPartitions, Permissions.Edit_AlarmPartitions)
                .FilterSoftDeleted()
                .Where(p => p.Id == id)
                .SingleOrDefaultAsync();
        
        if (record == null) return ReturnNotFoundError("id", id);
        
        record.Enable   = val;
        // LastSynced changes on every call, so the save normally reports one changed row even when
        // val equals the stored Enable value.
        record.LastSynced = DateTime.UtcNow;
        int changeCount = await db.SaveChangesAsync();

        return Ok(new { ChangeCount = changeCount });
    }

    [HttpPut("RENBELIX/Label")]
    public async ValueTask<ActionResult> WritePartitionLabel([FromQuery] PartitionQueryParam param, [FromBody]string label)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        // The lookup starts from the panel rather than the partition. The panel must be a RENBELIX
        // panel that passes the permission and soft-delete filters; its partitions are then
        // matched by SystemIndex against the query's partition index. Including the panel and its
        // AlarmServer loads what the command service receives.
        AlarmPartition? partition = await
            db.RENBELIXAlarmPanels.FilterActorByPermission(session,i => i.Site.PartitionId,  i => i.Id, Permissions.View_AlarmPanels, Permissions.Edit_AlarmPartitions)
                .FilterSoftDeleted()
            .Where(e => e.Id == param.PanelId)
            .SelectMany(e => e.AlarmPartitions)
            .Include(e => e.AlarmPanel)
            .ThenInclude(e => e!.AlarmServer)
            .Where(e => e.SystemIndex == param.PartitionIndex)
            .FilterSoftDeleted()
            .SingleOrDefaultAsync();

        // The error names PanelId whether the panel or the partition index failed to match.
        if (partition == null) return ReturnNotFoundError(nameof(param.PanelId), param.PanelId);
        
        // If no command service exists for the panel type, the label is stored in the database
        // only. The hardware write comes before the save, so if it throws, the stored name stays
        // unchanged.
        IIxroViamandService? command = _alarmFactory.GetIxroViamand(partition.AlarmPanel!.Type);
        if (command != null) await command.WritePartitionLabel(partition.AlarmPanel, partition, label);

        partition.Name = label;
        partition.LastSynced = DateTime.UtcNow;
        await db.SaveChangesAsync();

        return Ok(new { param.PartitionIndex, Label = label });
    }

    [HttpGet]
    [HttpGet("ByPrivilege/{Permission}")]
    [HttpGet("RENBELIX/Panel/{panelId}")]
    [HttpGet("RENBELIX/Panel/{panelId}/Zones/{zoneIndex}")]
    public async Task<ActionResult> QueryAlarmPartitions([FromRoute] int? panelId,[FromRoute] int? zoneIndex, [FromQuery] PartitionQueryParam request, CancellationToken ct = default)
    {
        await using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        IQueryable<AlarmPartition> query = db.AlarmPartitions
                .FilterActorByPermission(session, i => i.AlarmPanel.Site.PartitionId, i => i.Id, Permissions.View_AlarmPartitions, Permissions.View_AlarmPartitions)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

        if (panelId != null)
        {
            query = query.Where(p => p.AlarmPanelId == panelId.Value);

            if (zoneIndex != null)
            {
                // The zone is found by its index on the same panel, and its database Id then links
                // through PartitionZones. For example, panel 7 and zone 5 return only partitions
                // of panel 7 whose PartitionZones hold that zone's Id. An unknown or soft-deleted
                // zone gives a validation error rather than an empty page.
                AlarmZone? zone = await db.AlarmZones.FilterSoftDeleted().FirstOrDefaultAsync(e => e.AlarmPanelId == panelId.Value && e.SystemIndex == zoneIndex.Value);
                if (zone == null) return await ReturnValidationError(nameof(zoneIndex), new ValidationResult("Cannot find a zone that matches zone index"));
            
                query = query.Where(p => p.PartitionZones.Any(z=> z.AlarmZoneId == zone!.Id));
            }
        }

        if (request.IncludeSite)
        {
            // The projection copies the partition's columns and navigations and adds the site's Id
            // and name taken through the panel. It keeps Name, so the same default Name ordering
            // still applies to the projected page.
            IQueryable<SiteAlarmPartition> projection = query.Select(e=> new SiteAlarmPartition()
            {
                Id = e.Id,
                Name = e.Name,
                SystemIndex = e.SystemIndex,
                LastSynced = e.LastSynced,
                Enable = e.Enable,
                DeletedOn = e.DeletedOn,
                AlarmPanelId = e.AlarmPanelId,
                AlarmPanel = e.AlarmPanel,
                PartitionZones = e.PartitionZones,
                PartitionAccessCodes = e.PartitionAccessCodes,
                SiteId = e.AlarmPanel!.SiteId,
                SiteName = e.AlarmPanel!.Site!.Name
            });

            var siteRes = await DefaultPagedResponse(projection, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(AlarmPartition.Name)));
            return Ok(siteRes);
        }

        var res = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(AlarmPartition.Name)));

        return Ok(res);
    }
}
