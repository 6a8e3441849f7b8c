/*
 * Exposes the HTTP endpoints for alarm panels: paged listing, lookup, live status, update, add,
 * delete and a partition-to-zone index table. Most actions follow the same path: open the tenant
 * database, get the admin session, then load the panel through FilterSoftDeleted and
 * FilterActorByPermission. A panel that is deleted, absent or outside the admin's permitted
 * partitions therefore gets the same not-found reply. Live status lives in the shared
 * IStatusTracker, keyed by tenant, category and panel id. Device-side actions come from
 * IAlarmFactory by panel type, and writes record an admin activity on the same context before
 * SaveChangesAsync.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService;

/// <summary>
/// The route, the three accepted authentication schemes and the feature gate apply to every action,
/// so the whole controller is unavailable while the RENBELIX flag is off.
/// </summary>
[Route("api/AlarmPanels")]
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.RENBELIX)]
public class AlarmPanelService : SydeRo
{
    /// <summary>
    /// Shared across requests; entries outlive a single call and are only created in
    /// QueryAlarmPanelStatus and removed in DeleteAlarmPanel.
    /// </summary>
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Returns the command object for a panel type; callers treat a null result as "no device
    /// action" and skip it.
    /// </summary>
    private readonly IAlarmFactory _alarmFactory;
    private readonly IDeviceFeatureCache _featureCache;

    /// <summary>
    /// The first five dependencies go to SydeRo, which supplies the database, session,
    /// privilege cache and activity factory used below.
    /// </summary>
    public AlarmPanelService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IStatusTracker statusTracker, IAlarmFactory alarmFactory, IDeviceFeatureCache featureCache) : base(multiTenantConfigurationManager,dbLocator,linkingManager, adminActivityFactory, privilegeCache)
    {
        _statusTracker = statusTracker;
        _alarmFactory = alarmFactory;
        _featureCache = featureCache;
    }

    [HttpGet]
    public async Task<ActionResult<GenericPagedResponse<AlarmPanel>>> QueryAlarmPanels([FromQuery] GenericPagedRequest<AlarmPanel> request, CancellationToken ct = default)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Include loads each panel's AlarmServer with it; the request filter is applied after the
        // soft-delete and permission filters, so it can only narrow the permitted set.
        var query = db.AlarmPanels.Include(e => e.AlarmServer).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.View_AlarmPanels).OptionalFilter(request.Filter);

        // Name ascending is passed as the default ordering for the page.
        var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(AlarmPanel.Name)));
        return Ok(result);
    }

    [HttpGet("RENBELIX/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericFindResponse<RENBELIXAlarmPanel>>> FindRENBELIXAlarmPanel([FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // The permission filter runs before the id match, so an existing panel the admin may not
        // read yields 404 rather than a forbidden reply.
        var record = await db.RENBELIXAlarmPanels.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.View_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync(ct);

        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // Get does not create an entry, so status may be null here, as it also is when the stored
        // entry is not an AlarmPanelStatusEntity; the response is built either way.
        var status = _statusTracker.Get(session.TenantId, StatusEntityCategory.AlarmPanel, record.Id) as AlarmPanelStatusEntity;

        return Ok(new GetAlarmPanelResponse(record, status));
    }

    [HttpGet("Type/{typeId?}")]
    [SwaggerNotDocumented]
    public async Task<ActionResult<IPagedResultSet<ITypeModel>>> QueryPanelModels([FromQuery] QueryTypeModels request, int? typeId = null)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Models come from TypeModelManager in memory, not from the database, and are queried as
        // LINQ to objects.
        var query = TypeModelManager.GetModels().AsQueryable();

        // typeId is compared with the enum cast to int, so typeId 2 keeps only models whose Type
        // has the underlying value 2.
        if (typeId.HasValue)
            query = query.Where(a => (int)a.Type == typeId);

        // Unlike the panel listing, the default order here is Name descending.
        var result = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Descending, nameof(AlarmPanel.Name)));
        return new OkObjectResult(result);
    }

    [HttpGet("{id}/Status")]
    public async Task<IActionResult> QueryAlarmPanelStatus([FromServices] ITimeProvider tp, [FromRoute] int id, CancellationToken ct = default)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Site is included because the status entity built below needs Site.PartitionId.
        var alarmPanel = await db.AlarmPanels.Include(x => x.Site).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.View_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync(ct);

        if (alarmPanel == null)
            return ReturnNotFoundError(nameof(id), id);

        // The first call for a panel creates and stores its status entity from the panel's tenant,
        // partition and IntegrationId; later calls return the stored one, so changes to those
        // panel fields are not reflected in an existing entry.
        var status = _statusTracker.GetOrAdd(session.TenantId, StatusEntityCategory.AlarmPanel, alarmPanel.Id, c => new AlarmPanelStatusEntity(session.TenantId, alarmPanel.Id,alarmPanel.Site.PartitionId, alarmPanel.IntegrationId!, "RENBELIX", tp, _featureCache)) as AlarmPanelStatusEntity;

        return Ok(status);
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_AlarmPanels)]
    [HttpPut("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateAlarmPanel([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Loading needs both EditSite and Write, matching the attribute on the action.
        var record = await db.AlarmPanels.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.Edit_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync();

        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // Bind writes the request properties onto the tracked entity; if validation then fails the
        // method returns before saving, so the changes are dropped with the context.
        await ModelBinder.ModelBinder.Bind(record, request.Properties, db);

        if (!Validate(record))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, record, ActivityType.Modified);


        // changeCount is the number of rows SaveChangesAsync wrote, including the activity record
        // if the factory added one.
        int changeCount = await db.SaveChangesAsync();
        return Ok(new GenericUpdateResponse(id, changeCount));
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_AlarmPanels)]
    [HttpPut("RENBELIX/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateRENBELIXAlarmPanel([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        var record = await db.RENBELIXAlarmPanels.Include(e=>e.AlarmServer).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.Edit_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync();

        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        var oldMasterCode = record.MasterCode;
        
        
        await ModelBinder.ModelBinder.Bind(record, request.Properties, db);

        if (!Validate(record))
            return await ReturnValidationError(request, LastValidationResults.ToArray());

        _adminActivityFactory.Create(db, record, ActivityType.Modified);

        // The device command runs only when the request named MasterCode; a non-string value
        // arrives as null through the as cast.
        var prop = request.Properties.Where(b => b.Name == nameof(record.MasterCode)).FirstOrDefault();
        if (prop != null)
        {
            var command = _alarmFactory.GetIxroViamand(record.Type);

            // This runs before SaveChangesAsync, so if UpdateMasterCode throws, none of the bound
            // changes are saved.
            if (command != null)
                await command.UpdateMasterCode(record, prop.Value as string);
        }
        
        int changeCount = await db.SaveChangesAsync();

        
        return Ok(new UpdateRENBELIXPanelResponse(id, changeCount));
    }
    

    [RequiresAccessToAnyPartition(Permissions.Add_AlarmPanels)]
    [HttpPost("RENBELIX")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<AddRENBELIXPanelResponse>> AddRENBELIXAlarmPanel([FromBody] AddRENBELIXAlarmPanelRequest request)
    {
        // Model-state errors are returned before any database or session work.
        if (!ValidateModelState(out var result))
            return result;

        using (var db = await GetDb())
        {
            var session = await GetAdminSession();
            
            //get the site to check if the partition Id is valid.

            var alarmServer = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Add_AlarmPanels).Where(e => e.Id == request.SiteId).FirstOrDefaultAsync();
            
            if (alarmServer == null)
                return ReturnNotFoundError(nameof(request.SiteId), request.SiteId);

            // Uniqueness is checked only against panels that are not soft-deleted, so a deleted
            // panel's IntegrationId can be reused.
            if (await db.RENBELIXAlarmPanels.FilterSoftDeleted().AnyAsync(e => e.IntegrationId == request.IntegrationId))
                return await ReturnValidationError(nameof(request.IntegrationId), new ValidationResult("Not a unique Integration ID", new[] { nameof(request.IntegrationId) }));

            var record = new RENBELIXAlarmPanel
            {
                Name = request.Name,
                Type = request.Type,
                SiteId = request.SiteId,
                IntegrationAccessCode = request.IntegrationAccessCode,
                InstallerCode = request.InstallerCode,
                IntegrationId = request.IntegrationId,
                MasterCode = request.MasterCode,
                AlarmServerId = request.AlarmServerId
            };

            db.RENBELIXAlarmPanels.Add(record);
            _adminActivityFactory.Create(db, record, ActivityType.Added);

            //no devices attached. Save before creating the Inclusive Partition privilege
            await db.SaveChangesAsync();
            // The first save gives record its generated Id and also stores the Addition activity;
            // InclusivePartitionAdd then ties that Id to the site's partition.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_AlarmPanels, alarmServer.PartitionId, record);

            // Every value is echoed back from the saved record, including the three codes.
            return Ok(new AddRENBELIXPanelResponse
            {
                Id = record.Id,
                Name = record.Name,
                IntegrationId = record.IntegrationId,
                IntegrationAccessCode = record.IntegrationAccessCode,
                InstallerCode = record.InstallerCode,
                MasterCode = record.MasterCode,
                AlarmServerId = record.AlarmServerId!.Value
            });
        }
    }
    
    [HttpDelete("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteAlarmPanel([FromRoute] int id)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();
        
        // Only RENBELIX panels can be deleted here, and the admin needs Delete permission on the
        // panel's partition.
        var record = await db.RENBELIXAlarmPanels.Include(e => e.AlarmServer).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.Delete_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync();

        if (record == null)
            return ReturnNotFoundError(nameof(id), id);

        // The device is disconnected before anything is marked deleted; if DisconnectPanel throws,
        // no database change is saved.
        var command = _alarmFactory.GetIxroViamand(record.Type);

        if (command != null)
            await command.DisconnectPanel(record);
        
        // Partitions and zones are marked deleted on tracked entities, and the panel, its children
        // and the activity are all written by the single SaveChangesAsync at the end.
        var partitions = await db.AlarmPartitions.FilterSoftDeleted().Where(e=>e.AlarmPanelId == id).ToListAsync();

        foreach (var partition in partitions)
            ServiceExtensionHelpers.DoSoftDelete(partition);
        
        var zones = await db.AlarmZones.FilterSoftDeleted().Where(e => e.AlarmPanelId == id).ToListAsync();

        foreach (var zone in zones)
            ServiceExtensionHelpers.DoSoftDelete(zone);
        
        ServiceExtensionHelpers.DoSoftDelete(record);
        
        _adminActivityFactory.Create(db, record, ActivityType.Deleted);

        // The status entry is removed before the save; the status endpoint will not recreate it,
        // because its lookup filters out soft-deleted panels.
        _statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.AlarmPanel, id);

        await db.SaveChangesAsync();
        return Ok(new GenericDeleteResponse(id));
    }
    
    [HttpGet("RENBELIX/{id}/JoinTable")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetPartitionZoneJoinTable([FromRoute] int id, CancellationToken ct = default)
    {
        using  var db = await GetDb();
    
        var session = await GetAdminSession();
        
        // The panel is checked first so an unknown or unreadable id returns 404 instead of an
        // empty table.
        var dbRecord = await db.RENBELIXAlarmPanels.FilterSoftDeleted().FilterActorByPermission(session, e => e.Site!.PartitionId, e => e.Id, Permissions.View_AlarmPanels).Where(e => e.Id == id).FirstOrDefaultAsync(ct);
    
        if (dbRecord == null)
            return ReturnNotFoundError(nameof(id), id);
    
        // Only enabled, non-deleted partitions the admin may read are used; each join row becomes
        // a pair of system indexes, so partition 1 linked to zones 3 and 4 gives {1,3} and {1,4}.
        var result = await db.AlarmPartitions.FilterSoftDeleted().FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.View_AlarmPanels).Where(e=>e.AlarmPanelId == id && e.Enable).SelectMany(e => e.PartitionZones).Select(e=> new{PartitionIndex = e.AlarmPartition.SystemIndex, ZoneIndex = e.AlarmZone.SystemIndex}).ToListAsync();

        // The list is wrapped in an anonymous object under a Result property.
        return Ok(new{Result=result});
    }
}
