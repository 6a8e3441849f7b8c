/*
 * Sends commands to alarm panels for a batch of partition or zone ids and reports the outcome for
 * each id. Each endpoint passes a lambda to a shared helper. The helper opens the tenant database,
 * reads the admin session and loads only the records that session may act on. For each record it
 * asks the alarm factory for the implementation that matches the panel's type, then runs the
 * lambda. Outcomes collect in one IxroViamandResponse, so a failing panel never stops the rest of
 * the batch. Resetting duress also clears the duress flag in the shared status tracker.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.WebAPI.Controllers.IxroViamandService;

/// <summary>
/// Any of the three listed schemes can authenticate a caller, and the per-item permission checks in
/// the helpers still apply on top of that.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class IxroViamandService : SydeRo
{
    /// <summary>
    /// Resolves a panel type to its command implementation; it is called once per item, so one
    /// batch can mix panel types.
    /// </summary>
    private readonly IAlarmFactory _alarmFactory;
    /// <summary>
    /// Cached status keyed by tenant, category and entity id; in this class only ResetDuressAsync
    /// changes it.
    /// </summary>
    private readonly IStatusTracker _statusTracker;

    public IxroViamandService(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        IAlarmFactory alarmFactory,
        IStatusTracker statusTracker) : base(multiTenantConfigurationManager,
        dbLocator,
        linkingManager,
        adminActivityFactory,
        privilegeCache)
    {
        _alarmFactory = alarmFactory;
        _statusTracker = statusTracker;
    }

    /// <summary>
    /// Arming checks the arm/disarm permission rather than the general access permission, and sends
    /// request.State unchanged to every permitted partition.
    /// </summary>
    [HttpPost("/api/IxroViamands/ArmPartition")]
    public async Task<IActionResult> ArmPartitionAsync([FromBody] ArmPartitionRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Arm_Disarm_Partition,
            (ixroViamand, partition) =>
                ixroViamand.ArmPartitionAsync(partition.AlarmPanel, partition, request.State));
    }

    [HttpPost("/api/IxroViamands/DisarmPartition")]
    public async Task<IActionResult> DisarmPartitionAsync([FromBody] AlarmPartitionCommandRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Arm_Disarm_Partition,
            (ixroViamand, partition) =>
                ixroViamand.DisarmPartitionAsync(partition.AlarmPanel, partition));
    }

    /// <summary>
    /// The same OutputIndex and State from the request are applied to every listed partition.
    /// </summary>
    [HttpPost("/api/IxroViamands/ActivateCommandOutput")]
    public async Task<IActionResult> ActivateCommandOutputAsync([FromBody] ActivateAlarmOutputRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.ActivateCommandOutputAsync(partition.AlarmPanel, partition, request.OutputIndex,
                    request.State));
    }

    [HttpPost("/api/IxroViamands/ActivateAlarm")]
    public async Task<IActionResult> ActivateAlarmAsync([FromBody] ActivateAlarmRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.ActivateAlarmAsync(partition.AlarmPanel, partition, request.Type));
    }

    [HttpPost("/api/IxroViamands/SilenceAlarm")]
    public async Task<IActionResult> SilenceAlarmAsync([FromBody] AlarmPartitionCommandRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.SilenceAlarmAsync(partition.AlarmPanel, partition)
        );
    }

    [HttpPost("/api/IxroViamands/SetDoorChimeState")]
    public async Task<IActionResult> SetDoorChimeStateAsync([FromBody] SetDoorChimeStateRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.SetDoorChimeStateAsync(partition.AlarmPanel, partition, request.State)
        );
    }

    /// <summary>
    /// The same request.Key is sent to the panel of each permitted partition in turn.
    /// </summary>
    [HttpPost("/api/IxroViamands/Key")]
    public async Task<IActionResult> KeyPressed([FromBody] KeyPressedRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.KeyPressed(partition.AlarmPanel, partition, request.Key)
        );
    }

    /// <summary>
    /// Bypassing a zone checks the manage permission, which is stricter than the access permission
    /// the other zone endpoints use.
    /// </summary>
    [HttpPost("/api/IxroViamands/BypassZone")]
    public async Task<IActionResult> BypassZoneAsync([FromBody] BypassZoneRequest request)
    {
        return await ZoneCommandAsync(request,
            Permissions.Bypass_Zone,
            (ixroViamand, partition, zone) =>
                ixroViamand.BypassZoneAsync(partition.AlarmPanel, partition, zone, request.Bypass)
        );
    }

    [HttpPost("/api/IxroViamands/SetZoneBypassEnable")]
    public async Task<IActionResult> SetZoneBypassEnableAsync([FromBody] SetZoneBypassEnableRequest request)
    {
        return await ZoneCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition, zone) =>
                ixroViamand.SetZoneBypassEnableAsync(partition.AlarmPanel, partition, zone, request.Enable)
        );
    }

    [HttpPost("/api/IxroViamands/SetChimeFunctionEnable")]
    public async Task<IActionResult> SetChimeFunctionEnableAsync([FromBody] SetZoneChimeFunctionEnableRequest request)
    {
        return await ZoneCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition, zone) =>
                ixroViamand.SetZoneChimeFunctionEnableAsync(partition.AlarmPanel, partition, zone, request.Enable)
        );
    }

    /// <summary>
    /// Uses the same query and loop as PartitionCommandAsync, plus a status update after each
    /// successful panel command.
    /// </summary>
    [HttpPost("/api/IxroViamands/ResetDuress")]
    public async Task<IActionResult> ResetDuressAsync([FromBody] AlarmPartitionCommandRequest request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var partitions = await db.AlarmPartitions
            .Include(e => e.AlarmPanel)
            .ThenInclude(e => e.AlarmServer)
            .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id,
                Permissions.Perform_AlarmPartition_Actions)
            .FilterSoftDeleted()
            .Where(e => request.PartitionIds.Contains(e.Id))
            .ToListAsync();

        var response = new IxroViamandResponse();

        foreach (var partition in partitions)
        {
            try
            {
                var ixroViamand = _alarmFactory.GetIxroViamand(partition.AlarmPanel.Type);

                await ixroViamand.ResetDuress(partition.AlarmPanel, partition);

                // The cached panel status is looked up by tenant and panel id. If the tracker
                // holds no entry for that panel, the update is skipped and the partition still
                // counts as a success.
                var panelStatus = _statusTracker.Get(
                    session.TenantId,
                    StatusEntityCategory.AlarmPanel,
                    partition.AlarmPanelId
                );
                if (panelStatus != null)
                {
                    // Finds or creates the partition's child status, matched by its SystemIndex
                    // within the panel.
                    var partitionStatus = panelStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.AlarmPartition,
                        partition.SystemIndex, AlarmPanelType.RENBELIX.ToString()) as AlarmPartitionStatusEntity;
                    // Clears only the duress bit and leaves every other alarm source flag as it
                    // was.
                    partitionStatus.AlarmSource &= ~AlarmSource.Duress;
                }

                // The id is recorded only after both the panel command and the status update
                // finish; an exception in either puts it in Errors instead.
                response.Success.Add(partition.Id);
            }
            catch (Exception ex)
            {
                response.Errors.Add(partition.Id, ex.Message);
            }
        }

        return Ok(response);
    }

    [HttpPost("/api/IxroViamands/sendmessage/{integrationId}/{message}")]
    public async Task<IActionResult> SendMessageToRENBELIX([FromRoute] string integrationId, [FromRoute] string message)
    {
        using var db = await GetDb();
        var panel = await db.RENBELIXAlarmPanels.Include(e => e.AlarmServer).FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.IntegrationId == integrationId);
        if (panel == null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);
        var ixroViamand = _alarmFactory.GetIxroViamand(AlarmPanelType.RENBELIX);
        await ixroViamand.SendMessage(panel, message);
        return Ok(true);
    }

    [HttpPost("/api/IxroViamands/RefreshAlarmPartition")]
    public async Task<IActionResult> RefreshAlarmPartition([FromBody] AlarmPartitionCommandRequest request)
    {
        return await PartitionCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition) =>
                ixroViamand.RefreshAlarmPartition(partition.AlarmPanel, partition));
    }

    /// <summary>
    /// This method shares its name with the partition refresh; the route and the request type tell
    /// the two apart.
    /// </summary>
    [HttpPost("/api/IxroViamands/RefreshAlarmZone")]
    public async Task<IActionResult> RefreshAlarmPartition([FromBody] AlarmZoneCommandRequest request)
    {
        return await ZoneCommandAsync(request,
            Permissions.Perform_AlarmPartition_Actions,
            (ixroViamand, partition, zone) =>
                ixroViamand.RefreshAlarmZone(partition.AlarmPanel, partition, zone));
    }


    /// <summary>
    /// The query filters by permission, using the site's partition id and each alarm partition's
    /// own id. Ids the caller may not use, soft-deleted ones and unknown ones are dropped silently
    /// and appear in neither Success nor Errors. An id repeated in the request still yields one
    /// row, so it is commanded once.
    /// </summary>
    private async Task<IActionResult> PartitionCommandAsync(
        AlarmPartitionCommandRequest request,
        Permissions permission,
        Func<IIxroViamandService, AlarmPartition, Task> selector
    )
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The panel and its server are loaded with each partition so the command implementation
        // receives them already filled in.
        var partitions = await db.AlarmPartitions
            .Include(e => e.AlarmPanel)
            .ThenInclude(e => e.AlarmServer)
            .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, permission)
            .FilterSoftDeleted()
            .Where(e => request.PartitionIds.Contains(e.Id))
            .ToListAsync();

        var response = new IxroViamandResponse();

        // Commands are awaited one after another, so the request time grows with the number of
        // partitions.
        foreach (var partition in partitions)
        {
            try
            {
                var ixroViamand = _alarmFactory.GetIxroViamand(partition.AlarmPanel.Type);

                await selector(ixroViamand, partition);

                response.Success.Add(partition.Id);
            }
            catch (Exception ex)
            {
                response.Errors.Add(partition.Id, ex.Message);
            }
        }

        // Returns 200 OK even if every item failed, so callers must check Errors to know the
        // outcome.
        return Ok(response);
    }

    /// <summary>
    /// Unlike partitions, zones are not filtered by permission in the query. Instead, each zone's
    /// partition links are checked in order, and the first partition the session holds the
    /// permission on is passed to the command. For example, if a zone is linked to partitions A and
    /// B and the caller may use only B, the command runs with B.
    /// </summary>
    private async Task<IActionResult> ZoneCommandAsync(
        AlarmZoneCommandRequest request,
        Permissions permission,
        Func<IIxroViamandService, AlarmPartition, AlarmZone, Task> selector
    )
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The site is loaded because the permission check needs its PartitionId, and the partition
        // links with their partitions are loaded because the chosen partition is handed to the
        // command.
        var zones = await db.AlarmZones
            .Include(e => e.AlarmPanel)
            .ThenInclude(e => e.AlarmServer)
            .Include(e => e.AlarmPanel.Site)
            .Include(e => e.PartitionZones)
            .ThenInclude(e => e.AlarmPartition)
            .FilterSoftDeleted()
            .Where(e => request.ZoneIds.Contains(e.Id))
            .ToListAsync();

        var response = new IxroViamandResponse();

        foreach (var zone in zones)
        {
            PartitionZone partitionZone = null;

            foreach (var partition in zone.PartitionZones)
                if (session.HasPermission(zone.AlarmPanel.Site.PartitionId, partition.AlarmPartitionId, permission))
                {
                    partitionZone = partition;
                    break;
                }

            // A zone with no permitted partition, including one with no partition links, gets the
            // NotFound message. That is the same message a missing record would give. Unknown or
            // soft-deleted zone ids are simply absent from the response.
            if (partitionZone == null)
            {
                response.Errors.Add(zone.Id, string.Format(Validation.NotFound, zone.Id));
                continue;
            }

            try
            {
                // The implementation is picked from the zone's own panel type; the chosen
                // partition is only passed along as an argument.
                var ixroViamand = _alarmFactory.GetIxroViamand(zone.AlarmPanel.Type);

                await selector(ixroViamand, partitionZone.AlarmPartition, zone);

                response.Success.Add(zone.Id);
            }
            catch (Exception ex)
            {
                // A failure on one zone is recorded under that zone's id, and the remaining zones
                // are still processed.
                response.Errors.Add(zone.Id, ex.Message);
            }
        }

        return Ok(response);
    }

    private async Task<IActionResult> AccessCodeCommandAsync(
        AlarmAccesscodeCommandRequest request,
        Permissions permission,
        Func<IIxroViamandService, AlarmPartition, AlarmAccessCode, Task> selector
    )
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var accessCodes = await db.AlarmAccessCodes
            .Include(e => e.AlarmPanel)
            .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, permission)
            .FilterSoftDeleted()
            .Where(e => request.AccessCodeIds.Contains(e.Id))
            .ToListAsync();

        var response = new IxroViamandResponse();

        foreach (var accessCode in accessCodes)
        {
            PartitionAccessCode partitionAccessCode = null;

            foreach (var partition in accessCode.PartitionAccessCodes)
                if (session.HasPermission(accessCode.AlarmPanel.Site.PartitionId, partition.AlarmPartitionId,
                        permission))
                {
                    partitionAccessCode = partition;
                    break;
                }

            if (partitionAccessCode == null)
            {
                response.Errors.Add(accessCode.Id, string.Format(Validation.NotFound, accessCode.Id));
                continue;
            }

            try
            {
                var ixroViamand = _alarmFactory.GetIxroViamand(accessCode.AlarmPanel.Type);

                await selector(ixroViamand, partitionAccessCode.AlarmPartition, accessCode);

                response.Success.Add(accessCode.Id);
            }
            catch (Exception ex)
            {
                response.Errors.Add(accessCode.Id, ex.Message);
            }
        }

        return Ok(response);
    }
}
