/*
 * Exposes HTTP endpoints that list, add, confirm, edit, query and control lockset access points
 * that sit behind DSR servers for the caller's tenant. Listings come live from the DSR through a
 * management client on the tenant's first DSR session. The matching database DSRAccessPoint rows,
 * which the caller may see, are joined in by serial number. Write endpoints change the database
 * first and then push the same change to the DSR through the link services. Every request opens
 * its own database context and admin session, and finds the DSR connection by matching
 * ServerAddress to the DSR's DSRAddress.
 */
namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ACE.Server;
    using Common;
    using CommonActors;
    using ProtectorNet.Controllers;
    using Db;
    using Common.DTOs;
    using DTO;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using WebServices;
    using Auth.Abstract;
    using Assa.Session.Abstract;
    using Locksets.SolriRex.Services.DsrManagement;
    using ByteTable;
    using Config.Abstract;
    using Licensing;
    using Locksets.SolriRex.Services.DsrAccessControl;
    using Locksets.SolriRex.Common.DTO;
    using LogEntry = Locksets.SolriRex.Services.DsrAccessControl.LogEntry;
    using System.ServiceModel.Channels;
    using System.ServiceModel;
    using ProtectorNet.CacheTools;
    using Microsoft.Extensions.Logging;
    /// <summary>
    /// Requests must authenticate through one of the three named schemes: cookie, API key or the
    /// second key scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class DSRAccessPointService : WebServices.SydeRo
    {
        /// <summary>
        /// The fields below hold injected services; five other constructor arguments go only to the
        /// base class.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        private readonly NCE.INotificationProcessor _notificationProcessor;
        private readonly IPanelDataManager _panelDataManager;
        private readonly ByteTable.IByteTableDirector _byteTableDirector;
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// This is the only protected field, so derived controllers can read DSR sessions per
        /// tenant. Every endpoint here takes the first session returned for the tenant.
        /// </summary>
        protected readonly ProtectorNet.Assa.Session.Abstract.IDSRSessionStore _sessionStore;
        /// <summary>
        /// Gives the tenant's current lockset count, which AddLocksetToDoor compares with the
        /// licensed maximum.
        /// </summary>
        private readonly ProtectorNet.Licensing.ILicenseCalculator _licenseCaluclator;
        /// <summary>
        /// Returns the tenant's license record, which holds NumberOfLocksets, the licensed maximum.
        /// </summary>
        private readonly ProtectorNet.Licensing.ILicenseDirector _licenseDirector;
        /// <summary>
        /// Looks up DSR connections by address, assigns door time zones to access points and
        /// enables or disables access points on the DSR.
        /// </summary>
        private readonly ProtectorNet.Assa.Session.Abstract.IOdysseyDSRLink _odysseyDSRLink;
        /// <summary>
        /// Handles per-access-point DSR work: time zone definitions, lock control commands, logs,
        /// lock status, reload and description changes.
        /// </summary>
        private readonly ProtectorNet.Assa.Session.Abstract.IDSRAccessPointLink _dsrAccessPointLink;
        /// <summary>
        /// Sets an access point's description on the DSR through an access-control client that the
        /// caller passes in.
        /// </summary>
        private readonly ProtectorNet.Assa.Session.Abstract.ICommonLinkers _commonLinkers;
        private readonly ILogger<DSRAccessPointService> _logger;

        public DSRAccessPointService(ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager, ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator dbLocator,
            ProtectorNet.ACE.Server.ILinkingManager linkingManager, ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory, IPanelDataManager panelDataManager,
            IPathLocator pathLocator, NCE.INotificationProcessor notificationProcessor, ByteTable.IByteTableDirector byteTableDirector, IPrivilegeCache privilegeCache,
            WebServerOptions webServerOptions, ProtectorNet.Assa.Session.Abstract.IDSRSessionStore sessionStore, ProtectorNet.Licensing.ILicenseDirector licenseDirector, ProtectorNet.Licensing.ILicenseCalculator licenseCalculator,
            ProtectorNet.Assa.Session.Abstract.IOdysseyDSRLink odysseyDSRLink, ProtectorNet.Assa.Session.Abstract.IDSRAccessPointLink dsrAccessPointLink, ProtectorNet.Assa.Session.Abstract.ICommonLinkers commonLinkers, ILogger<DSRAccessPointService> logger)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _pathLocator = pathLocator;
            _notificationProcessor = notificationProcessor;
            _panelDataManager = panelDataManager;
            _byteTableDirector = byteTableDirector;
            _webServerOptions = webServerOptions;
            _sessionStore = sessionStore;
            _licenseCaluclator = licenseCalculator;
            _licenseDirector = licenseDirector;
            _odysseyDSRLink = odysseyDSRLink;
            _dsrAccessPointLink = dsrAccessPointLink;
            _commonLinkers = commonLinkers;
            _logger = logger;
        }

        /// <summary>
        /// Returns the serial number of the DSR access point row with this database id, skipping
        /// soft-deleted rows. A missing row gives 200 with a null body, not 404.
        /// </summary>
        [HttpGet("/api/dsr/checkIfAssa/{id}")]
        public async Task<IActionResult> CheckIfDoorIsAssaDSR([FromRoute] int id)
        {
            using var db = await GetDb();
            var dsr = db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefault();
            if (dsr == null) return Ok(null);
            return Ok(dsr.SerialNumber);
        }

        /// <summary>
        /// Builds one combined list from all connections of the tenant's first DSR session, then
        /// pages it. Each live access point is marked as assigned when a permitted, non-deleted
        /// database row under the same DSR has the same serial number.
        /// </summary>
        [HttpGet("/api/dsr/accesspoints")]
        public async Task<IActionResult> GetAccessPoints([FromQuery] DTO.QueryAccessPoint request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Only the first session for the tenant is read. With no session the endpoint returns
            // not found before touching any connection.
            var dSRSession = _sessionStore.GetSessionsByTenant(session.TenantId).FirstOrDefault();
            
            if (dSRSession == null)
            {
                return ReturnNotFoundError(nameof(dSRSession), dSRSession);
            }

            var connection = dSRSession.Connections;
            var accessPoints = new List<DTO.DSRAccessPointListResponse>();
            foreach (var item in connection)
            {
                var DSRClient = item.ClientWS;
                ManagementInterfaceClient managementClient = DSRClient.CreateConfiguredManagementInterfaceClient();
                // The database DSR is matched to the connection by address. DSRId in the response
                // falls back to 0 when no row matches.
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.DSRAddress == item.ServerAddress).FirstOrDefault();
                // ToList loads the permitted database doors now, so the serial-number lookups in
                // the projection below run in memory and not as one query per access point.
                var doors = db.DSRAccessPoint.FilterSoftDeleted().Include(e => e.ParentDSR).FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.View_AccessPoints).Where(e => e.ParentDSRID == dsr.Id).ToList();
                // Name is the value of the attribute named "DESCRIPTION", or null when there is
                // none. Id is the matching database door's id, or 0 when no row matches. For
                // example, live serial "A7" with a door row of id 12 gives
                // IsAccessPointAssignedToDoor true and Id 12, and an unknown serial gives false
                // and 0.
                accessPoints
                .AddRange(managementClient.listAllAccessPoints()
                .ToList()
                .Select((x) => new DSRAccessPointListResponse
                {
                    AccessPointId = x.id,
                    Confirmed = x.confirmed,
                    Online = x.online,
                    SerialNumber = x.serialNumber,
                    SyncStatus = x.syncStatus.ToString(),
                    LastSeen = x.lastSeen,
                    AccessPointAttributes = x.accessPointAttributes,
                    Name = x.accessPointAttributes.Where(e => e.name.ToString() == "DESCRIPTION").FirstOrDefault()?.Value,
                    AccessPointType = x.accessPointType.id,
                    PartitionId = item.PartitionId,
                    SiteId = item.SiteId,
                    DSRId = dsr != null ? dsr.Id : 0,
                    IsAccessPointAssignedToDoor = doors.Where(e => e.SerialNumber == x.serialNumber).FirstOrDefault() != null,
                    Id = doors.Where(e => e.SerialNumber == x.serialNumber).Select(e => e.Id).FirstOrDefault()
                }));
            }
            // The whole list is built in memory first. DefaultPagedResponse then sorts it
            // ascending by SerialNumber and applies the request's paging.
            return new OkObjectResult(await DefaultPagedResponse(accessPoints.AsQueryable(), request, new OrderByDefinition(OrderByDirection.Asc, nameof(DSRAccessPointListResponse.SerialNumber))));
        }



        /// <summary>
        /// Lists the live access points of one DSR that the caller may view. Each is joined to the
        /// database doors by serial number, optionally narrowed by a serial-number substring, and
        /// paged with unconfirmed ones first.
        /// </summary>
        [HttpGet("/api/accesspoints/{dsrId}/dsr")]
        public async Task<IActionResult> GetAccessPointsByDSR([FromRoute] int dsrId, [FromQuery] DTO.QueryAccessPoint request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var dsrSession = _sessionStore.GetSessionsByTenant(session.TenantId).FirstOrDefault();
            if (dsrSession == null) return ReturnNotFoundError(nameof(dsrSession), dsrSession);

            // The DSR must exist, must not be soft-deleted and must pass the View_DSR partition
            // check. Otherwise the result is not found.
            var dsr = db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, (e) => e.PartitionId, (e) => e.Id, Permissions.View_DSR).Where(e => e.Id == dsrId).FirstOrDefault();
            if (dsr == null) return ReturnNotFoundError(nameof(dsr), dsr);
            // The session connection whose ServerAddress equals the DSR's stored address is the
            // one used to talk to that DSR.
            var connection = dsrSession.Connections.Where(e => e.ServerAddress == dsr.DSRAddress).FirstOrDefault();
            if (connection == null) return ReturnNotFoundError(nameof(connection), connection);

            var accessPoints = new List<DTO.DSRAccessPointListResponse>();

            var DSRClient = connection.ClientWS;
            try
            {
                ManagementInterfaceClient managementClient = DSRClient.CreateConfiguredManagementInterfaceClient();
                // A missing client or a faulted channel factory ends the request with not found
                // before any remote call is made.
                if (managementClient == null || managementClient.ChannelFactory.State == System.ServiceModel.CommunicationState.Faulted) return ReturnNotFoundError("DSR Connection Error", "Faulty Channel");
                // Door rows are loaded before the remote listing so the projection can match
                // serial numbers in memory.
                var doors = db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.ParentDSRID == dsrId).FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.View_AccessPoints).ToList();
                listAllAccessPointsResponse dsrAccessPoints = await managementClient.listAllAccessPointsAsync();

                // A null response or an empty accessPoints array skips the mapping, so the result
                // is an empty page, not an error.
                if (dsrAccessPoints != null && dsrAccessPoints.accessPoints.Length != 0)
                {
                    // Attributes are returned only for confirmed access points that have at least
                    // one. Name comes from the first of these that applies: the DESCRIPTION
                    // attribute, the matching database door's Name, then "". Unconfirmed access
                    // points, or ones without attributes, always get "". Example: a confirmed
                    // access point with no DESCRIPTION attribute and a door row named "Lab" gets
                    // Name "Lab".
                    accessPoints.AddRange(dsrAccessPoints
                   .accessPoints.ToList()
                   .Select((x) => new DTO.DSRAccessPointListResponse
                   {
                       AccessPointId = x.id,
                       Confirmed = x.confirmed,
                       Online = x.online,
                       SerialNumber = x.serialNumber,
                       SyncStatus = x.syncStatus.ToString(),
                       LastSeen = x.lastSeen,
                       AccessPointAttributes = x.confirmed && x.accessPointAttributes.Length > 0 ? x.accessPointAttributes : null,
                       Name = x.confirmed && x.accessPointAttributes.Length > 0 ? x.accessPointAttributes.Where(a => a.name.ToString() == "DESCRIPTION").FirstOrDefault() != null ? x.accessPointAttributes.Where((d) => d.name.ToString() == "DESCRIPTION").FirstOrDefault().Value : doors.Where(e => e.SerialNumber == x.serialNumber).FirstOrDefault() != null ? doors.Where(e => e.SerialNumber == x.serialNumber).FirstOrDefault().Name : "" : "",
                       AccessPointType = x.accessPointType.id,
                       PartitionId = connection.PartitionId,
                       SiteId = connection.SiteId,
                       DSRId = dsr != null ? dsr.Id : 0,
                       IsAccessPointAssignedToDoor = doors.Count > 0 ? doors.Where(e => e.SerialNumber == x.serialNumber).FirstOrDefault() != null : false,
                       Id = doors.Where(e => e.SerialNumber == x.serialNumber).Select(e => e.Id).FirstOrDefault() == 0
                   ? 0 : doors.Where(e => e.SerialNumber == x.serialNumber).Select(e => e.Id).FirstOrDefault()
                   }));
                    // This filter runs after mapping and uses string.Contains, an ordinal,
                    // case-sensitive substring test. For example, "12" matches serial "A1234" but
                    // not "a-1-2".
                    if (!string.IsNullOrEmpty(request.SerialNumber))
                    {
                        accessPoints = accessPoints.Where((e) => e.SerialNumber.Contains(request.SerialNumber)).ToList();
                    }
                }

                // Sorting ascending on the boolean Confirmed puts false before true, so
                // unconfirmed access points appear first.
                return new OkObjectResult(await DefaultPagedResponse(accessPoints.AsQueryable(), request, new OrderByDefinition(OrderByDirection.ascending, nameof(DSRAccessPointListResponse.Confirmed))));
             }
            catch(Exception e)
            {
                // Any exception from client creation, the database query or the remote listing
                // becomes a 400 whose body is the exception object.
                return new BadRequestObjectResult(e);
            }
                
            

        }

        /// <summary>
        /// Looks up by the route's database id, not by serial number. It projects the door and its
        /// parent DSR, requiring View_AccessPoints on the parent panel's partition.
        /// </summary>
        [HttpGet("/api/dsr/accesspoint/{id}")]
        public async Task<IActionResult> GetAccessPointBySerialNumber([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var accessPoint = db.DSRAccessPoint
                .FilterSoftDeleted()
                .FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.View_AccessPoints)
                .Include(e => e.ParentDSR)
                .Include(e => e.InsideReader)
                .Where(e => e.Id == id)
                .Select((x) => new DSRDoorResponse
                {
                    AccessPointId = x.AccesPointId,
                    AccessPointType = x.AccessPointType,
                    ParentDSRId = x.ParentDSRID,
                    ParentDSR = x.ParentDSR,
                    BatteryStatus = x.BatteryStatus,
                    DoorTimeZoneId = x.DoorTimeZoneId,
                    HolidayGroupId = x.HolidayTimeZoneGroupId,
                    Id = x.Id,
                    Name = x.Name,
                    Confirmed = x.Confirmed,
                    Online = x.Online,
                    SerialNumber = x.SerialNumber,
                    PartitionId = x.ParentPanel.PartitionId,
                    SiteId = x.ParentPanel.SiteId,
                    SyncStatus = x.SyncStatus,
                    LastSeen = x.LastSeen.Date,
                    InsideReaderId = x.InsideReader.Id,
                    UnlockTime = (int)(x.UnlockTime != null ? x.UnlockTime : 0),
                    AllowHeldOpenTime = (int)(x.AllowedHeldOpenTime != null ? x.AllowedHeldOpenTime : 0),
                    REXTimeout = (int)(x.RexTimeout != null ? x.RexTimeout : 0),
                    ExtendedUnlockTime = (int)(x.ExtendedUnlockTime != null ? x.ExtendedUnlockTime : 0),
                    ShowEvents = x.ShowEvents == null ? true : x.ShowEvents,
                }).FirstOrDefault();
            // A missing id, a soft-deleted row and a row outside the caller's partitions all give
            // the same not-found result.
            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            return new OkObjectResult(accessPoint);
        }

        /// <summary>
        /// Registers a live access point as a door. It checks the tenant's DSR session and the DSR,
        /// rejects duplicates and licence overflow, then saves the door with defaults and an inside
        /// reader. Finally it pushes the name and door time zone to the DSR and returns the new
        /// database id.
        /// </summary>
        [HttpPost("/api/dsr/addDoor")]
        [RequiresAccessToAnyPartition(Permissions.Edit_DSR)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        public async Task<IActionResult> AddLocksetToDoor([FromBody] DTO.PostAccessPoint accessPoint)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();

            var dsrSession = _sessionStore.GetSessionsByTenant(tenant.Id).FirstOrDefault();
            if (dsrSession == null) return ReturnNotFoundError(nameof(dsrSession), dsrSession); 
            var dsr = db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, (e) => e.PartitionId, (e) => e.Id, Permissions.View_DSR).Where(e => e.Id == accessPoint.DSRId).FirstOrDefault();
            if (dsr == null) return ReturnNotFoundError(nameof(dsr), dsr);
            //DUPLICATE CHECKER
            if (db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.SerialNumber == accessPoint.SerialNumber && e.ParentDSRID == dsr.Id).FirstOrDefault() != null) return await ReturnValidationError(accessPoint, new ValidationResult("Access Point is already added to Odyssey"));

            int currentDoorCount = await _licenseCaluclator.GetLicenseValue(session.TenantId, ProtectorNet.Licensing.LicenseValueType.Doors);
            // The lockset count is the value checked against the licence below.
            int currentLocksetCount = await _licenseCaluclator.GetLicenseValue(session.TenantId, ProtectorNet.Licensing.LicenseValueType.Locksets);

            var customer = db.Customers.Where((a) => a.Id == session.CustomerId).FirstOrDefault();
            var license = await _licenseDirector.GetLicense(session.TenantId, (ProtectorNet.Db.Customer)customer, false);

            // The request is rejected once the current count reaches the licensed maximum. With
            // NumberOfLocksets 50, a current count of 50 is refused and 49 is allowed.
            if (currentLocksetCount >= license.NumberOfLocksets) return await ReturnValidationError(license, new ValidationResult(string.Format(Lang.Validation.LicenseMaxLocksets, license.NumberOfLocksets)));

            // The default area is area number 0 of the DSR's site. The same area, null if none
            // exists, becomes both the inside and the outside area.
            Area defaultArea = db.Areas.Where(a => a.SiteId == dsr.SiteId && a.AreaNumber == 0).FirstOrDefault();
            IDSRConnection connection = dsrSession.Connections.Where(e => e.ServerAddress == dsr.DSRAddress).FirstOrDefault();
            // Without a session connection for this DSR's address nothing is written, because the
            // name push further down needs the connection.
            if (connection == null) return ReturnNotFoundError(nameof(connection), connection);

            var clientWS = connection.ClientWS;
            // The access-control client is created before any save. It is used only for the
            // description push after both saves.
            AccessControlInterfaceClient accessControlInterfaceClient = clientWS.CreateConfiguredAccessControlClient();
            DSRAccessPoint newDoor = new DSRAccessPoint()
            {
                Customer = customer,
                AccesPointId = accessPoint.AccessPointId,
                SerialNumber = accessPoint.SerialNumber,
                ParentPanel = dsr,
                ParentPanelId = dsr.Id,
                ParentDSR = dsr,
                ParentDSRID = dsr.Id,
                AccessPointType = accessPoint.AccessPointType,
                Name = accessPoint.Name,
                AccessPointDescription = accessPoint.AccessPointDescription,
                SyncStatus = accessPoint.SyncStatus,
                InsideArea = defaultArea,
                OutsideArea = defaultArea,
            };
            newDoor.ShowEvents = true;
            // IndexOnPanel is the number of access points already in the DSR's collection before
            // this one is added. For example, 3 existing gives index 3, and a null collection
            // gives 0 and is replaced by a new list holding only this door.
            newDoor.IndexOnPanel = dsr.AccessPoints != null ? dsr.AccessPoints.Count() : 0;
            if (dsr.AccessPoints == null)
            {
                dsr.AccessPoints = new List<DSRAccessPoint>() { newDoor };
            }
            else dsr.AccessPoints.Add(newDoor);
            // These are fixed values for every new door. The DoorTimeZoneId set here is the one
            // later defined and assigned on the DSR.
            newDoor.HandicapUnlockDelay = 100;
            newDoor.HandicapUnlockTime = 5000;
            newDoor.UnlockTime = 7000;
            newDoor.DoorTimeZoneId = 3;
            newDoor.HolidayTimeZoneGroupId = 2;

            // The activity entry is recorded against the parent DSR as an update, not against the
            // new door.
            _adminActivityFactory.Create(db, dsr, ActivityType.Updated);
            // Validation runs before any save. A failure returns the validation results keyed by
            // the serial number, with nothing written.
            if (!Validate(newDoor)) return await ReturnValidationError(newDoor.SerialNumber, LastValidationResults.ToArray());
            try
            {
                // A save failure is only logged, and the method goes on with the reader and the
                // DSR calls.
                var changeCount = await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);

            }

            // The reader is created after the first save so it can copy the door's CustomerId and
            // ParentPanelId. It takes the door's name.
            var reader = new Reader()
            {
                CustomerId = newDoor.CustomerId,
                ParentPanelId = newDoor.ParentPanelId,
                Name = newDoor.Name,
            };

            db.Readers.Add(reader);
            _adminActivityFactory.Create(db, reader, ActivityType.Added);

            // Setting the door's InsideReader before the second save stores the reader row and the
            // door's link to it together.
            newDoor.InsideReader = reader;

            try
            {
                var changeCount = await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);

            }

            try
            {
                // The door name is sent to the DSR as the access point's description. If this
                // throws, the response is 400, but the database rows from both saves remain.
                var result2 = await _commonLinkers.ChangeAccessPointDescription(session.TenantId, dsr, accessPoint.AccessPointId,
                accessPoint.Name, accessControlInterfaceClient);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message.ToString());
            }

            try
            {
                // The time zone is first defined on the DSR for the DSR's partition and then
                // assigned to this access point. The assignment uses newDoor.Id, which the save
                // filled in.
                await _dsrAccessPointLink.AddOrModifyDoorTimeZone(session.TenantId, newDoor.DoorTimeZoneId, dsr.PartitionId, false);

                bool response = await _odysseyDSRLink.AddDoorTimeZoneToAccessPoint(session.TenantId, newDoor.Id, false);

            }
            catch (Exception e)
            {
                return BadRequest(e.Message.ToString());
            }

            // On success the response body is the new door's database id.
            return Ok(newDoor.Id);

        }



        /// <summary>
        /// Confirms an access point on the DSR and sets its description to the route's name. It
        /// writes nothing to the database.
        /// </summary>
        [HttpPut("/api/dsr/{dsrId}/confirmAccessPoint/{accessPointId}/{name}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_DSR)]
        [ProducesResponseType(200)]
        [ProducesResponseType(404, Type = typeof(BaseResponse))]
        [ProducesResponseType(400, Type = typeof(BaseResponse))]
        public async Task<IActionResult> ConfirmAccessPoint([FromRoute] int dsrId, [FromRoute] string accessPointId, [FromRoute] string name)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();

            // An empty or null name gives a not-found result before any session or DSR lookup.
            if (name == null || name.Length == 0) return ReturnNotFoundError(nameof(name), name);
            var dsrSession = _sessionStore.GetSessionsByTenant(tenant.Id).FirstOrDefault();

            if (dsrSession == null) return ReturnNotFoundError(nameof(dsrSession), dsrSession);
            var dsr = db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, (e) => e.PartitionId, (e) => e.Id, Permissions.View_DSR).Where(e => e.Id == dsrId).FirstOrDefault();
            if (dsr == null) return ReturnNotFoundError(nameof(dsr), dsr);
            IDSRConnection dsrConnection = dsrSession.Connections.Where(e => e.ServerAddress == dsr.DSRAddress).FirstOrDefault();
            if (dsrConnection == null) return ReturnNotFoundError(nameof(dsrConnection), dsrConnection);

            IDSRClientWS clientWS = dsrConnection.ClientWS;
            ManagementInterfaceClient managementInterface = clientWS.CreateConfiguredManagementInterfaceClient();

            AccessControlInterfaceClient accessInterface = clientWS.CreateConfiguredAccessControlClient();
            try
            {
                // Confirmation goes first. If it throws, the description call is skipped and the
                // request reports false.
                var res = await managementInterface.confirmAccessPointAsync(accessPointId, true);
                var response=await _commonLinkers.ChangeAccessPointDescription(tenant.Id, dsr, accessPointId, name, accessInterface);

                return Ok(true);
            }
            catch (Exception ex)
            {
                // Any failure in either DSR call returns 200 with false rather than an error
                // status. Callers must check the boolean.
                return Ok(false);
            }
        }




        /// <summary>
        /// Updates a door found by serial number and DSR id under Edit_DSR, then sends to the DSR
        /// only the parts that changed. It returns the serial number.
        /// </summary>
        [HttpPut("/api/dsr/{dsrId}/accesspoints/{serialNumber}")]
        public async Task<IActionResult> EditAccessPoint([FromRoute] int dsrId, [FromRoute] string serialNumber, [FromBody] Locksets.SolriRex.Common.DTO.UpdateAccessPoint request)

        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().Include(e => e.ParentPanel).ThenInclude((x) => x.Readers).FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.Edit_DSR)
            .Where(e => e.SerialNumber == serialNumber && e.ParentDSRID == dsrId)
            .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            var dsr = db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, (e) => e.PartitionId, (e) => e.Id, Permissions.View_DSR).Where(e => e.Id == accessPoint.ParentDSRID).FirstOrDefault();
            if (dsr == null) return ReturnNotFoundError(nameof(dsr), dsr);
            // The change flags are computed before the assignments below overwrite the old values.
            // Example: stored time zone 3 and holiday group 2, request time zone 3 and holiday
            // group 5, give changeInLockset true and changesInLocksetDTZ false.
            bool changeInLockset = accessPoint.DoorTimeZoneId != request.DoorTimeZoneId || !(accessPoint.HolidayTimeZoneGroupId == request.DoorHolidayGroupId);
            bool changesInLocksetDTZ = !(accessPoint.DoorTimeZoneId == request.DoorTimeZoneId);
            bool changesName = accessPoint.Name != request.Name;

            accessPoint.Name = request.Name;
            accessPoint.DoorTimeZoneId = request.DoorTimeZoneId;
            accessPoint.HolidayTimeZoneGroupId = request.DoorHolidayGroupId;
            accessPoint.Description = request.Description;
            accessPoint.ShowEvents = request.ShowEvents;

            if (changesName)
            {
                // Every reader under the door's parent panel, the DSR, gets the new name, not only
                // this door's inside reader. Readers are loaded through the ThenInclude above.
                if (changesName && accessPoint?.ParentPanel?.Readers != null)
                {
                    foreach (var dsrReader in accessPoint.ParentPanel.Readers)
                    {
                        dsrReader.Name = request.Name;
                    }
                }
            }

            // The database is saved before any DSR call, so an exception from the DSR calls comes
            // after the edit is already stored.
            await db.SaveChangesAsync();
            if (changeInLockset)
            {
                // When the time zone or holiday group changed, the time zone is reassigned on the
                // DSR, with a flag saying whether the door time zone itself changed. A RELOAD lock
                // command follows.
                bool response = await _odysseyDSRLink.AddDoorTimeZoneToAccessPoint(session.TenantId, accessPoint.Id, changesInLocksetDTZ);
                await _dsrAccessPointLink.LockControl(session.TenantId, (DSRAccessPoint)accessPoint, AssaLockControl.RELOAD);
            }
            if (changesName)
            {
                // This overload of ChangeAccessPointDescription takes no client, unlike the one
                // AddLocksetToDoor calls on the other link service.
                await _dsrAccessPointLink.ChangeAccessPointDescription(session.TenantId, dsr, accessPoint.AccesPointId,
                        request.Name);
            }



            return Ok(serialNumber);

        }


        /// <summary>
        /// Reads only request.Disabled and passes it to ToggleAccessPoint on the DSR. The text
        /// "AccessPoint is Disabled" is returned only when Disabled is true and the toggle reports
        /// success. Every other outcome, including a successful enable, returns "Failed".
        /// </summary>
        [HttpPut("/api/dsr/{dsrId}/accesspoints/{serialNumber}/timers")]
        public async Task<IActionResult> EditAccessPointTimers([FromRoute] int dsrId, [FromRoute] string serialNumber, [FromBody] Locksets.SolriRex.Common.DTO.AccessPointTimers request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().Include(e => e.ParentPanel).FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.Edit_DSR)
            .Where(e => e.SerialNumber == serialNumber && e.ParentDSRID == dsrId)
            .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            var dsr = db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, (e) => e.PartitionId, (e) => e.Id, Permissions.View_DSR).Where(e => e.Id == accessPoint.ParentDSRID).FirstOrDefault();
            if (dsr == null) return ReturnNotFoundError(nameof(dsr), dsr);

            // The DSR connection is looked up by tenant and DSR address. A missing connection or
            // access-control client gives not found before any toggle.
            var dsClientWS = _odysseyDSRLink.GetDSRConnection(session.TenantId, dsr.DSRAddress);
            if (dsClientWS == null) return ReturnNotFoundError(nameof(dsClientWS), dsClientWS);

            var acClient = dsClientWS.CreateConfiguredAccessControlClient();
            if (acClient == null) return ReturnNotFoundError(nameof(acClient), acClient);

            try
            {
                bool response = await _odysseyDSRLink.ToggleAccessPoint(session.TenantId, dsr, accessPoint.AccesPointId,
                       request.Disabled);

                if (request.Disabled == true && response == true)
                {
                    return Ok("AccessPoint is Disabled");
                }

                return Ok("Failed");

            }
            catch (Exception ex)
            {
                // Exceptions from the toggle become 400 with the exception message.
                return BadRequest(ex.Message);
            }
        }


        /// <summary>
        /// Returns the DSR's log entries for one door between the body's StartsOn and EndsOn, with
        /// View_AccessPoints required. Nothing catches exceptions here, so a failing DSR call
        /// reaches the framework.
        /// </summary>
        [HttpPut("api/dsr/accesspoints/logs/{id}")]
        public async Task<IActionResult> GetLogs([FromRoute] int id, [FromBody] AssaLogTime time)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.View_AccessPoints)
           .Where(e => e.Id == id)
           .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            LogEntry[] result = await _dsrAccessPointLink.GetLogs(session.TenantId, accessPoint, time.StartsOn, time.EndsOn);


            return Ok(result);
        }

        /// <summary>
        /// Reads the live lock status for a door found by serial number and DSR id.
        /// </summary>
        [HttpGet("api/dsr/{dsrId}/accesspoints/getStatus/{serialNumber}")]
        public async Task<IActionResult> GetStatus([FromRoute] int dsrId, [FromRoute] string serialNumber)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.View_AccessPoints)
            .Where(e => e.SerialNumber == serialNumber && e.ParentDSRID == dsrId)
            .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }
            try
            {
                AssaLockStatus result = await _dsrAccessPointLink.GetLockStatus(session.TenantId, accessPoint);
                // A null status and a thrown exception both give 400, with a fixed text or the
                // exception message.
                if (result == null) return new BadRequestObjectResult("Failed to Get Status of Access Point From DSR");

                return Ok(result);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Asks the DSR to reload the door's lock under Edit_DSR. The boolean result is returned
        /// with 200 whether true or false.
        /// </summary>
        [HttpPut("api/dsr/accesspoints/reloadlock/{id}")]
        public async Task<IActionResult> ReloadLock([FromRoute] int id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.Edit_DSR)
            .Where(e => e.Id == id)
            .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            try
            {
                bool response = await _dsrAccessPointLink.ReloadLock(session.TenantId, accessPoint);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The door is found by serial number alone, so the first permitted match across all DSRs
        /// is used. The route's control value is sent to the lock. A false result gives 400
        /// "Error", and success echoes the control back.
        /// </summary>
        [HttpPut("/api/dsr/accesspoints/lockControl/{serialNumber}/{control}")]
        public async Task<IActionResult> LockControls([FromRoute] string serialNumber, [FromRoute] AssaLockControl control)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            var accessPoint = db.DSRAccessPoint.FilterSoftDeleted().FilterActorByPermission(session, HardwarePanel => HardwarePanel.ParentPanel.PartitionId, HardwarePanel => HardwarePanel.Id, Permissions.Edit_DSR)
               .Where(e => e.SerialNumber == serialNumber)
               .FirstOrDefault();

            if (accessPoint == null)
            {
                return ReturnNotFoundError(nameof(accessPoint), accessPoint);
            }

            bool result = await _dsrAccessPointLink.LockControl(session.TenantId, accessPoint, control);

            if (!result)
            {
                return BadRequest("Error");
            }
            return Ok(control);
        }

    }
}
