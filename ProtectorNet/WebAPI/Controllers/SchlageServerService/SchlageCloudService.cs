using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common;
using static ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.StatusManager.Abstract;



namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class SchlageCloudService : SydeRo
    {
        readonly IEngageCloudService _engageCloudService;
        readonly IByteTableDirector _byteTableDirector;
        readonly IUnknownPanelTracker _unknownPanelTracker;
        readonly IEngageLink _engageLink;
        readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        readonly ICredentialConverter _encryptor;
        readonly ILogger<SchlageCloudService> _logger;
        readonly IStatusTracker _statusTracker;

        public SchlageCloudService(
            ICredentialConverter encryptor,
            IRealtimeNotificationReporter realtimeNotificationReporter,
            IUnknownPanelTracker unknownPanelTracker,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IEngageLink engageLink,
            IEngageCloudService engageCloudService,
            IByteTableDirector byteTableDirector,
            IPrivilegeCache privilegeCache,
            ILogger<SchlageCloudService> logger,
            IStatusTracker statusTracker
            )
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _logger = logger;
            _statusTracker = statusTracker;
            _engageCloudService = engageCloudService;
            _byteTableDirector = byteTableDirector;
            _unknownPanelTracker = unknownPanelTracker;
            _engageLink = engageLink;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _encryptor = encryptor;
        }

        /// <summary>
        /// Get the firmware information for the device type specified
        /// </summary>
        /// <param name="filter">Device Type to get information for (B, F, NDE, LE, CONTROL, CTE, RM/RU)</param>
        [HttpGet("/api/EngageCloudService/FirmwareInfo/{filter}")]
        public async Task<IActionResult> GetFirmwareInfo([FromRoute] string filter, CancellationToken ct = default)
        {
            List<string> typesToSearch;
            string siteReference;
            using var db = await GetDb();

            var session = await GetAdminSession();

            var reverseMap = new Dictionary<string, List<string>>
            {
                ["nde"] = new List<string> { "nde" },
                ["ndeb"] = new List<string> { "ndeb" },
                ["le"] = new List<string> { "lems", "lemb", "lemd" },
                ["leb"] = new List<string> { "lebms", "lebmb", "lebmd" },
                ["control"] = new List<string> { "be467", "fe410" },
                ["controlb"] = new List<string> { "be467b", "fe410b" },
                ["controlbm"] = new List<string> { "be467bm", "fe410bm" },
                ["cte"] = new List<string> { "cte" },
                ["rmru"] = new List<string> { "rm", "ru" }
            };

            typesToSearch = reverseMap.ContainsKey(filter) ? reverseMap[filter] : new List<string> { filter };

            var devRecord = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e =>
                    typesToSearch.Contains(e.DeviceType) ||
                    e.DeviceType == filter ||
                    e.SerialNumberLong == filter || 
                    e.SerialNumberShort == filter)
                .FirstOrDefaultAsync();

            if (devRecord == null)
                return ReturnNotFoundError(nameof(filter), filter);
            
            var deviceType = devRecord.DeviceType;
            siteReference = devRecord.SiteReference;
            var siteRecord = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Where(e => e.SerialNumber == siteReference)
                .FirstOrDefaultAsync();

            if (siteRecord == null)
                return ReturnNotFoundError(nameof(siteReference), siteReference);

            var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);

            var buf = $"{siteRecord.Email}:{password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            // make sure to ge the right site -> right user and password combo based off the user names from the api key
            var result = await _engageCloudService.GetEngageFirmwareInfo(auth, deviceType);
            if (result == null || !result.Any())
                return ReturnNotFoundError(nameof(deviceType), deviceType);
            return Ok(result[0]);
        }

         /// <summary>
        /// Get the site operators for a specific site reference
        /// </summary>
        /// <param name="siteReference">The site reference to look up the list of operators for</param>
        [HttpGet("/api/EngageCloudService/GetSiteOperators/{siteReference}")]
        public async Task<IActionResult> GetSiteOperators([FromRoute] string siteReference, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Include(e => e.Devices)
                .Where(e => e.SerialNumber == siteReference)
                .FirstOrDefaultAsync();


            if (record == null)
                return Ok("Site Doesnt Currently Exist"); // this site has not been registered with engage

            var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);

            var buf = $"{record.Email}:{password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            return Ok(await _engageCloudService.GetSiteOperators(auth, siteReference));
        }

         /// <summary>
        /// Return a list of all current sites and their roles for this particular user
        /// </summary>
        /// <param name="request">The data containing the user email and password</param>
        /// <exception cref="ValidationException">One or more validation errors</exception>
        [HttpPost("/api/EngageCloudService/GetEngageSites")]
        public async Task<IActionResult> GetEngageSites([FromBody] ClientEngageCloudRequest request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var buf = $"{request.Email}:{request.Password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            return Ok(await _engageCloudService.GetEngageSites(auth));
        }

        /// <summary>
        /// Add a new engage site with a specific name. After. Site gets added engage,
        /// The site gets registered in our database with the appropriate engage mac serial number
        /// </summary>
        /// <param name="request">The data containing user email name and password as well as a valid name for the new site</param>
        /// <exception cref="ValidationException">One or more validation errors</exception>
        [HttpPost("/api/EngageCloudService/AddEngageSite")]
        public async Task<IActionResult> AddEngageSiteRequest([FromBody] ClientEngageCloudRequest request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = "";
        
            var partition = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Add_EngageSites)
                .Where(e => e.Id == request.PartitionId)
                .FirstOrDefaultAsync();

            // Check partition exists and belongs to the correct user
            if (partition == null)
                return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

            var buf = $"{request.Email}:{request.Password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            
            // Generate new secure random 32-byte hex value on server side
            var b = new byte[32];
            var rngCsp = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rngCsp.GetBytes(b);

            var hex = new System.Text.StringBuilder(b.Length * 2);
            foreach (var ba in b)
                hex.AppendFormat("{0:x2}", ba);

            var newSK = hex.ToString();
            var base64EncodedSK = Convert.ToBase64String(b);
            
            result = await _engageCloudService.RegisterSite(request.Name, auth, base64EncodedSK);
            // Register the site to the engage app
            var newEngageSite = new SchlageEngageSite
            {
                Name = request.Name,
                PartitionId = request.PartitionId,
                Email = request.Email,
                Password = _encryptor.EncryptPassword(request.Password, newSK),
                SiteKey = newSK,
                Base64SiteKey = base64EncodedSK,
                SerialNumber = result,
                SiteId = request.SiteId,
            };

            db.SchlageEngageSites.Add(newEngageSite);
            _adminActivityFactory.Create(db, newEngageSite, ActivityType.Added);

            await db.SaveChangesAsync();
            return Ok(new ResponseStatus { Message = result });
        }


        /// <summary>
        /// Invite a specific individual to an engage site
        /// </summary>
        /// <param name="request">The data containing the user email and password, the new operator email as well as the roleto invite them in with</param>
        /// <exception cref="ValidationExcepion">One or more validation errors</exception>
        /// <exception cref="Exception">If invitation was not successful</exception>
        [HttpPost("/api/EngageCloudService/InviteToEngageSite")]
        public async Task<IActionResult> InviteToEngageSite([FromBody] ClientEngageInviteRequest request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = "";

            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Where(e => e.SerialNumber == request.SiteReference)
                .FirstOrDefaultAsync();

            if (record == null)
                return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

            var buf = $"{request.Email}:{request.Password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            result = await _engageCloudService.InviteToSite(auth, request.OperatorEmail, request.OperatorRole, request.SiteReference);
            return Ok(new ResponseStatus { Message = result });
        }


        /// <summary>
        /// Change the password in our database for a specific engage site
        /// </summary>
        /// <param name="request">The data containing the current user email, password and the new password to update in our database</param>
        /// <exception cref="ValidationExcepion">One or more validation errors</exception>
        [HttpPut("/api/EngageCloudService/ChangeEngagePassword")]
        public async Task<IActionResult> ChangeEngagePassword([FromBody] ChangeEngagePassword request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var result = new List<SitesResponse>();

            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Where(e => e.SerialNumber == request.SiteReference)
                .FirstOrDefaultAsync();

            if (record == null)
                return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

            var buf = $"{record.Email}:{request.Password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            result = await _engageCloudService.GetEngageSites(auth);

            record.Password = _encryptor.EncryptPassword(request.Password, record.SiteKey);

            await db.SaveChangesAsync();
            return Ok(new ResponseStatus {Message = "" });
        }

        /// <summary>
        /// Syncronize the database with all the devices reprorted by the cloud. Every device reported by teh
        /// cloud that isn't in our database will get added. Every device in our database but not in the cloud
        /// will get deleted.
        /// </summary>
        /// <param name="siteReference">The serial number of the site to synchronize, or "all"</param>
        /// <param name="ct">CancellationToken</param>
        [HttpPut("/api/EngageCloudService/SyncEngageDevices/{siteReference}")]
        public async Task<IActionResult> SyncEngageDevices(
            [FromRoute] string siteReference, CancellationToken ct = default)
        {   
            using var db = await GetDb();
            db.UseChangeTracker = false;
            var session = await GetAdminSession();
            var byteTableDirector = _byteTableDirector;
            var records = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_EngageSites)
                .Include(e => e.Devices.Where(d => d.DeletedOn == null))
                .ToListAsync();

            // Get the site name in order to make the query to engage
            if (siteReference != "all") {
                records = await db.SchlageEngageSites
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_EngageSites)
                    .Include(e => e.Devices.Where(d => d.DeletedOn == null))
                    .Where(e=>e.SerialNumber == siteReference)
                    .ToListAsync();
            }
           
            var defaultHolidayGroup = await db.HolidayDoorGroups
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (records == null || (siteReference != "all" && records.Count == 0))
                return ReturnNotFoundError(nameof(siteReference), siteReference);

            // For each site registered in our database, make a request to the engage app
            // and compare the devices from our database to those in engage
            foreach (var record in records) {
                // the password is encrypted so we have to decrypt it in order to make a request
                var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
                var buf = $"{record.Email}:{password}";
                var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
                // get the list of all devices in this site
                var cloudDevices = await _engageCloudService.GetEngageDevices(record.SerialNumber, auth);

                // first round focuses on adding changes to the local database
                // add any new or rename any gateways that arent in the database or need to be renamed
                // any devices that are linked to the gateway will be updated first
                foreach (var cloudGateway in cloudDevices.Where(d => d.DeviceType == "gwe" || d.DeviceType == "gwe2"))
                {

                    var gweExist = record.Devices
                        .Where(d => (d.DeviceType == "gwe" || d.DeviceType == "gwe2") && string.Equals(d.SerialNumberShort, cloudGateway.SerialNumberShort, StringComparison.OrdinalIgnoreCase) && d.DeviceReference == cloudGateway.DeviceReference)
                        .FirstOrDefault();
                    // gateway exists in our database but friendly name is not correct
                    if (gweExist != null && gweExist.Timestamp != cloudGateway.TimeStamp)
                    {
                        gweExist.Name = cloudGateway.FriendlyName;
                        gweExist.Timestamp = cloudGateway.TimeStamp;
                        var renamedPanels = await db.SchlageGateways
                            .FilterSoftDeleted()
                            .Where(p => p.SiteReference == record.SerialNumber && p.SerialNumberLong == cloudGateway.SerialNumberLong)
                            .ToListAsync();

                        foreach (var renamedPanel in renamedPanels)
                        {
                            renamedPanel.Name = cloudGateway.FriendlyName;
                            renamedPanel.EngageTimestamp = cloudGateway.TimeStamp;
                        }
                    }

                    // gateway doesnt exist in out database add it
                    if (gweExist == null)
                    {
                        var temp = new SchlageDevice()
                        {
                            Name = cloudGateway.FriendlyName,
                            DeviceReference = cloudGateway.DeviceReference,
                            DeviceType = cloudGateway.DeviceType,
                            SerialNumberShort = cloudGateway.SerialNumberShort,
                            SerialNumberLong = cloudGateway.SerialNumberLong,
                            SiteReference = record.SerialNumber,
                            GatewaySerialNumber = "",
                            GatewayName = "",
                            Timestamp = cloudGateway.TimeStamp,
                            LinkId = "",
                            DoorTimeZoneId = 3,
                            HolidayGroupId = defaultHolidayGroup.Id
                        };
                        record.Devices.Add(temp);
                        var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
                        var partition = await db.Partitions.FilterSoftDeleted().Where(a => a.Id == record.PartitionId).FirstOrDefaultAsync();
                        var site = await db.Sites.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Sites, Permissions.Edit_Sites).Include("Partition").Where(a => a.Id == record.SiteId).FirstOrDefaultAsync();
                        var newGateway = new SchlageGateway()
                        {
                            Name = cloudGateway.FriendlyName,
                            DeviceReference = cloudGateway.DeviceReference,
                            SerialNumberShort = cloudGateway.SerialNumberShort,
                            SerialNumberLong = cloudGateway.SerialNumberLong,
                            SiteReference = record.SerialNumber,
                            EngageTimestamp = cloudGateway.TimeStamp,
                            PanelMacAddress = cloudGateway.SerialNumberShort,
                            Customer = customer,
                            CustomerId = customer.Id,
                            PanelModel = "Engage-Gateway",
                            Partition = partition,
                            Site = site,
                            TamperSensorEnabled = false
                        };
                        db.Panels.Add(newGateway);
                        await _adminActivityFactory.SaveLinked<HardwarePanel>(db, newGateway, ActivityType.Added);
                        await byteTableDirector.ClearStoredTables(session.TenantId, (uint)newGateway.Id);

                        var unknownPanel = _unknownPanelTracker.GetPanels(session.TenantId).Where(e => e.MacAddress == newGateway.SerialNumberShort.ToUpper()).FirstOrDefault();
                        if (unknownPanel != null)
                        {
                            _unknownPanelTracker.Remove(newGateway.SerialNumberShort.ToUpper());
                            var newCount = _unknownPanelTracker.GetPanels(session.TenantId).Count;
                            await _realtimeNotificationReporter.UnknownPanelConnected(session.TenantId, newCount);
                        }
                    }
                }

                // now go through the database and check for any gateways that werent deleted but
                // arent longer registered to the engage app. Any linked devices will have their
                // gateway serial number and gateway name cleared out and the gateway will have its
                // Deleted timestamp set
                foreach (var protectorGateway in record.Devices.Where(d => d.DeviceType == "gwe" || d.DeviceType == "gwe2"))
                {
                    var gweExist = cloudDevices
                    .Where(d => (d.DeviceType == "gwe" || d.DeviceType == "gwe2") && string.Equals(d.SerialNumberShort, protectorGateway.SerialNumberShort, StringComparison.OrdinalIgnoreCase) && d.DeviceReference == protectorGateway.DeviceReference)
                    .FirstOrDefault();

                    if (gweExist == null)
                    {
                        ServiceExtensionHelpers.DoSoftDelete(protectorGateway);
                        foreach (var device in record.Devices.Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2" && d.GatewaySerialNumber == protectorGateway.SerialNumberLong).ToList())
                        {
                            var doors = await db.SchlageLocks
                                .Where(s => s.GatewaySerialNumber == protectorGateway.SerialNumberLong)
                                .ToListAsync();
                            foreach (var door in doors)
                            {
                                ServiceExtensionHelpers.DoSoftDelete(door);
                            }

                            device.GatewaySerialNumber = "";
                            device.GatewayName = "";
                            device.LinkId = "";
                        }
                        var hardwarePanel = await db.SchlageGateways
                        .FilterSoftDeleted()
                        .Where(p => p.SiteReference == protectorGateway.SiteReference && p.SerialNumberLong == protectorGateway.SerialNumberLong)
                        .FirstOrDefaultAsync();

                        if (hardwarePanel != null) {
                            ServiceExtensionHelpers.DoSoftDelete(hardwarePanel);
                            // Clear any linked Locks. Might not be neccesary and could be problematic
                            if (hardwarePanel.LinkedLocks != null) {
                                hardwarePanel.LinkedLocks.Clear();
                            }
                            _statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.Panel, hardwarePanel.Id);
                        }
                    }
                }

                // Now we start focusing on Non Gateway devices.
                // first we check to see if engage has a device that doesnt exist in our database
                foreach (var cloudLockset in cloudDevices.Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2"))
                {
                    // see if we find this device in our known database
                    var locksetExist = record.Devices
                        .Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2" &&  string.Equals(d.SerialNumberShort, cloudLockset.SerialNumberShort, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    // if it does but friendly names is different then update friendly name
                    if (locksetExist != null)
                    {
                        if (locksetExist.Timestamp != cloudLockset.TimeStamp)
                        {
                            locksetExist.Name = cloudLockset.FriendlyName;
                            locksetExist.Timestamp = cloudLockset.TimeStamp;
                        }
                    }
                    else
                    {
                        // lockset knonwn doesnt exist in database so we add it
                        var temp = new SchlageDevice()
                        {
                            Name = cloudLockset.FriendlyName,
                            DeviceReference = cloudLockset.DeviceReference,
                            DeviceType = cloudLockset.DeviceType,
                            SerialNumberShort = cloudLockset.SerialNumberShort,
                            SerialNumberLong = cloudLockset.SerialNumberLong,
                            SiteReference = record.SerialNumber,
                            GatewaySerialNumber = "",
                            GatewayName = "",
                            Timestamp = cloudLockset.TimeStamp,
                            LinkId = "",
                            DoorTimeZoneId = 3,
                            HolidayGroupId = defaultHolidayGroup.Id
                        };
                        record.Devices.Add(temp);
                    }
                }

                // go through the database and search for any in which the engage site is not there any more
                foreach (var protectorLockset in record.Devices.Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2"))
                {
                    var cloudLocksetExist = cloudDevices
                    .Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2" && string.Equals(d.SerialNumberShort, protectorLockset.SerialNumberShort, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

                    // the lockset in our database doesnt exists on the cloud which means it has been deleted
                    if (cloudLocksetExist == null)
                    {
                        // make sure this lockset builds locks from our database
                        var hardware = await db.SchlageGateways
                            .FilterSoftDeleted()
                            .Include(g => g.LinkedLocks)
                            .Where(g => g.SerialNumberLong ==protectorLockset.GatewaySerialNumber)
                            .FirstOrDefaultAsync();

                        var normalizedSerialNumber = protectorLockset.SerialNumberShort?.Trim().ToUpperInvariant();

                        if (hardware != null && !string.IsNullOrEmpty(normalizedSerialNumber))
                            await SchlageLocksetCleanup.UnlinkFromGatewayAsync(_engageLink, _logger, session.TenantId, hardware.SerialNumberLong, protectorLockset.SerialNumberShort, normalizedSerialNumber);

                        var doors = await db.SchlageLocks
                                .FilterSoftDeleted()
                                .Where(d => d.SerialNumberLong == protectorLockset.SerialNumberLong)
                                .ToListAsync();

                        foreach (var door in doors)
                        {
                            try
                            {
                                // cancel any builds if any
                                if (_engageLink.Gateway != null)
                                    await _engageLink.Gateway.ClearDatabaseUpdates(door);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to cancel the database updates of Door {DoorId}", door.Id);
                            }

                            await SchlageLocksetCleanup.RemoveLocksetRecordsAsync(db, _engageLink, session.TenantId, hardware, normalizedSerialNumber, door);
                            _logger.LogInformation("Door {DoorId} was removed because its lockset {DeviceId} was deleted in the Engage app", door.Id, normalizedSerialNumber);
                        }

                        protectorLockset.DeletedOn = DateTime.Now;
                        protectorLockset.GatewayName = "";
                        protectorLockset.GatewaySerialNumber = " ";
                    }
                }

                var groupedDevices = record.Devices
                    .Where(d => !d.DeletedOn.HasValue)
                    .GroupBy(d => d.SerialNumberShort, StringComparer.OrdinalIgnoreCase);

                foreach (var duplicateGroup in groupedDevices)
                {
                    if (duplicateGroup.Count() <= 1)
                        continue;

                    var linked = duplicateGroup
                        .Where(d => !string.IsNullOrWhiteSpace(d.GatewaySerialNumber))
                        .ToList();

                    var keep = linked.Count > 0
                        ? linked.OrderByDescending(d => d.Timestamp).First()
                        : duplicateGroup.OrderByDescending(d => d.Timestamp).First();

                    foreach (var duplicate in duplicateGroup.Where(d => d.Id != keep.Id))
                        duplicate.DeletedOn = DateTime.Now;
                }

                
                _adminActivityFactory.Create(db, record, ActivityType.Modified);
                var changeCount = await db.SaveChangesAsync();
            }

            return new OkObjectResult(new ResponseStatus { Message = "Successfully Updated Devices Database" });
        }

        /// <summary>
        /// Edit the name of a specific engage site
        /// </summary>
        /// <param name="request">The data containing the email password of user logging in and a valid new name for the siteReference</param>
        /// <exception cref="ValidationException"></exception>
        [HttpPut("/api/EngageCloudService/EditEngageSiteName")]
        public async Task<IActionResult> EditEngageSiteName([FromBody] ClientEngageEditDeleteRequest request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Where(e => e.SerialNumber == request.SiteReference)
                .FirstOrDefaultAsync();

            if (record == null)
                return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

            var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
            var buf = $"{record.Email}:{password}";
            
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            record.Name = request.NewName;

            if (!Validate(record))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            var result = await _engageCloudService.EditEngageSiteName(auth, request.SiteReference, request.NewName);

            _adminActivityFactory.Create(db, record, ActivityType.Modified);

            var changeCount = await db.SaveChangesAsync();
            return Ok(new ResponseStatus { Message = result });
        }

        /// <summary>
        /// Edit the description of a specific engage device
        /// </summary>
        /// <param name="request">The data containing the email password of user logging in to identify the site, the device Serial number 
        /// to edit and the new description for that device </param>
        /// <exception cref="ValidationException">One or more validation error.</exception>
        [HttpPut("/api/EngageCloudService/EditEngageDeviceName")]
        public async Task<IActionResult> EditEngageDeviceName([FromBody] ClientEngageEditDeleteRequest request, CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var devRecord = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.DeviceReference == request.DeviceReference)
                .FirstOrDefaultAsync();

            var record = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Where(e => e.SerialNumber == request.SiteReference)
                .FirstOrDefaultAsync();

            if (record == null)
                return ReturnNotFoundError(nameof(request.SiteReference), request.SiteReference);

            if (devRecord == null)
                return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);

            var password = _encryptor.DecryptPassword(record.Password, record.SiteKey);
            var buf = $"{record.Email}:{password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            var result = new EngageDeviceEditNameResponse();

            // Change the friendly name of the locks in our database to match the cloud
            result.FriendlyName = request.NewName;
            devRecord.Name = result.FriendlyName;
            // if its a gateway, rename the gateway name in the database
            if (devRecord.DeviceType == "gwe" || devRecord.DeviceType == "gwe2")
            {
                var gateway = await db.SchlageGateways
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Panels)
                    .Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
                    .FirstOrDefaultAsync();

                if (gateway == null) 
                    return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);
                if (gateway != null)
                {
                    gateway.Description = request.Description;
                    var linkedLocksFromDatabase = await db.SchlageLocks
                        .FilterSoftDeleted()
                        .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong)
                        .ToListAsync();

                    foreach (var lockset in linkedLocksFromDatabase)
                    {
                        lockset.GatewayName = result.FriendlyName;
                    }

                    var linkedLocksetFromDevices = await db.SchlageDevices
                        .FilterSoftDeleted()
                        .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong)
                        .ToListAsync();

                    foreach (var device in linkedLocksetFromDevices)
                    {
                        device.GatewayName = result.FriendlyName;
                    }

                    gateway.Name = result.FriendlyName;
                }
            }
            else
            {
                // If Lockset, find the panel update User Friendly iD 
                var door = await db.SchlageLocks
                    .FilterSoftDeleted()
                    .Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors)
                    .Select(e => e as SchlageLock)
                    .FirstOrDefaultAsync();

                if (door == null)
                    return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);

                if (door != null)
                    door.Name = result.FriendlyName;
            }

            var changeCount = await db.SaveChangesAsync();
            return Ok(result);
        }

        /// <summary>
        /// Delete the engage site from the engage cloud. This will unlink all the devices from this site as well
        /// as delete all the devices and sites associated with it.This is a permanent action and cannot be undone
        /// </summary>
        /// <param name="siteReference">The serial number of the site to delete</param>
        [HttpDelete("/api/EngageCloudService/DeleteEngageSite/{siteReference}")]
        public async Task<IActionResult> DeleteEngageSite([FromRoute] string siteReference, CancellationToken ct = default)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            var siteRecord = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_EngageSites)
                .Include(e=>e.Devices)
                .Where(e => e.SerialNumber == siteReference)
                .FirstOrDefaultAsync();

            if (siteRecord == null)
                return ReturnNotFoundError(nameof(siteReference), siteReference);

            var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);

            var buf = $"{siteRecord.Email}:{password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            // if there are gateways, we first need to unlink all devices and also delete them from our database
            await _engageLink.DeleteAllDevicesFromSite(siteRecord, session.TenantId, session);
            var result = await _engageCloudService.DeleteEngageSite(auth, siteReference);

            ServiceExtensionHelpers.DoSoftDelete(siteRecord);
            _adminActivityFactory.Create(db, siteRecord, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return Ok(new ResponseStatus {Message = result});
        }

        /// <summary>
        /// Delete a specific device from the cloud.If the device is a gweway, all the locksets should
        /// already been unlinked from it otherwise an error will be thrown. Use the Unlink endpoint to
        /// unlink a lockset or gateway before attempting to delete it
        /// </summary>
        /// <param name="serialNumber">The serial number of the device to delete</param>
        /// <exception cref="ValidationException">One or more validation errors.</exception>
        [HttpDelete("/api/EngageCloudService/DeleteEngageDevice/{serialNumber}")]
        public async Task<IActionResult> DeleteEngageDevice([FromRoute]string serialNumber, CancellationToken ct = default)
        {
            using var db = await GetDb();
            db.UseChangeTracker = false;

            var session = await GetAdminSession();

            var devRecord = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();

            if (devRecord == null)
                return ReturnNotFoundError(nameof(serialNumber), serialNumber);

            var siteRecord = await db.SchlageEngageSites
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_EngageSites)
                .Include(e => e.Devices)
                .Where(e => e.SerialNumber == devRecord.SiteReference)
                .FirstOrDefaultAsync();


            if (siteRecord == null)
                return ReturnNotFoundError(nameof(devRecord.SiteReference), devRecord.SiteReference);


            var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);

            var buf = $"{siteRecord.Email}:{password}";
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(buf));
            var result = "";

            if (devRecord.DeviceType == "gwe" || devRecord.DeviceType == "gwe2")
            {
                // Delete the Gateway
                var panel = await db.SchlageGateways
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Panels)
                    .Include(e => e.LinkedLocks)
                    .Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
                    .FirstOrDefaultAsync();

                if (panel == null)
                    return ReturnNotFoundError(nameof(serialNumber), serialNumber);

                if (panel.LinkedLocks.Where(e => e.DeletedOn == null == true).Count() > 0)
                    return await ReturnValidationError($"Please delete all linked locksets from '{panel.Name}' First"); 

                try { result = await _engageCloudService.DeleteEngageDevice(auth, devRecord.SiteReference, devRecord.DeviceReference); }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to delete gateway {DeviceReference} from the Engage cloud", devRecord.DeviceReference);
                    return await ReturnValidationError($"Unable to delete '{panel.Name}' from the Engage cloud");
                }

                // delete all the devices that are linked to this gateway from our database
                var locksRecord = await db.SchlageDevices
                    .FilterSoftDeleted()
                    .Where(e => e.GatewaySerialNumber == devRecord.SerialNumberLong)
                    .ToListAsync();

                foreach (var item in locksRecord)
                {
                    item.GatewaySerialNumber = "";
                    item.GatewayName = "";
                    item.LinkId = "";
                    ServiceExtensionHelpers.DoSoftDelete(item);

                    var schlageLock = await db.SchlageLocks
                        .FilterSoftDeleted()
                        .Where(e => e.SerialNumberShort == item.SerialNumberShort)
                        .FirstOrDefaultAsync();

                    if (schlageLock != null)
                        ServiceExtensionHelpers.DoSoftDelete(schlageLock);
                    if (schlageLock?.InsideReaderId != null)
                    {
                        var insideReader = db.Readers.Where(a => a.Id == schlageLock.InsideReaderId).First();
                        ServiceExtensionHelpers.DoSoftDelete(insideReader);
                    }

                    var engageLockAssignments = await db.APGEngageLockAssignments
                        .Where(a => a.EngageLockSerialNumberShort == item.SerialNumberShort)
                        .ToListAsync();

                    foreach (var assignment in engageLockAssignments)
                        db.APGEngageLockAssignments.Remove(assignment);

                    var schlageLockCredentials = await db.SchlageLockCredentials
                        .Where(e => e.LockSerialNumber == item.SerialNumberShort)
                        .ToListAsync();

                    foreach (var credential in schlageLockCredentials)
                        db.SchlageLockCredentials.Remove(credential);
                }

                
                panel.LinkedLocks.Clear();
                if (_engageLink.Gateway != null)
                    await _engageLink.Gateway.DisconnectGateway(panel.SerialNumberLong);

                ServiceExtensionHelpers.DoSoftDelete(panel);
            }
            else
            {
                // Safety Check, Make sure Lockset isn't Linked to any Gateway
                var isLinkedDevice = db.SchlageLocks
                    .FilterSoftDeleted()
                    .Any(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber);

                if (isLinkedDevice)
                    return await ReturnValidationError($"Please delete it after unlinking from '{devRecord.GatewayName}' Gateway.");

                result = await _engageCloudService.DeleteEngageDevice(auth, devRecord.SiteReference, devRecord.DeviceReference);

                var assignments = await db.APGEngageLockAssignments
                    .Where(e => e.EngageLockSerialNumberShort == devRecord.SerialNumberShort)
                    .ToListAsync();

                foreach (var assignment in assignments)
                {
                    db.APGEngageLockAssignments.Remove(assignment);
                }
            }

            siteRecord.Devices.Remove(devRecord);
            ServiceExtensionHelpers.DoSoftDelete(devRecord);

            await db.SaveChangesAsync();
            return Ok(new ResponseStatus { Message = result });
        }
    }
}
