/*
 * Serves the alarm panel endpoints of the web API: paged listing, RENBELIX panel lookup, a
 * partition-to-zone index table, panel model types, live panel status, and add, update and
 * soft-delete of panels. Each action gets the tenant database context and the admin session from
 * the base class. Entity queries are narrowed with FilterActorByPermission and FilterSoftDeleted,
 * so rows the caller may not see or that are deleted give the same 404 as missing ones. Writes
 * call the admin activity factory on the same context before SaveChangesAsync. Panel-side effects
 * go through the command that the alarm factory returns for the panel's Type.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.ACE.Server;
using ProtectorNet.WebServices;
using ProtectorNet.ModelBinder;
using ProtectorNet.StatusManager.Abstract;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

/// <summary>
/// Every route is under api/AlarmPanels, accepts cookie or API-key authentication, and is only
/// reachable while the RENBELIX vendor feature flag is enabled.
/// </summary>
[Route("api/AlarmPanels")]
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[FeatureGate(VendorFeatureFlags.RENBELIX)]
public class AlarmPanelService : SydeRo
{
    /// <summary>
    /// Holds status entities keyed by tenant, category and id across requests; only the status
    /// endpoint uses it.
    /// </summary>
    readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Maps a panel Type to a command object for panel-side actions; callers check for a null
    /// result before using it.
    /// </summary>
    private readonly IAlarmFactory _alarmFactory;

    public AlarmPanelService(
        IMultiTenantConfigurationManager multiTenantConfigurationManager
        , ITenantDatabaseLocator dbLocator
        , ILinkingManager linkingManager
        , IAdminActivityFactory adminActivityFactory
        , IPrivilegeCache privilegeCache
        , IStatusTracker statusTracker
        , IAlarmFactory alarmFactory)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _statusTracker = statusTracker;
        _alarmFactory = alarmFactory;
    }

    [HttpGet]
    public async Task<ActionResult<GenericPagedResponse<AlarmPanel>>> QueryAlarmPanels([FromQuery] GenericPagedRequest<AlarmPanel> request, CancellationToken ct = default)
    {
        var db       = await GetDb();
        var session  = await GetAdminSession();
        var query = db.AlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId,e => e.Id)
            .FilterSoftDeleted()
            .OptionalFilter(request.Filter)
            ;
        // Covers panels of every type the session may see, after the optional request filter; Name
        // ascending is the default order handed to the paging helper.
        var response = await DefaultPagedResponse(query, request, ct,
            new OrderByDefinition(OrderByDirection.Asc, nameof(AlarmPanel.Name)));
        return Ok(response);
    }
    
    [HttpGet("RENBELIX/{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericFindResponse<RENBELIXAlarmPanel>>> FindRENBELIXAlarmPanel([FromRoute] int id, CancellationToken ct = default)
    {
        MainDatabaseContext db       = await GetDb();
        HCCustomSession     session  = await GetAdminSession();
        // An id that belongs to a non-RENBELIX panel is not found in this set and so gives 404.
        RENBELIXAlarmPanel? record = await db.RENBELIXAlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId,e => e.Id)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);
        if (record == null)
            return ReturnNotFoundError(nameof(id), id);
        return Ok(new GenericFindResponse<RENBELIXAlarmPanel>(record));
    }

    #region - Alarm Partition Service (Join Table) -
    /// <summary>
    /// Gets all partition zone.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="ct">The ct.</param>
    /// <returns></returns>
    [HttpGet("RENBELIX/{Id}/JoinTable")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult> GetPartitionZoneJoinTable([FromRoute] int id, CancellationToken ct = default)
    {
        var db       = await GetDb();
        var session  = await GetAdminSession();
        var panel = await db.RENBELIXAlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId,e => e.Id)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);
        // Checking the panel first makes an unknown or hidden id return 404 instead of an empty
        // data list.
        if (panel == null)
            return ReturnNotFoundError(nameof(id), id);

        // Only enabled, non-deleted partitions of this panel count, and each partition-zone link
        // becomes one row. For example, a zone linked to partitions with SystemIndex 1 and 2
        // yields two rows: (1, zone index) and (2, zone index).
        var partitionZones = db.AlarmPartitions
            .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId,e => e.Id)
            .FilterSoftDeleted()
            .Where(e => e.AlarmPanelId == id && e.Enable)
            .Include(p => p.PartitionZones)
            .SelectMany(p => p.PartitionZones);

        // The projection is still an unexecuted query here; it runs against the database when the
        // response is serialized.
        return Ok(new {data = partitionZones.Select(pz => new {PartitionIndex = pz.AlarmPartition.SystemIndex, ZoneIndex = pz.AlarmZone.SystemIndex})});
    }
    #endregion

    [HttpGet("Type/{typeId?}")]
    [SwaggerNotDocumented]
    public async Task<ActionResult<IPagedResultSet<ITypeModel>>> QueryPanelModels([FromQuery] QueryTypeModels request, int? typeId = null)
    {
        var db       = await GetDb();
        var session  = await GetAdminSession();
        // Models come from an in-memory list, not the database; AsQueryable lets the same paging
        // helper run over it.
        var models = TypeModelManager.GetModels().AsQueryable();
        if (typeId.HasValue)
        {
            // The model's Type is cast to int and compared with typeId. Without a typeId every
            // model is returned.
            models = models.Where(_ => (int) _.Type == typeId );
        }
        // Name descending is the default order here, the reverse of the panel listing.
        var response = await DefaultPagedResponse(models, request, 
            new OrderByDefinition(OrderByDirection.Desc, nameof(ITypeModel.Name)));
        return new OkObjectResult(response);
    }

    [HttpGet("{Id}/Status")]
    public async Task<IActionResult> QueryAlarmPanelStatus([FromServices] ITimeProvider tp, [FromRoute] int id
        , CancellationToken ct = default)
    {
        var db        = await GetDb();
        var session   = await GetAdminSession();

        // Site is included because the status entity factory below reads Site.PartitionId.
        var alarmPanel = await db.AlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId,e => e.Id)
            .FilterSoftDeleted()
            .Include(x => x.Site)
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync(ct);
        if (alarmPanel == null)
            return ReturnNotFoundError(nameof(id), id);

        // The status entity is created on first request and reused afterwards, keyed by tenant,
        // category and panel id. The factory always labels it "RENBELIX", whatever the panel type.
        var status = _statusTracker.GetOrAdd(
                session.TenantId
                , ProtectorNet.StatusManager.Abstract.StatusEntityCategory.AlarmPanel
                , alarmPanel.Id
                , c => new AlarmPanelStatusEntity(session.TenantId
                    , alarmPanel.Id
                    , alarmPanel.Site.PartitionId
                    , alarmPanel.IntegrationId
                    , "RENBELIX"
                    , tp
                ))
            as AlarmPanelStatusEntity;

        return Ok(status);
    }
    
    [HttpPost("RENBELIX")]
    [ProducesResponseType(200)]
    [RequiresAccessToAnyPartition(Permissions.Add_AlarmPanels)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<AddRENBELIXPanelResponse>> AddRENBELIXAlarmPanel([FromBody] AddRENBELIXAlarmPanelRequest request)
    {
        // Model validation runs before any database access. The helper returns a plain
        // ActionResult, so it is cast to the typed result.
        if (ValidateModelState(out ActionResult? error) == false)
            return (ActionResult<AddRENBELIXPanelResponse>) error!;

        MainDatabaseContext db      = await GetDb();
        HCCustomSession     session = await GetAdminSession();

        // The site must be non-deleted and visible to the session with Add_AlarmPanels; otherwise
        // the response is 404 on SiteId.
        Site? site = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Add_AlarmPanels).FirstOrDefaultAsync(e=>e.Id == request.SiteId);
        if (site == null)
            return ReturnNotFoundError(nameof(request.SiteId), request.SiteId);

        // Integration IDs must be unique across all non-deleted RENBELIX panels in this tenant
        // database, not just within the chosen site or what the caller can see. A soft-deleted
        // panel's ID may be reused.
        bool duplicate =
            await db.RENBELIXAlarmPanels.FilterSoftDeleted().AnyAsync(e => e.IntegrationId == request.IntegrationId);
        if (duplicate)
            return await ReturnValidationError("IntegrationId",
                new ValidationResult("Not a unique Integration ID", new[] { "IntegrationId" }));

        var entity = new RENBELIXAlarmPanel
        {
            Name = request.Name,
            Type = request.Type,
            SiteId= request.SiteId,
            IntegrationAccessCode =  request.IntegrationAccessCode,
            InstallerCode = request.InstallerCode,
            IntegrationId = request.IntegrationId,
            MasterCode= request.MasterCode
            
        };
        
        db.RENBELIXAlarmPanels.Add(entity);
        // Record activity
        _adminActivityFactory.Create(db, entity, ActivityType.Added);
        // Saving first gives the entity its stored Id, which is needed both by the partition step
        // and by the response.
        await db.SaveChangesAsync();
        // Runs as a second step after the save, using the site's partition and the saved entity.
        await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_AlarmPanels, site.PartitionId, entity);
        // The response echoes the stored codes along with the new Id.
        var result = new AddRENBELIXPanelResponse()
        {
            Id = entity.Id,
            Name = entity.Name,
            IntegrationId = entity.IntegrationId,
            IntegrationAccessCode = entity.IntegrationAccessCode,
            InstallerCode = entity.InstallerCode,
            MasterCode = entity.MasterCode
        };
        return Ok(result);
    }
    [HttpPut("{Id}")]
    [ProducesResponseType(200)]
    [RequiresAccessToAnyPartition(Permissions.Alarm_Panel_Update)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateAlarmPanel([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        MainDatabaseContext db      = await GetDb();
        HCCustomSession     session = await GetAdminSession();

        // Works on panels of any type, and the permission filter itself requires
        // Alarm_Panel_Update on the panel's partition.
        var record = await db.AlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Alarm_Panel_Update)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();
        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // Copies the named request properties onto the tracked record; nothing is written until
        // SaveChangesAsync.
        await ModelBinder.ModelBinder.Bind<AlarmPanel,MainDatabaseContext>(record, request.Properties, db);
        
        // A failed validation returns before SaveChangesAsync, so the bound values are not written
        // by this request.
        if (Validate(record) == false)
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        // Record activity
        _adminActivityFactory.Create(db, record, ActivityType.Updated);

        // The count is the number of entries the context wrote, which can include the activity
        // record.
        int changeCount = await db.SaveChangesAsync();

        return Ok(new GenericUpdateResponse(id, changeCount));
    }
    [HttpPut("RENBELIX/{Id}")]
    [ProducesResponseType(200)]
    [RequiresAccessToAnyPartition(Permissions.Alarm_Panel_Update)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateRENBELIXAlarmPanel([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        MainDatabaseContext db      = await GetDb();
        HCCustomSession     session = await GetAdminSession();

        var record = await db.RENBELIXAlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Alarm_Panel_Update)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();
        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // Binds onto the RENBELIX-specific type, so RENBELIX fields such as MasterCode can be set here,
        // unlike the generic update.
        await ModelBinder.ModelBinder.Bind<RENBELIXAlarmPanel,MainDatabaseContext>(record, request.Properties, db);
        
        if (Validate(record) == false)
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        
        // Record activity
        _adminActivityFactory.Create(db, record, ActivityType.Updated);
        // The panel command runs only when the request names MasterCode. A value that is not a
        // string is passed as null by the as-cast.
        var prop = request.Properties.Where(b => b.Name == nameof(record.MasterCode)).FirstOrDefault();
        if (prop != null)
        {
            // When the factory has no command for this Type, the database update still goes ahead
            // without a panel-side change.
            var command = _alarmFactory.GetIxroViamand(record.Type);
            if (command is not null)
                await command.UpdateMasterCode(record, prop.Value as string);
        }
        // The command runs before this save, so if it throws, neither the update nor the activity
        // record is saved.
        int changeCount = await db.SaveChangesAsync();

        return Ok(new UpdateRENBELIXPanelResponse(id, changeCount));
    }

    [HttpDelete("{Id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(BaseResponse), 404)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteAlarmPanel([FromRoute] int id)
    {
        MainDatabaseContext db      = await GetDb();
        HCCustomSession     session = await GetAdminSession();

        // Only RENBELIX panels can be deleted here; other panel types under this id give 404.
        var record = await db.RENBELIXAlarmPanels
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Delete_AlarmPanels)
            .FilterSoftDeleted()
            .Where(e => e.Id == id)
            .FirstOrDefaultAsync();
        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // The panel is disconnected before anything is marked deleted. If the disconnect throws,
        // no row is soft-deleted.
        var command = _alarmFactory.GetIxroViamand(record.Type);
        if (command is not null)
            await command.DisconnectPanel(record);

        // Partitions and zones of the panel are soft-deleted along with it. Ones already deleted
        // are skipped by the filter and keep their original state.
        var partitions = await db.AlarmPartitions.FilterSoftDeleted().Where(e => e.AlarmPanelId == id).ToListAsync();
        foreach (var partition in partitions)
            partition.DoSoftDelete();
        var zones = await db.AlarmZones.FilterSoftDeleted().Where(e => e.AlarmPanelId == id).ToListAsync();
        foreach (var zone in zones)
            zone.DoSoftDelete();
        // Soft deleted
        record.DoSoftDelete();

        // Record activity
        _adminActivityFactory.Create(db, record, ActivityType.Deleted);

        // One save writes the panel, its partitions, its zones and the activity record together.
        await db.SaveChangesAsync();

        return Ok(new GenericDeleteResponse(id));
    }
}
