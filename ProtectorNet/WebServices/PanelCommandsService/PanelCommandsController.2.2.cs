/*
 * A partial controller that exposes POST endpoints for queuing lock commands and overriding alarm
 * inputs. The three door endpoints follow the same path. Each gets the database and admin session,
 * then finds non-deleted lock panels with the requested NodeId in partitions the caller may use.
 * If none are found it returns a validation error. Otherwise it builds a task from the request
 * with a numeric command code, stamps tenant, initiator and target serial on it, saves it and maps
 * it back onto the request. OverrideInput instead collects matching input configurations, groups
 * them by parent panel MAC address, adds an admin activity for each input, passes the grouped
 * input indexes to _webLink and then saves.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Easy;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.Base;
using ProtectorNet.WebServices.MCU400InternalNetwork;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;
using ActivityType = ProtectorNet.CommonActors.ActivityType;

namespace ProtectorNet.WebServices.PanelCommandsService;

public partial class PanelCommandsController : SydeRo
{
    /// <summary>
    /// Temporarily energise a door lock. 
    /// </summary>
    /// <param name="siteId">The SiteId or null. If passed, will send command to all devices assiicated with that site (cascading). If cascading pass SITE, DEVICES will be ignored</param>
    /// <param name="request">Targets/Details</param>
    [RequiresAccessToAnyPartition(Permissions.Devices_DoorUnlockEnergize_TemporarilyEnergise)]
    [HttpPost("/api/PanelCommands/PulseUnmanagedDoor")]
    [HttpPost("/api/PanelCommands/{SiteId}/PulseUnmanagedDoor")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<PulseDoorResponse>> PulseUnmanagedDoor([FromRoute] int? siteId, [FromBody] PulseUnmanagedDoor request)
    {
        // All queries and the task insert go through this one context, and its changes are
        // committed by the single SaveChangesAsync near the end.
        MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        // IOControllerConfig is included here so that TaskTarget can read its serial numbers after
        // ToListAsync has run. More than one panel can match the NodeId, but only the first
        // contributes to the target.
        var dev = await db.HardwarePanels.Include(p=>p.IOControllerConfig).SelectManyWithPartitionedSessionPermission(session, Permissions.Devices_DoorUnlockEnergize_TemporarilyEnergise)
            .FilterSoftDeleted()
            .WherePanelTypeIs(SPC_LOCK_TYPES)
            .Where(doorState => doorState.NodeId == request.NodeId)
            .ToListAsync();
        // An empty list has several possible causes: the NodeId does not exist, the panel is
        // soft-deleted, it is not a lock type, or it sits outside the caller's permitted
        // partitions. All of these return the same validation error.
        if (dev.Count == 0)
        {
            var z = await ReturnValidationError(request, new ValidationResult(Validation.TaskNotImplemented));
            return z;
        }
        
        // The argument to ToTask is the command code, and each endpoint in this file passes a
        // different one.
        var task = request.ToTask(123);
        task.TenantId = session.TenantId;
        task.InitiatedBy = $"API=>{session.ApiClientId}";
        // This takes the first device's first SPC module serial, falling back to "0" when that is
        // null. For example, with devices A (no serials) and B (serial "X"), the first selected
        // value is null and the target becomes "0", not "X".
        task.TaskTarget = dev.Select(p=>p.IOControllerConfig.SPCModuleSerialNumbers.FirstOrDefault()).FirstOrDefault()??"0";
        db.Add(task);
        // The insert is committed before MapBackToRequest, so any values the save assigns to the
        // task exist when they are copied onto the request.
        await db.SaveChangesAsync();
        task.MapBackToRequest(request);
        // The response is constructed empty, so what MapBackToRequest wrote onto the request is
        // not part of the body.
        return new OkObjectResult(new PulseDoorResponse());
    }
    /// <summary>
    /// Resume a privacy hub deadbolt/passage mode lockset (Returns to scheduled state) 
    /// </summary>
    /// <param name="siteId">The SiteId or null. If passed, will send command to all devices assiicated with that site (cascading). If cascading pass SITE, DEVICES will be ignored</param>
    /// <param name="request">Targets/Details</param>
    [RequiresAccessToAnyPartition(Permissions.Devices_SchlageLockSet_ResumePassageOrDeadBolt)]
    [HttpPost("/api/PanelCommands/ResumeDoor")]
    [HttpPost("/api/PanelCommands/ResumeSchlageLockset")]
    [HttpPost("/api/PanelCommands/{SiteId}/ResumeDoor")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<ResumeDoorResponse>> ResumeDoor([FromRoute] int? siteId, [FromBody] ResumeDoor request)
    {
        // Checks the ResumePassageOrDeadBolt permission named on the attribute when selecting
        // the lockset.
        MainDatabaseContext db = await GetDb();
        // The session supplies TenantId and ApiClientId, which are stamped on the task further
        // down.
        HCCustomSession session = await GetAdminSession();
        
        
        var dev = await db.HardwarePanels.Include(p=>p.IOControllerConfig).SelectManyWithPartitionedSessionPermission(session, Permissions.Devices_SchlageLockSet_ResumePassageOrDeadBolt)
            .FilterSoftDeleted()
            .WherePanelTypeIs(SPC_LOCK_TYPES)
            .Where(doorState => doorState.NodeId == request.NodeId)
            .ToListAsync();
        if (dev.Count == 0)
        {
            var z = await ReturnValidationError(request, new ValidationResult(Validation.TaskNotImplemented));
            return z;
        }
        // This follows the same flow as PulseUnmanagedDoor but with a different command code.
        var task = request.ToTask(116);
        task.TenantId = session.TenantId;
        task.InitiatedBy = $"API=>{session.ApiClientId}";
        task.TaskTarget = dev.Select(p=>p.IOControllerConfig.SPCModuleSerialNumbers.FirstOrDefault()).FirstOrDefault()??"0";
        // ExtraData is explicitly cleared here, whereas ResumeUnmanagedDoor fills it with the
        // request's Type.
        task.ExtraData = null;
        db.Add(task);
        await db.SaveChangesAsync();
        task.MapBackToRequest(request);
        return new OkObjectResult(new ResumeDoorResponse());
    }
    
    /// <summary>
    /// Resume a non-privacy hub deadbolt/passage mode lockset (Returns to scheduled state) 
    /// </summary>
    /// <param name="siteId">The SiteId or null. If passed, will send command to all devices assiicated with that site (cascading). If cascading pass SITE, DEVICES will be ignored</param>
    /// <param name="request">Targets/Details</param>
    [RequiresAccessToAnyPartition(Permissions.Devices_SchlageLockSet_ResumePassageOrDeadBolt)]
    [HttpPost("/api/PanelCommands/ResumeUnmanagedDoor")]
    [HttpPost("/api/PanelCommands/{SiteId}/ResumeUnmanagedDoor")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<ResumeDoorResponse>> ResumeUnmanagedDoor([FromRoute] int? siteId, [FromBody] ResumeUnmanagedDoor request)
    {
        MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        
        // Like ResumeDoor, this filters devices by the ResumePassageOrDeadBolt permission, so a
        // lockset outside the caller's permitted partitions leads to the not-found validation error below.
        var dev = await db.HardwarePanels.Include(p=>p.IOControllerConfig).SelectManyWithPartitionedSessionPermission(session, Permissions.Devices_SchlageLockSet_ResumePassageOrDeadBolt)
            .FilterSoftDeleted()
            .WherePanelTypeIs(SPC_LOCK_TYPES)
            .Where(doorState => doorState.NodeId == request.NodeId)
            .ToListAsync();
        if (dev.Count == 0)
        {
            var z = await ReturnValidationError(request, new ValidationResult(Validation.TaskNotImplemented));
            return z;
        }
        // Same lookup as ResumeDoor; only the command code, ExtraData and Timeout differ.
        var task = request.ToTask(97);
        task.TenantId = session.TenantId;
        task.InitiatedBy = $"API=>{session.ApiClientId}";
        task.TaskTarget = dev.Select(p=>p.IOControllerConfig.SPCModuleSerialNumbers.FirstOrDefault()).FirstOrDefault()??"0";
        // Interpolation stores request.Type as text; for an enum value this is its name.
        task.ExtraData = $"{request.Type}";
        // Of the three door endpoints, only this one overrides the timeout that ToTask produced,
        // setting it to zero seconds.
        task.Timeout = TimeSpan.FromSeconds(0);
        db.Add(task);
        await db.SaveChangesAsync();
        task.MapBackToRequest(request);
        return new OkObjectResult(new ResumeDoorResponse());
    }


    /// <summary>
    /// Control the alarm input primarily to handle lockdown of a building
    /// </summary>
    /// <param name="siteId">StitetId if applying to all of the inputs assigned in a site.</param>
    /// <param name="request">Mode, InputIds/SiteId</param>
    [RequiresAccessToAnyPartition(Permissions.AlarmInput_ForceControl)]
    [HttpPost("/api/PanelCommands/OverrideInput")]
    [HttpPost("/api/PanelCommands/{SiteId}/OverrideInput")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<OverrideInputResponse>> OverrideInput([FromRoute] int? siteId, [FromBody] OverrideInput request)
    {
        MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        var inputToUseIO = 16; // 500 or MCU400 Input for use as input
        // This query is not executed here; each branch below adds its own filters before
        // materialising it. Soft-delete filtering applies to both sites and their panels.
        var baseQuery = db.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .Include(a => a.InputConfigurationItems)
            .ThenInclude(a => a.ParentPanel)
            .FilterSoftDeleted();
        // The list is copied so that AddRange extends a local list rather than the shared
        // PRS_TYPES collection.
        var panelTypes = new List<string>(PRS_TYPES);
        panelTypes.AddRange(IO_TYPES);
        Dictionary<string, List<PanelInputConfiguration>> toOverride;
        // A route siteId takes precedence, so any InputIds sent in the body are ignored when a
        // site is given.
        if (siteId.HasValue)
        {
            // This selects every permitted input with the matching usage value on the site's
            // panels. GroupBy makes each MAC address unique, so ToDictionary cannot meet duplicate
            // keys.
            toOverride = (await baseQuery
                .Where(a => a.SiteId == siteId)
                .WherePanelTypeIs(panelTypes)
                .SelectMany(a => a.InputConfigurationItems)
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(session, Permissions.AlarmInput_ForceControl)
                .Where(a => a.InputUsageVal == inputToUseIO)
                .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        } else if (request.InputIds is {Count: > 0})
        {
            // The ids are copied into an array so that Contains can be translated into the
            // database query.
            var inputIds = request.InputIds.ToArray();
            // Ids that are not permitted, have a different usage value or are unknown are dropped
            // silently. For example, for ids [5, 9] where only 5 qualifies, the override proceeds
            // with 5 alone.
            toOverride = (await baseQuery
                .WherePanelTypeIs(panelTypes)
                .SelectMany(a => a.InputConfigurationItems)
                .FilterDevicesByPermission(session, Permissions.AlarmInput_ForceControl)
                .Include(a => a.ParentPanel)
                .Where(a => a.InputUsageVal == inputToUseIO && inputIds.Contains(a.Id))
                .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
        }
        else
        {
            // Neither a site nor a non-empty InputIds list was supplied, so the error names both
            // fields.
            return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrInputRequired, new []{"SiteId","InputIds"}));
        }
        // Both branches can produce an empty map once the filters are applied, which is reported
        // as input-not-found.
        if (toOverride.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound));
        }
        
        foreach (var panel in toOverride)
        {
            foreach (var input in panel.Value)
            {
                // Override types other than these three add no activity record, but they are still
                // passed to _webLink below.
                switch (request.OverrideType)
                {
                    case InputOverrideType.Lockdown:
                        _adminActivityFactory.Create(db, input, ActivityType.APIInputLockdown);
                        break;
                    case InputOverrideType.ArmSchedule:
                        _adminActivityFactory.Create(db, input, ActivityType.APIInputArm);
                        break;
                    case InputOverrideType.Unlock:
                        _adminActivityFactory.Create(db, input, ActivityType.APIInputUnlock);
                        break;
                }
            }
            
        }
        // The map sent is MAC address to input indexes on that panel, for example {"mac1": [3,
        // 7]}. This call runs before SaveChangesAsync, so if the save fails the override has
        // already been handed to _webLink while the activities are not stored.
        _webLink.OverrideInputs(session.TenantId, session, toOverride.ToDictionary(a=>a.Key, a=> a.Value.Select(b=>b.IndexOnPanel).ToList()), request.OverrideType);
        await db.SaveChangesAsync();
        // The response rebuilds the same MAC-to-index map that was passed to _webLink, together
        // with the requested override type.
        return new OkObjectResult(new OverrideInputResponse(request.OverrideType, toOverride.ToDictionary(a=>a.Key, a=> a.Value.Select(b=>b.IndexOnPanel).ToList())));
    }
}
