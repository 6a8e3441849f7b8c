/*
 * Serves read-only lookups over Schlage Engage sites, their lock and gateway devices, locks,
 * gateways, access privilege group assignments and users. Each action opens the tenant database,
 * reads the admin session, drops soft-deleted rows, applies a permission filter and maps the rows
 * to response objects or returns a not-found error. The site, lock and gateway listings load their
 * rows into memory, check permissions against preloaded lists, and only then page and sort the
 * in-memory result. Live connection state comes from _engageLink.Gateway when it is set and is
 * false otherwise.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Controllers;
using ProtectorNet.NCE;
using ProtectorNet.ByteTable;
using ProtectorNet.Auth.Abstract;
using System.Collections.Generic;
using System;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService;

/// <summary>
/// A request is accepted when any one of the Cookies, apikey or odysseykey schemes authenticates
/// it.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class SchlageServerService : SydeRo
{
    private readonly IPathLocator _pathLocator;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly IPanelDataManager _panelDataManager;
    /// <summary>
    /// Its Gateway property may be null; every connection check below tests it first and leaves
    /// Connected false in that case.
    /// </summary>
    private readonly IEngageLink _engageLink;
    private readonly IByteTableDirector _byteTableDirector;

    /// <summary>
    /// Five of the dependencies go to the base class; the other five are kept in fields.
    /// </summary>
    public SchlageServerService(IEngageLink engageLink,IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ProtectorNet.ACE.Server.ILinkingManager linkingManager,IAdminActivityFactory adminActivityFactory,IPanelDataManager panelDataManager,IPathLocator pathLocator, INotificationProcessor notificationProcessor, IByteTableDirector byteTableDirector, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _pathLocator = pathLocator;
        _notificationProcessor = notificationProcessor;
        _panelDataManager = panelDataManager;
        _byteTableDirector = byteTableDirector;
        _engageLink = engageLink;
    }

    #region DB methods
	[HttpGet(template: "/api/Schlage/DB/GetEngageSites")]
	public async Task<IActionResult> GetEngageSitesDb([FromQuery] GenericPagedRequest<SitesResponse> request = null, CancellationToken ct = default)
	{
		await using var db = await GetDb();
		var session = await GetAdminSession();

		// OptionalFilter applies the caller's filter in the database before the rows are loaded,
		// so paging later only sees sites that passed it.
		var query = await db.SchlageEngageSites
			.FilterSoftDeleted()
			.FilterActorByPermission(session, permission: Permissions.Read).OptionalFilter(request.Filter).ToListAsync();

		// All undeleted sites and partitions are loaded once and matched in memory for each Engage
		// site, instead of one query per row.
		var sites = await db.Sites.FilterSoftDeleted().ToListAsync();
		var partitions = await db.Partitions.FilterSoftDeleted().ToListAsync();

		List<SitesResponse> jsonResponse = new List<SitesResponse>();

		foreach (var item in query)
		{
			var temp = new SitesResponse();

			temp.SiteReference = item.SerialNumber;
			temp.Name = item.Name;
			temp.IsEngageManaged = false;
			// FirstOrDefault gives null when no undeleted partition or site has that id, so the
			// response then carries no association.
			temp.AssociatedPartition = partitions.Where(e => e.Id == item.PartitionId).FirstOrDefault();
			temp.AssociatedSite = sites.Where(e => e.Id == item.SiteId).FirstOrDefault();

			jsonResponse.Add(temp);

		}

		// Paging runs over the finished in-memory list, sorted by Name ascending unless the
		// request orders it otherwise.
		return new OkObjectResult(await DefaultPagedResponse(jsonResponse.AsQueryable(), request, ct, defaultOrderBy: new[] { new OrderByDefinition(OrderByDirection.Ascending, nameof(SitesResponse.Name)) }));
	}

	[HttpGet(template: "/api/Schlage/DB/GetEngageSite/{siteReference}")]
	public async Task<ActionResult<GenericFindResponse<SitesResponse>>> FindEngageSite([FromRoute] string siteReference, CancellationToken ct = default)
	{
		await using var db = await GetDb();
		var session = await GetAdminSession();

		// The route value is compared with the Engage site's SerialNumber, which is what the
		// listing returns as SiteReference.
		var record = await db.SchlageEngageSites.FilterSoftDeleted().FilterActorByPermission(session, permission: Permissions.Read).Where(e => e.SerialNumber == siteReference)
			.FirstOrDefaultAsync();

		// The cast turns a row of another type into null, which then gives the same not-found
		// error as a missing row.
		var site = record as SchlageEngageSite;

        if(site == null) { return ReturnNotFoundError(nameof(siteReference), siteReference); }

		SitesResponse temp = new SitesResponse();

		temp.SiteReference = site.SerialNumber;
		temp.Name = site.Name;
		temp.IsEngageManaged = false;
		// These lookups by id do not apply FilterSoftDeleted, so a soft-deleted site or partition
		// is still attached.
		temp.AssociatedSite = await db.Sites.Where(e => e.Id == site.SiteId).FirstOrDefaultAsync();
		temp.AssociatedPartition = await db.Partitions.Where(e => e.Id == site.PartitionId).FirstOrDefaultAsync();

		return new OkObjectResult(new GenericFindResponse<SitesResponse>(temp));
    }

	[HttpGet(template: "/api/Schlage/DB/GetEngageDevices/Locks/{siteReference}")]
	public async Task<IActionResult> GetEngageLocks([FromRoute] string siteReference, [FromQuery] GenericPagedRequest<SchlageDevicesResponse> request = null, CancellationToken ct = default)
	{
		var tenant = await GetTenant();
        await using var db = await GetDb();
        var session = await GetAdminSession();

        var reqSN = siteReference;

        // The site is loaded only to prove it exists and is readable by this session; its included
        // Devices are not used below.
        var record = await db.SchlageEngageSites.FilterSoftDeleted().Include(e => e.Devices).FilterActorByPermission(session, permission: Permissions.Read).Where(e => e.SerialNumber == reqSN)
            .FirstOrDefaultAsync();
        if (record == null) { return ReturnNotFoundError(nameof(reqSN), reqSN); }

        // Permitted locks on undeleted panels are loaded once and compared in memory with each
        // device by short serial.
        var doorsWithPermission = await db.SchlageLocks.FilterSoftDeleted().FilterDevicesByPermission(session, permission: Permissions.RemoteEnforceLockUnlock).Where(a => a.ParentPanel.DeletedOn == null).ToListAsync();

        // Every device of the site except the "gwe" and "gwe2" gateway types counts as a lock; the
        // query runs when the loop enumerates it.
        var query = db.SchlageDevices.FilterSoftDeleted().Where(e => e.SiteReference == reqSN && e.DeviceType != "gwe" && e.DeviceType != "gwe2").OptionalFilter(request.Filter);
		List<SchlageDevicesResponse> deviceQuery = new List<SchlageDevicesResponse>();
		foreach (var item in query)
        {
            bool addToResult = false;
            var device = new SchlageDevicesResponse { Id = item.Id, Name = item.Name, DeviceReference = item.DeviceReference, LinkId = item.LinkId, SerialNumberLong = item.SerialNumberLong, SerialNumberShort = item.SerialNumberShort, SiteReference = item.SiteReference, Timestamp = item.Timestamp, GatewayName = item.GatewayName, GatewaySerialNumber = item.GatewaySerialNumber, DeviceType = item.DeviceType} ;
			device.type = "Lock";
			device.Connected = false;
            if (_engageLink.Gateway != null)
                device.Connected = item.GatewaySerialNumber != "" ? (await _engageLink.Gateway.IsGatewayConnected(tenant.Id, item.GatewaySerialNumber)) : false;

            // check access rights
            if (item.GatewaySerialNumber != "")
            {
                // For example, a device with gateway serial "G1" and short serial "1234" is kept
                // only when a permitted lock has SerialNumberShort "1234".
                addToResult = doorsWithPermission.Any(e => device.SerialNumberShort == e.SerialNumberShort);
                if (addToResult)
                {
                    deviceQuery.Add(device);
                }
			}
            else
            {
                // Devices with an empty gateway serial are listed without any permission match.
                deviceQuery.Add(device);
			}
            
        }
        // The default sort key is the string "Name", which the response type also has.
        return new OkObjectResult(await DefaultPagedResponse(deviceQuery.AsQueryable(), request, ct, defaultOrderBy: new[] { new OrderByDefinition(OrderByDirection.Ascending, nameof(DoorBase.Name)) }));
	}

	[HttpGet(template: "/api/Schlage/DB/GetEngageDevices/Gateways/{siteReference}")]
	public async Task<IActionResult> GetEngageGateways([FromRoute] string siteReference, [FromQuery] GenericPagedRequest<SchlageDevicesResponse> request = null, CancellationToken ct = default)
	{
		var tenant = await GetTenant();
		await using var db = await GetDb();
		var session = await GetAdminSession();

		var reqSN = siteReference;

		var record = await db.SchlageEngageSites.FilterSoftDeleted().Include(e => e.Devices).FilterActorByPermission(session, permission: Permissions.Read).Where(e => e.SerialNumber == reqSN)
			.FirstOrDefaultAsync();
		if (record == null) { return ReturnNotFoundError(nameof(reqSN), reqSN); }

		// Panels on undeleted sites that pass the filter for the three panel permissions decide
		// which gateways may be listed.
		var PanelsWithPermission = await db.Panels.FilterSoftDeleted().Where(e => e.Site.DeletedOn == null).FilterActorByPermission(session, permission: Permissions.EditPanelProperties | Permissions.RestorePanelFactoryDefaultSettings | Permissions.UpgradePanelFirmware).ToListAsync();

		// Only the "gwe" and "gwe2" device types are taken as gateways here.
		var query = db.SchlageDevices.FilterSoftDeleted().Where(e => e.SiteReference == reqSN && (e.DeviceType == "gwe" || e.DeviceType == "gwe2")).OptionalFilter(request.Filter);
		List<SchlageDevicesResponse> deviceQuery = new List<SchlageDevicesResponse>();
		foreach (var item in query)
        {
			bool addToResult = false;
			var device = new SchlageDevicesResponse { Id = item.Id, Name = item.Name, DeviceReference = item.DeviceReference, LinkId = item.LinkId, SerialNumberLong = item.SerialNumberLong, SerialNumberShort = item.SerialNumberShort, SiteReference = item.SiteReference, Timestamp = item.Timestamp, GatewayName = item.GatewayName, GatewaySerialNumber = item.GatewaySerialNumber, DeviceType = item.DeviceType};
			device.type = "Gateway";
			device.Connected = false;
			if (_engageLink.Gateway != null)
                device.Connected = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, item.SerialNumberLong);

            // check access rights
            addToResult = PanelsWithPermission.Any(e => device.SerialNumberShort == e.PanelMacAddress);

            if (addToResult)
			{
				deviceQuery.Add(device);
			}
		}
        return new OkObjectResult(await DefaultPagedResponse(deviceQuery.AsQueryable(), request, ct, defaultOrderBy: new[] { new OrderByDefinition(OrderByDirection.Ascending, nameof(DoorBase.Name)) }));
	}

	[HttpGet(template: "/api/Schlage/DB/EdgeDevice/{serialNumber}")]
	public async Task<ActionResult<GenericFindResponse<SchlageDevice>>> FindEdgeDevice([FromRoute] string serialNumber, CancellationToken ct = default)
	{
        var tenant = await GetTenant();
        await using var db = await GetDb();
		var session = await GetAdminSession();

		// The device is found by either its long or its short serial, and no permission filter
		// applies to this first lookup.
		var record = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
			.FirstOrDefaultAsync();
		if (record == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber);  }

        SchlageDevicesResponse device = new SchlageDevicesResponse { Id = record.Id, Name = record.Name, DeviceReference = record.DeviceReference, LinkId = record.LinkId, SerialNumberLong = record.SerialNumberLong, SerialNumberShort = record.SerialNumberShort, SiteReference = record.SiteReference, Timestamp = record.Timestamp, GatewayName = record.GatewayName, GatewaySerialNumber = record.GatewaySerialNumber, DeviceType = record.DeviceType} ;

        // The site name and partition come from the undeleted Engage site whose serial equals the
        // device's SiteReference.
        var site = await db.SchlageEngageSites.FilterSoftDeleted().Where(e => e.SerialNumber == record.SiteReference).FirstOrDefaultAsync();
        device.SiteName = site.Name;
        device.DoorTimeZoneId = record.DoorTimeZoneId;
        device.PartitionId = site.PartitionId;

        // The device type decides which permission check follows: gateways against permitted
        // gateways, everything else against permitted locks.
        if ((record.DeviceType == "gwe") || (record.DeviceType == "gwe2") )
        {
            // The gateway must pass the same three-permission filter as in the gateway listing, or
            // the caller gets not-found.
            var Panel = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.SerialNumberLong == device.SerialNumberLong).FilterActorByPermission(session, permission: Permissions.EditPanelProperties | Permissions.RestorePanelFactoryDefaultSettings | Permissions.UpgradePanelFirmware).FirstOrDefaultAsync();
            if (Panel == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }
            device.type = "Gateway";
            device.Connected = false;
			if (_engageLink.Gateway != null)
				device.Connected = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, record.SerialNumberLong);
        }
       else
        {
            var Lock = await db.SchlageLocks.FilterSoftDeleted().FilterDevicesByPermission(session, permission: Permissions.RemoteEnforceLockUnlock).Where(e => e.SerialNumberLong == device.SerialNumberLong).FirstOrDefaultAsync();

			// Not-found is returned only when no permitted lock matches and the device has a
			// gateway serial, the same rule as in the lock listing.
			if (Lock == null && record.GatewaySerialNumber != "") { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }
            device.type = "Lock";
            device.Connected = false;
            if (_engageLink.Gateway != null)
                device.Connected = record.GatewaySerialNumber != "" ? (await _engageLink.Gateway.IsGatewayConnected(tenant.Id, record.GatewaySerialNumber)) : false;
        }

		return new OkObjectResult(new GenericFindResponse<SchlageDevicesResponse>(device));
    }

	[HttpGet(template: "/api/Schlage/DB/SchlageLock/{serialNumber}")]
	public async Task<ActionResult<GenericFindResponse<SchlageLock>>> FindSchlageLock([FromRoute] string serialNumber, CancellationToken ct = default)
	{
		await using var db = await GetDb();
		var session = await GetAdminSession();

		// The lock must pass the remote lock and unlock permission filter and match either serial.
		var record = await db.SchlageLocks.FilterSoftDeleted().FilterDevicesByPermission(session, permission: Permissions.RemoteEnforceLockUnlock).Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
			.FirstOrDefaultAsync();

		var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
			.FirstOrDefaultAsync();

		// Both rows must exist, so a permitted lock with no undeleted Engage device gives
		// not-found.
		if (record == null || edgeDevice == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }

		return new OkObjectResult(new GenericFindResponse<SchlageLock>(record as SchlageLock));
	}

	[HttpGet(template: "/api/Schlage/DB/SchlageLock/GetApgAssignments/{serialNumber}")]
	public async Task<ActionResult<GenericFindResponse<List<APGAssigment>>>> GetAPGAssignments([FromRoute] string serialNumber, CancellationToken ct = default)
	{
		await using var db = await GetDb();
		var session = await GetAdminSession();

		// This lookup accepts the long or short serial and only guards access; the lock itself is
		// not returned.
		var edgeDevice = await db.SchlageLocks.FilterSoftDeleted().FilterDevicesByPermission(session, permission: Permissions.RemoteEnforceLockUnlock).Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
			.FirstOrDefaultAsync();
		if (edgeDevice == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }

		// Assignments are matched on the short serial only, so a long serial that found the lock
		// returns only rows whose short serial field holds that same text.
		var assignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == serialNumber).ToListAsync();

		// The groups the filter returns for permission 0 are loaded once, and assignments to any
		// other group are left out.
		var apgs = await db.AccessPrivilegeGroups.FilterActorByPermission(session, permission: 0).ToListAsync();

		var result = new List<APGAssigment>();

		foreach (var assignment in assignments)
		{
			bool addToResult = apgs.Any(e => assignment.AccessPrivilegeGroupId == e.Id);
			if (!addToResult)
			{
				continue;
			}
            // Each kept assignment yields its group id and user time zone id; several assignments
            // to one group stay separate entries.
            APGAssigment temp = new APGAssigment { APGId = assignment.AccessPrivilegeGroupId, UserTimeZoneId = assignment.UserTimeZoneId };
			result.Add(temp);
		}

		return new OkObjectResult(new GenericFindResponse<List<APGAssigment>>(result));
	}


    [HttpGet(template: "/api/Schlage/DB/SchlageGateway/{serialNumber}")]
    public async Task<ActionResult<GenericFindResponse<SchlageGateway>>> FindSchlageGateway([FromRoute] string serialNumber, CancellationToken ct = default)
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // Gateways are found by either serial and must pass the same three-permission filter used
        // for panels above.
        var record = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session, permission: Permissions.EditPanelProperties | Permissions.RestorePanelFactoryDefaultSettings | Permissions.UpgradePanelFirmware).Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
            .FirstOrDefaultAsync();

        if (record == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }

        return new OkObjectResult(new GenericFindResponse<SchlageGateway>(record as SchlageGateway));
    }

    [HttpGet("/api/Schalge/Gateway/{serialNumber}/Doors")]
    public async Task<ActionResult<GenericPagedResponse<SchlageLock>>> QueryDoors([FromRoute] string serialNumber, [FromQuery] GenericPagedRequest<SchlageLock> request) 
    {
        await using var db = await GetDb();
        var session = await GetAdminSession();

        var schlageGateway = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session, permission: Permissions.EditPanelProperties | Permissions.RestorePanelFactoryDefaultSettings | Permissions.UpgradePanelFirmware)
            .Where(e=>e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber).FirstOrDefaultAsync();

        if (schlageGateway == null) { return ReturnNotFoundError(nameof(serialNumber), serialNumber); }

        // Locks are matched by ParentPanelId against the gateway's Id, and paging runs in the
        // database here, unlike the listings above.
        var query = db.SchlageLocks.Where(a => a.ParentPanelId == schlageGateway.Id).FilterSoftDeleted();

        var gres = await DefaultPagedResponse(query, request, new[] {new OrderByDefinition(OrderByDirection.Ascending, nameof(Zone.Name))});

        return new OkObjectResult(gres);
    }
   #endregion 
    #region User methods
        	/// <summary>
	/// Queries users.
	/// </summary>
	/// <response code="200">Query successful.</response>
	[HttpGet(template: "/api/Users/SchlageServer")]
	[HttpGet(template: "/api/Users/SchlageServer/{filter}")]
	public async Task<ActionResult<GenericPagedResponse<User>>> QueryUsers([FromQuery] GenericPagedRequest<User> request, [FromRoute] string filter, CancellationToken ct = default)
	{
		await using var db = await GetDb();
		var session = await GetAdminSession();
            // Rows are user-partition links for undeleted users of the session's customer in
            // undeleted partitions, filtered on partition and user with Owner or RemoteManage
            // permission.
            var queryAsPartitions = db.Partitions.SelectMany(e => e.Users).Where(e => e.User.DeletedOn == null && e.Partition.DeletedOn == null && e.User.CustomerId == session.CustomerId).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Owner | Permissions.RemoteManage);

            // Take runs before Distinct, so ten link rows are taken first and a user linked
            // through several partitions leaves fewer than ten users.
            IQueryable<User> query = queryAsPartitions.Select(e => e.User).FilterSoftDeleted().Take(10).Distinct();

			if (filter != null)
			{
				// The filter is split on single spaces; "Ann Lee" gives two parts, while "Ann
				// Lee" with two spaces gives three and falls to the Contains branch with the whole
				// text.
				var subs = filter.Split(' ');
				if (subs.Length == 2)
				{
					// Either order matches: first name starting "Ann" with last name starting
					// "Lee", or the reverse; this branch has no Distinct, so a user can appear
					// twice among the ten.
					query = ( queryAsPartitions.Select(e => e.User).FilterSoftDeleted()).Where(e => e.FirstName.StartsWith(subs[0]) && e.LastName.StartsWith(subs[1]) || e.FirstName.StartsWith(subs[1])
						&& e.LastName.StartsWith(subs[0])).Take(10);
				}
				else
				{
					// A single word, or more than two parts, is searched as a substring of the
					// first or last name.
					query = (queryAsPartitions.Select(e => e.User).FilterSoftDeleted()).Where(e => e.FirstName.Contains(filter) || e.LastName.Contains(filter)).Take(10);
				}
			}

		// Paging and sorting by first then last name work only within the ten rows already taken.
		return new OkObjectResult(await DefaultPagedResponse(query, request,
			defaultOrderBy: new[] { new OrderByDefinition(OrderByDirection.Ascending, nameof(User.FirstName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(User.LastName)) }));
	}
    #endregion 
}
