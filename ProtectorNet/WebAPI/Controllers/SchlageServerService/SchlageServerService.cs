/*
 * Read-only HTTP GET endpoints for Schlage Engage data in the tenant database: site keys, Engage
 * sites, edge devices split into locks and gateways, lock-to-group assignments, and a user picker.
 * Each action first calls GetDb and GetAdminSession, then queries with FilterSoftDeleted and, on
 * most queries, a permission filter tied to the session. The device list endpoints build their
 * DTOs in memory and add a live Connected flag from _engageLink.Gateway when that object exists.
 * They then page and sort the in-memory list through DefaultPagedResponse. A SchlageDevices row
 * with DeviceType "gwe" is treated as a gateway; any other type is treated as a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using static ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ACE;
using System.Net;
using ProtectorNet.ByteTable;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    /// <summary>
    /// Both listed schemes apply to every action in this controller, and each action reads its
    /// database and admin session through the inherited GetDb and GetAdminSession calls.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    // ReSharper disable once InconsistentNaming

    public class SchlageServerService : SydeRo
    {
        private readonly IPathLocator _pathLocator;
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Gateway on this link may be null; every connection check below tests it first and leaves
        /// Connected false when it is missing.
        /// </summary>
        private readonly IEngageLink _engageLink;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IByteTableDirector _byteTableDirector;
        /// <summary>
        /// Five of the injected services are passed to the base constructor, and the other five are
        /// kept in the fields above.
        /// </summary>
        public SchlageServerService(IEngageLink engageLink,  IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPanelDataManager panelDataManager,IPathLocator pathLocator,INotificationProcessor notificationProcessor, IByteTableDirector byteTableDirector,IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager,  adminActivityFactory,privilegeCache)
        {
            _pathLocator = pathLocator;
            _notificationProcessor = notificationProcessor;
            _panelDataManager = panelDataManager;
            _byteTableDirector = byteTableDirector;
            _engageLink = engageLink;
        }

        /// <summary>
        /// Returns the site key as a bare string, or one of two message strings, all as a normal
        /// result rather than an error status; the route value binds to serialNumber because route
        /// names match without regard to case.
        /// </summary>
        [HttpGet("/api/Schlage/DB/getSiteKey/{SerialNumber}")]
        public async Task<object> GetSiteKeyForGateway([FromRoute] string serialNumber, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The device lookup matches only the long serial and has no permission filter, so any
            // non-deleted device can be found here.
            var record = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber)
                .FirstOrDefaultAsync();
            // This message is returned with success status, so callers tell it apart from a key
            // only by its content.
            if (record == null) return "Device Doesnt Exist";

            // A device's SiteReference is matched to the site's SerialNumber. Sites outside the
            // session's View_EngageSites scope are filtered out, so they give the same "Site
            // Doesnt Exist" reply as a missing site.
            var siterecord = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Where(e => e.SerialNumber == record.SiteReference)
                .FirstOrDefaultAsync();
            if (siterecord != null) return siterecord.SiteKey;
            return "Site Doesnt Exist";
            

        }

        /// <summary>
        /// Loads every Engage site visible under View_EngageSites and maps each one to a
        /// SitesResponse, attaching its partition and site from lookups held in memory. Paging and
        /// the default Name ordering are applied to that finished list.
        /// </summary>
        [HttpGet("/api/Schlage/DB/GetEngageSites")]
        public async Task<IActionResult> GetEngageSitesDb([FromQuery] GenericPagedRequest<SitesResponse> request = null, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var query = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .OptionalFilter(request.Filter)
                .ToListAsync();
            // All non-deleted sites and partitions are loaded once, without a permission filter,
            // so each row below resolves them in memory instead of querying per row.
            var sites = await db.Sites.FilterSoftDeleted().ToListAsync();
            var partitions = await db.Partitions.FilterSoftDeleted().ToListAsync();
            var jsonResponse= new List<SitesResponse>();
            foreach (var item in query)
            {
                // PartitionId and SiteId are looked up by Id; a row whose partition is soft
                // deleted or absent gets null, so PartitionId 4 with no live partition 4 shows no
                // AssociatedPartition. IsEngageManaged is always false.
                var temp = new SitesResponse()
                {
                    SiteReference = item.SerialNumber,
                    Name = item.Name,
                    IsEngageManaged = false,
                    AssociatedPartition = partitions.Where(e => e.Id == item.PartitionId).FirstOrDefault(),
                    AssociatedSite = sites.Where(e => e.Id == item.SiteId).FirstOrDefault()
                };
                jsonResponse.Add(temp);
            }
            // Paging runs on the list already built, so the request filter has been applied before
            // this point and the page count reflects the filtered rows.
            return new OkObjectResult(await DefaultPagedResponse(jsonResponse.AsQueryable(), request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(SitesResponse.Name))));
        }

        /// <summary>
        /// Returns a single Engage site by its SerialNumber, checked against View_EngageSites, with
        /// its site and partition attached.
        /// </summary>
        [HttpGet("/api/Schlage/DB/GetEngageSite/{siteReference}")]
        public async Task<ActionResult<GenericFindResponse<SitesResponse>>> FindEnageSite([FromRoute] string siteReference, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var site = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Where(e => e.SerialNumber == siteReference)
                .FirstOrDefaultAsync();
            // Unlike the list endpoint, the Sites and Partitions lookups here apply no soft-delete
            // filter and run as two separate queries.
            var temp = new SitesResponse()
            {
                SiteReference = site.SerialNumber,
                Name = site.Name,
                IsEngageManaged = false,
                AssociatedSite = await db.Sites.Where(e => e.Id == site.SiteId).FirstOrDefaultAsync(),
                AssociatedPartition = await db.Partitions.Where(e => e.Id == site.PartitionId).FirstOrDefaultAsync()
            };

            return new OkObjectResult(new GenericFindResponse<SitesResponse>(temp));
        }

        
        /// <summary>
        /// Lists the non-gateway devices at one Engage site. A device tied to a gateway is listed
        /// only when the session may edit a matching Schlage lock, while a device with no gateway
        /// serial is always listed.
        /// </summary>
        [HttpGet("/api/Schlage/DB/GetEngageDevices/Locks/{siteReference}")]
        public async Task<IActionResult> GetEngageLocks([FromRoute] string siteReference, [FromQuery] GenericPagedRequest<SchlageDevicesResponse> request = null, CancellationToken ct = default(CancellationToken))
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var reqSN = siteReference;

            // This query only confirms that the site exists and is visible under View_EngageSites;
            // a missing or hidden site returns not found before any device work.
            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .Include(e => e.Devices)
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Where(e => e.SerialNumber == reqSN)
                .FirstOrDefaultAsync();
            if (record == null) return ReturnNotFoundError(nameof(reqSN), reqSN);
            // Locks the session may edit under Edit_Doors, restricted to those whose parent panel
            // is not deleted; they are loaded once and matched by short serial in the loop.
            var doorsWithPermission = await db.SchlageLocks
                .FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors).Select(e => e as SchlageLock)
                .Where(a => a.ParentPanel.DeletedOn == null)
                .ToListAsync();
            // DeviceType "gwe" marks a gateway, so this selects every other device type at the
            // site and then applies the optional request filter.
            var query = db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SiteReference == reqSN && e.DeviceType !="gwe")
                .OptionalFilter(request.Filter);
            var deviceQuery = new List<SchlageDevicesResponse>();
            foreach (var item in query)
            {
                bool addToResult = false;
                var device = new SchlageDevicesResponse()
                {
                    Id = item.Id,
                    Name = item.Name,
                    DeviceReference = item.DeviceReference,
                    LinkId = item.LinkId,
                    SerialNumberLong = item.SerialNumberLong,
                    SerialNumberShort = item.SerialNumberShort,
                    SiteReference = item.SiteReference,
                    Timestamp = item.Timestamp,
                    GatewayName = item.GatewayName,
                    GatewaySerialNumber = item.GatewaySerialNumber,
                    DeviceType = item.DeviceType,
                    
                };
                // Each listed device is labelled "Lock", and Connected stays false unless the
                // gateway service exists and reports the device's own gateway as connected.
                device.type = "Lock";
                device.Connected = false;
                if (_engageLink.Gateway != null)
                    device.Connected = item.GatewaySerialNumber != "" ? await _engageLink.Gateway.IsGatewayConnected(tenant.Id, item.GatewaySerialNumber) : false;


                // For example, a device with gateway serial "G1" and short serial "S1" is added
                // only if some permitted lock has SerialNumberShort "S1"; a device with an empty
                // gateway serial skips this check.
                if (item.GatewaySerialNumber != "")
                {
                    addToResult = doorsWithPermission.Any(e => device.SerialNumberShort == e.SerialNumberShort);
                    if (addToResult) deviceQuery.Add(device);
                }
                else deviceQuery.Add(device);
            }
            // Sorting by "Name" uses the DTO property name, and it happens after the list is fully
            // built.
            return new OkObjectResult(await DefaultPagedResponse(deviceQuery.AsQueryable(), request, ct, new OrderByDefinition(OrderByDirection.Asc, "Name")));
        }



        /// <summary>
        /// Lists the gateway devices at one Engage site. A gateway is included only when its short
        /// serial matches the PanelMacAddress of a panel the session may delete.
        /// </summary>
        [HttpGet("/api/Schlage/DB/GetEngageDevices/Gateways/{siteReference}")]
        public async Task<IActionResult> GetEngageGateways([FromRoute] string siteReference, [FromQuery] GenericPagedRequest<SchlageDevicesResponse> request = null, CancellationToken ct = default(CancellationToken))
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var reqSN = siteReference;
            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Include(e => e.Devices)
                .Where(e => e.SerialNumber == reqSN)
                .FirstOrDefaultAsync();
            if (record == null) return ReturnNotFoundError(nameof(reqSN), reqSN);
            // Panels visible under Delete_Panels whose site is not deleted; their PanelMacAddress
            // values decide which gateways appear.
            var PanelsWithPermission = await db.Panels
                .FilterSoftDeleted()
                .Where(e => e.Site.DeletedOn == null)
                .FilterActorByPermission(session, Permissions.Delete_Panels)
                .ToListAsync();
            var query = db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SiteReference == reqSN && e.DeviceType == "gwe")
                .OptionalFilter(request.Filter);
            var deviceQuery = new List<SchlageDevicesResponse>();
            foreach (var item in query)
            {
                bool addToResult = false;
                var device = new SchlageDevicesResponse()
                {
                    Id = item.Id,
                    Name = item.Name,
                    DeviceReference = item.DeviceReference,
                    LinkId = item.LinkId,
                    SerialNumberLong = item.SerialNumberLong,
                    SerialNumberShort = item.SerialNumberShort,
                    SiteReference = item.SiteReference,
                    Timestamp = item.Timestamp,
                    GatewayName = item.GatewayName,
                    GatewaySerialNumber = item.GatewaySerialNumber,
                    DeviceType = item.DeviceType,
                    
                };
                device.type = "Gateway";
                device.Connected = false;
                // A gateway's connection is checked by its own long serial, whereas a lock's
                // connection is checked by the serial of its gateway.
                if (_engageLink.Gateway != null)
                    device.Connected = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, item.SerialNumberLong);


                // A gateway whose short serial matches no permitted panel's MAC address is left
                // out of the result.
                addToResult = PanelsWithPermission.Any(e => device.SerialNumberShort == e.PanelMacAddress);
                if (addToResult) deviceQuery.Add(device);

            }
           
            return  new OkObjectResult(await DefaultPagedResponse(deviceQuery.AsQueryable(), request, ct, new OrderByDefinition(OrderByDirection.Asc, "Name")));
        }



        /// <summary>
        /// Finds one device by long or short serial, then checks permission according to its type.
        /// Both a missing device and one outside the session's scope return not found.
        /// </summary>
        [HttpGet("/api/Schlage/DB/EdgeDevice/{SerialNumber}")]
        public async Task<ActionResult<GenericFindResponse<SchlageDevice>>> FindEdgeDevice([FromRoute] string serialNumber, CancellationToken ct = default(CancellationToken))
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            // The device and site lookups have no permission filter; permission is enforced only
            // by the type-specific query further down.
            var record = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();
            if (record == null) return ReturnNotFoundError(nameof(serialNumber), serialNumber);
            var site = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .Where(e => e.SerialNumber == record.SiteReference)
                .FirstOrDefaultAsync();
            // Compared with the list endpoints, this response also carries the site name, the
            // site's partition, and the door time zone.
            var device = new SchlageDevicesResponse()
            {
                Id = record.Id,
                Name = record.Name,
                DeviceReference = record.DeviceReference,
                LinkId = record.LinkId,
                SerialNumberLong = record.SerialNumberLong,
                SerialNumberShort = record.SerialNumberShort,
                SiteReference = record.SiteReference,
                Timestamp = record.Timestamp,
                GatewayName = record.GatewayName,
                GatewaySerialNumber = record.GatewaySerialNumber,
                DeviceType = record.DeviceType,
                SiteName = site.Name,
                DoorTimeZoneId = record.DoorTimeZoneId,
                PartitionId = site.PartitionId,
                
            };
            if (record.DeviceType == "gwe")
            {
                // Gateways are checked under Delete_Panels, and the match is on the long serial
                // taken from the device row.
                var gateways = await db.SchlageGateways
                    .FilterSoftDeleted()
                    .Where(e => e.SerialNumberLong == device.SerialNumberLong)
                    .FilterActorByPermission(session, Permissions.Delete_Panels)
                    .ToListAsync();
                // No gateway visible to the session means not found, even though the device row
                // exists.
                if (gateways.Count == 0) return ReturnNotFoundError(nameof(serialNumber), serialNumber);
                device.type = "Gateway";
                device.Connected = false;
                if (_engageLink.Gateway != null)
                    device.Connected = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, record.SerialNumberLong);
            }
            else
            {
                // Locks are checked under Edit_Doors, matched on the device's long serial.
                var locks = await db.SchlageLocks
                    .FilterSoftDeleted()
                    .Where(e => e.SerialNumberLong == device.SerialNumberLong)
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                    .ToListAsync();
                if (locks.Count == 0)return ReturnNotFoundError(nameof(serialNumber), serialNumber);
                device.type = "Lock";
                device.Connected = false;
                if (_engageLink.Gateway != null)
                    device.Connected = record.GatewaySerialNumber != "" ? await _engageLink.Gateway.IsGatewayConnected(tenant.Id, record.GatewaySerialNumber) : false;
            }

            return new OkObjectResult(new GenericFindResponse<SchlageDevicesResponse>(device));
        }


        /// <summary>
        /// Returns the lock entity itself. It must be visible under Edit_Doors and must also have a
        /// matching SchlageDevices row, and either one missing gives not found.
        /// </summary>
        [HttpGet("/api/Schlage/DB/SchlageLock/{SerialNumber}")]
        public async Task<ActionResult<GenericFindResponse<Db.SchlageLock>>> FindSchlageLock([FromRoute] string serialNumber, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var record = await db.SchlageLocks
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort== serialNumber)
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                .FirstOrDefaultAsync();
            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();
            if (record == null || edgeDevice == null) return ReturnNotFoundError(nameof(serialNumber), serialNumber);
            return new OkObjectResult(new GenericFindResponse<SchlageLock>(record as SchlageLock));
        }

        /// <summary>
        /// Returns the access privilege group assignments on a lock, keeping only groups the
        /// session may view.
        /// </summary>
        [HttpGet("/api/Schlage/DB/SchlageLock/GetApgAssignments/{serialNumber}")]
        public async Task<ActionResult<GenericFindResponse<List<APGAssigment>>>> GetAPGAssignments([FromRoute] string serialNumber, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // The lock is matched by either serial and checked under Edit_Doors before any
            // assignment is read.
            var edgeDevice = await db.SchlageLocks
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                .FirstOrDefaultAsync();
            if (edgeDevice == null) return ReturnNotFoundError(nameof(serialNumber), serialNumber);

            // Assignments are matched on the short-serial field, using the route value exactly as
            // given.
            var assignments = await db.APGEngageLockAssignments
                .FilterSoftDeleted()
                .Where(e => e.EngageLockSerialNumberShort == serialNumber)
                .ToListAsync();

            // Groups visible under View_Access_Privilege_Groups; each assignment is kept only if
            // its group id appears in this list.
            var apgs = await db.AccessPrivilegeGroups
                .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                .ToListAsync();

            var result = new List<APGAssigment>();
            foreach (var assignment in assignments)
            {
                // An assignment whose group is not visible is skipped. The result is empty, not an
                // error, when no assignment remains.
                bool addToResult = apgs.Any(e=> assignment.AccessPrivilegeGroupId == e.Id);
                if (!addToResult)
                {
                    continue;
                }
                
                    var temp = new APGAssigment()
                    {
                        APGId = assignment.AccessPrivilegeGroupId,
                        UserTimeZoneId = assignment.UserTimeZoneId
                    };
                    result.Add(temp);
            }


            return new OkObjectResult(new GenericFindResponse<List<APGAssigment>>(result));
        }
        
        
        /// <summary>
        /// Looks up a gateway by either serial under Delete_Panels and returns the entity itself,
        /// or not found.
        /// </summary>
        [HttpGet("/api/Schlage/DB/SchlageGateway/{SerialNumber}")]
        public async Task<ActionResult<GenericFindResponse<Db.SchlageGateway>>> FindSchlageGateway([FromRoute] string serialNumber, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var record = await db.SchlageGateways
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort== serialNumber)
                .FilterActorByPermission(session, Permissions.Delete_Panels)
                .FirstOrDefaultAsync();
            if (record == null) return ReturnNotFoundError(nameof(serialNumber), serialNumber);
            
            return new OkObjectResult(new GenericFindResponse<Db.SchlageGateway>(record as SchlageGateway));
        }

        /// <summary>
        /// User picker with an optional filter in the route. It returns at most 10 users of the
        /// session's customer, visible under View_Users, drawn from partitions that are not
        /// deleted.
        /// </summary>
        [HttpGet("/api/Users/SchlageServer")]
        [HttpGet("/api/Users/SchlageServer/{filter}")]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryUsers([FromQuery] GenericPagedRequest<User> request, [FromRoute] string filter, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Partition-user link rows whose user and partition are both live and whose user
            // belongs to the session's customer; each branch below narrows these rows.
            var query = db.Partitions
                .SelectMany(e => e.Users)
                .Where(e =>
                    e.User.DeletedOn == null &&
                    e.Partition.DeletedOn == null &&
                    e.User.CustomerId == session.CustomerId);
            // With no filter, the first 10 distinct permitted users are returned; Take is applied
            // before paging, so no page ever holds more than 10 rows.
            var sites = query
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                .Select(e => e.User)
                .Distinct()
                .Take(10);
            if (filter != null)
            {
                string[] subs = filter.Split(' ');
                // Exactly two space-separated words are matched as name prefixes in either order.
                // For example, "Jo Sm" matches John Smith and also a first name starting "Sm" with
                // a last name starting "Jo".
                if (subs.Length == 2)
                {
                    var ids = query
                        .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                        .Select(e => e.User)
                        .FilterSoftDeleted()
                        .Where(e => e.FirstName.StartsWith(subs[0]) && e.LastName.StartsWith(subs[1]) ||
                                    e.FirstName.StartsWith(subs[1]) && e.LastName.StartsWith(subs[0])).Take(10);
                    sites = ids;
                }
                else
                {
                    // Any other filter, such as a single word or three words, is matched as a
                    // substring of the first or last name using the whole filter string.
                    var ids = query
                        .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                        .Select(e => e.User)
                        .FilterSoftDeleted()
                        .Where(e => e.FirstName.Contains(filter) || e.LastName.Contains(filter)).Take(10);
                    sites = ids;
                }
            }

            // Results are ordered by FirstName and then LastName.
            return new OkObjectResult(await DefaultPagedResponse(sites, request, new OrderByDefinition(OrderByDirection.Asc, nameof(Db.User.FirstName)), new OrderByDefinition(OrderByDirection.Asc, nameof(Db.User.LastName))));
        }

        /// <summary>
        /// Lists the Schlage locks whose parent panel is the gateway found by either serial under
        /// Delete_Panels, paged and ordered by Name.
        /// </summary>
        [HttpGet("/api/Schalge/Gateway/{serialNumber}/Doors")]
        public async Task<ActionResult<Common.DTOs.GenericPagedResponse<ProtectorNet.Db.SchlageLock>>> QueryDoors([FromRoute] string serialNumber, [FromQuery] Common.DTOs.GenericPagedRequest<ProtectorNet.Db.SchlageLock> request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var schlageGateway = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session,Permissions.Delete_Panels).Where(e=>e.SerialNumberLong == serialNumber || e.SerialNumberShort== serialNumber).FirstOrDefaultAsync();
            if (schlageGateway == null) return ReturnNotFoundError(nameof(serialNumber), serialNumber);
            // A gateway's Id serves as the ParentPanelId of its locks, which is how the locks are
            // tied to the gateway.
            var query = db.SchlageLocks.Where(a => a.ParentPanelId == schlageGateway.Id).FilterSoftDeleted();
            return new OkObjectResult(await DefaultPagedResponse(query, request, new Common.DTOs.OrderByDefinition(Common.DTOs.OrderByDirection.Asc, "Name")));

        }


        //check a door if it Schlage
        [HttpGet("/api/Schlage/CheckIfDoorIsSchlage/{id}")]
        public async Task<ActionResult<GenericFindResponse<SchlageDoorCheck>>> CheckIfDoorIsSchlage([FromRoute] int id, CancellationToken ct = default(CancellationToken))
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // No permission filter applies here. Any non-deleted SchlageLock with this id gives
            // IsSchlage true and its short serial; any other id gives IsSchlage false with an
            // empty serial, still returned with success status.
            var record = await db.SchlageLocks
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();
            if (record == null) return new OkObjectResult(new GenericFindResponse<SchlageDoorCheck>(new SchlageDoorCheck() { IsSchlage = false, SerialNumber = "" }));

            return new OkObjectResult(new GenericFindResponse<SchlageDoorCheck>(new SchlageDoorCheck() { IsSchlage = true, SerialNumber = record.SerialNumberShort }));

        }
    }
}
