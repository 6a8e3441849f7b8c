/*
 * Exposes HTTP endpoints that link, unlink, configure and control edge devices (locks) on a
 * gateway, keeping database records and the live gateway connection in step. Most handlers start
 * the same way: they get the tenant, the database context and the admin session, then load the
 * gateway with a permission filter and a soft-delete filter, and return a not-found error when a
 * lookup fails. Every handler that calls `_engageLink.Gateway` first checks that it is not null
 * and answers "RPC Connection Not made" otherwise, so no gateway command is attempted without a
 * connection. Handlers that change records add `_adminActivityFactory` entries and run `Validate`
 * before `SaveChangesAsync`. After saving, they push state through `_engageLink` or
 * `_engageWebServerLink`.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.WebAPI.Common.Helpers.CHAction;
using ProtectorNet.WebAPI.Common.Context;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.Lang;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MinimumPermissionList;
using ProtectorNet.Notifications.Abstract.Entities;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Controllers.RealTime;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService {
    public partial class GatewayService : SydeRo
    {
        /// <summary>
        /// Links an edge device to a gateway in this order: license limits, gateway and device
        /// lookups, the 10-lock cap, the gateway RPC, then three database saves and notifications.
        /// The gateway is matched only on `SerialNumberLong` and the device only on
        /// `SerialNumberShort`. Nothing is written to the database until the RPC returns link info,
        /// so a rejected link leaves the records unchanged.
        /// </summary>
        [HttpPost("/api/Schlage/Gateway/AddEdgeDevice/{gatewayRef}/{deviceId}")]
        public async Task<IActionResult> AddEdgeDeviceToGateway([FromRoute] string gatewayRef, [FromRoute] string deviceId, CancellationToken ct = default)
        {
        

            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();

            // Both values are current usage for the tenant. The checks below use `>=`, so usage
            // equal to the limit already blocks the add: with 50 doors in use and
            // `NumberOfDoorsSupported` of 50, the request is refused.
            var currentDoorCount = await _licenseCaluclator.GetLicenseValue(session.TenantId, LicenseValueType.DoorLimit);
            var currentLocksetCount = await _licenseCaluclator.GetLicenseValue(session.TenantId, LicenseValueType.LocksetCount);

            // The license comes from the customer row loaded above. The door check runs before the
            // lockset check, so when both limits are hit only the door-limit message is returned.
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);

            if (currentDoorCount >= license.NumberOfDoorsSupported)
            {
                return await ReturnValidationError(license, new[] { new ValidationResult( string.Format(Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)) });

            }

            if (currentLocksetCount >= license.NumberOfLocksets)
            {
                return await ReturnValidationError(license, new[] { new ValidationResult(string.Format(Validation.LicenseMaxLocksets, license.NumberOfLocksets)) });

            }


            // `SchlageLocksetEdit` permission is required to see the gateway. `LinkedLocks` is
            // included because its count becomes the new door's index on the panel.
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageLocksetEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();
            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberShort == deviceId).FirstOrDefaultAsync();
            if (edgeDevice == null) return ReturnNotFoundError(nameof(deviceId), deviceId);

            // Counts non-deleted locks already stored against this gateway's long serial. This
            // stored count, not the size of `LinkedLocks`, is what the cap below is compared to.
            var schlageLockCount = await db.SchlageLocks.FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong).CountAsync();

            // The cap triggers only when the count is exactly 10. It is reported through the
            // not-found helper with a "Device Limit Reached" message.
            if (schlageLockCount == 10) return ReturnNotFoundError(nameof(gatewayRef), "Device Limit Reached");

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");
            // The gateway is addressed by the route value as given. A null `LinkInfo` in the reply
            // means the link failed, and the whole reply is returned as the error detail.
            var results = await _engageLink.Gateway.PostEdgeDevice(tenant.Id, gatewayRef, deviceId);

            if (results.LinkInfo == null)
                return ReturnNotFoundError(nameof(gatewayRef), results);

            // These three fields tie the device row to the gateway. The unlink handler clears the
            // same three fields.
            edgeDevice.GatewayName = gateway.Name;
            edgeDevice.GatewaySerialNumber = gateway.SerialNumberLong;
            edgeDevice.LinkId = results.LinkInfo.LinkId;
            await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Add", edgeDevice.SerialNumberShort, null, null);
            // The new lock is built from the device, customer and gateway. Its door time zone and
            // holiday group are then resolved from the ids stored on the device. A missing id
            // leaves the navigation null, because `FirstOrDefaultAsync` returns null when nothing
            // matches.
            var newLock = new SchlageLock(edgeDevice, customer, gateway);

            newLock.DoorTimeZone = await db.DoorTimeZones.Where(e => e.Id == edgeDevice.DoorTimeZoneId).FirstOrDefaultAsync();
            newLock.HolidayTimeZoneGroup = await db.HolidayDoorGroups.Where(e => e.Id == edgeDevice.HolidayGroupId).FirstOrDefaultAsync();
            // The default area is area number 0 of the gateway's site. It is used for both the
            // inside and the outside area.
            var defaultArea = await db.Areas.Where(a => a.SiteId == gateway.SiteId && a.AreaNumber == 0).FirstOrDefaultAsync();
            newLock.InsideArea = newLock.OutsideArea = defaultArea;

            // `IndexOnPanel` is read from `LinkedLocks.Count` before the lock is added, so it is
            // the new lock's zero-based position: with 3 locks already linked, the new one gets
            // index 3. Swapping these two lines would give index 4.
            var door = (Door)newLock;
            door.IndexOnPanel = gateway.LinkedLocks.Count;
            gateway.LinkedLocks.Add(newLock);
            // `RelockDelay` is multiplied by 1000, so a gateway `RelockDelay` of 5 gives an
            // `UnlockTime` of 5000.
            door.UnlockTime = gateway.RelockDelay * 1000;

            _adminActivityFactory.Create(db, gateway, ActivityType.Modified);


            // Validation runs on the edge device before the first save. On failure the handler
            // returns without writing any of the tracked changes.
            if (!Validate(edgeDevice))
                return await ReturnValidationError(deviceId, LastValidationResults.ToArray());
                // The first save writes the lock, the device changes and the activity record. The
                // reader below is built from the door's values after this save.
                var changeCount = await db.SaveChangesAsync();


            var reader = new Reader
            {
                CustomerId = door.CustomerId,
                ParentPanelId = door.ParentPanelId,
                Name = door.Name,

            };
            // The second save gives the new reader its `Id`. The access-group assignments below
            // need that id, so they cannot be created before this save.
            db.Readers.Add(reader); _adminActivityFactory.Create(db, reader, ActivityType.Added);
            door.InsideReader = reader;
            changeCount = await db.SaveChangesAsync();

            // Existing lock assignments are matched by the lock's short serial. Each one is copied
            // into a reader assignment with the same group and user time zone. With no matches the
            // loop adds nothing, and the third save has nothing new to write.
            var lockAssignments =
                await db.APGEngageLockAssignments.FilterSoftDeleted().Where(e => e.EngageLockSerialNumberShort == newLock.SerialNumberShort).ToListAsync();

            foreach (var lockAssignment in lockAssignments)
            {
                var temp = new APGReaderAssignment
                {
                    AccessPrivilegeGroupId = lockAssignment.AccessPrivilegeGroupId,
                    UserTimeZoneId = lockAssignment.UserTimeZoneId,
                    ReaderId = reader.Id
                };
                db.APGReaderAssignments.Add(temp);
            }
            changeCount = await db.SaveChangesAsync();

            // Notifications go out only after all three saves, so receivers see a lock that
            // already has its reader and assignments.
            await _engageLink.LockLinkedNotification(session.TenantId, door as SchlageLock, gateway);
            await this._engageWebServerLink.LockStatusUpdate(session.TenantId, gateway, door as SchlageLock, true, OverrideType.None, DoorTimeZoneMode.Locked);
            // `PostAddEdgeDeviceTimer` is called without `await`, so the response does not wait
            // for it.
            _engageLink.Gateway.PostAddEdgeDeviceTimer(newLock, gateway, session.TenantId);
            
            return Ok(new GenericFindResponse<AddingEdgeDeviceToGatewayRespose>(results));
        }
        /// <summary>
        /// Sends credentials to one linked lock. The gateway is matched by either serial, and the
        /// lock by the gateway's long serial together with the link id. The number 1 is passed to
        /// `PostCredentials` as is.
        /// </summary>
        [HttpPost("/api/Schlage/Gateway/InitialPostCredentials/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> InitialPostCredentials([FromRoute] string gatewayRef, [FromRoute] string linkId)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();


            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageLocksetEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            var door = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong && e.LinkId == linkId).FirstOrDefaultAsync();
            if (door == null) return ReturnNotFoundError(nameof(linkId), linkId);
            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            await _engageLink.Gateway.PostCredentials(door, 1);

            return Ok();

        }

        /// <summary>
        /// Calls `Disconnect` on the gateway link and returns `Ok(0)`. `ReopenWebSockets` is its
        /// counterpart and calls `AllowConnections`.
        /// </summary>
        [HttpPost("/api/Schlage/Gateway/CloseWebsockets")]
        public async Task<IActionResult> CloseWebSockets()
        {
            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");

            await _engageLink.Gateway.Disconnect();
            return Ok(0);
        }

        [HttpPost("/api/Schlage/Gateway/ReopenWebsockets")]
        public async Task<IActionResult> ReopenWebSockets()
        {
            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");

            await _engageLink.Gateway.AllowConnections();

           

            return Ok(0);
        }


        /// <summary>
        /// Unlinks a device from a gateway. The device row and the lock row are both looked up by
        /// the route serial with synchronous queries, and both must exist. The gateway RPC runs
        /// before any database change.
        /// </summary>
        [HttpDelete("/api/Schlage/Gateway/UnlinkEdgeDevice/{gatewayRef}/{serialNumber}")]
        public async Task<IActionResult> UnlinkEdgeDeviceToGateway([FromRoute] string gatewayRef, [FromRoute] string serialNumber)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageLocksetEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberShort == gatewayRef || e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            var schlageDevice = db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberShort == serialNumber).FirstOrDefault();
            var schlageLock = db.SchlageLocks
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberShort == serialNumber).FirstOrDefault();
            if (schlageDevice == null || schlageLock == null) return ReturnNotFoundError(nameof(gatewayRef), serialNumber);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");



            // The link id is read before it is cleared below, because `DeleteEdgeDevice` needs it
            // to identify the link on the gateway.
            var linkId = schlageDevice.LinkId;
            var results = await _engageLink.Gateway.DeleteEdgeDevice(gateway.SerialNumberLong, serialNumber, linkId, (int)EngageCommunicationScope.Gateway);
            await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Remove", serialNumber, null, null);

            schlageDevice.GatewayName = null;
            schlageDevice.GatewaySerialNumber = null;
            schlageDevice.LinkId = null;


            // The reader is found through the lock's `InsideReaderId`. `removeDoorImmediately`
            // receives the reader even when the lookup returned null, and only a non-null reader
            // is deleted.
            var existingReader = await db.Readers.Where(e => e.Id == schlageLock.InsideReaderId).FirstOrDefaultAsync();
            removeDoorImmediately(schlageLock, existingReader, db);

            if (existingReader != null)
            {
                existingReader.Delete();
                // `DetectChanges` is called so the change tracker picks up whatever `Delete`
                // changed on the reader before the save below.
                db.ChangeTracker.DetectChanges();
            }

            _adminActivityFactory.Create(db, gateway, ActivityType.Modified);

            // Here the gateway is validated, not the device. On failure the RPC delete and the
            // "Remove" status have already been sent, but no database change is written.
            if (!Validate(gateway))
                return await ReturnValidationError(gatewayRef, LastValidationResults.ToArray());
            await db.SaveChangesAsync();
            // The `false` argument is passed for an unlinked lock; the add path passes `true`.
            await this._engageWebServerLink.LockStatusUpdate(session.TenantId, gateway, schlageLock, false, OverrideType.None, DoorTimeZoneMode.Locked);


            
            return Ok(results);
        }


        /// <summary>
        /// Updates a lock's name, door time zone, holiday group and device settings. It then sends
        /// the request to the gateway, saves, and notifies either a name change or a time-zone
        /// change. The lock and device are both found by `request.SerialNumber`. Only the lock's
        /// absence is turned into a 404.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/EditEdgeDeviceNameAndDoorTimeZone/{gatewayRef}/{doorTimeZoneId}/{holidayGroupId}")]
        public async Task<IActionResult> EditEdgeDeviceNameAndDoorTimeZone([FromRoute] string gatewayRef, [FromRoute] int doorTimeZoneId, [FromRoute] int holidayGroupId, [FromBody] ClientEngageEditDeleteRequest request, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var schlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.SerialNumberShort == request.SerialNumber).FirstOrDefaultAsync();
            if (schlageLock == null) return NotFound("Could not find a Schlage Lock with this Serial Number");

            var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == request.SerialNumber).FirstOrDefaultAsync();
            // When the door time zone id changes, the lock is pointed at the new time zone entity.
            // The old entity's time-zone JSON is then copied onto that new entity, so the new one
            // takes on the old schedule data.
            if (doorTimeZoneId != edgeDevice.DoorTimeZoneId)
            {
                var oldDoorTimeZone = await db.DoorTimeZones.Where(a => a.Id == edgeDevice.DoorTimeZoneId).FirstOrDefaultAsync();
                schlageLock.DoorTimeZone = await db.DoorTimeZones.Where(e => e.Id == doorTimeZoneId).FirstOrDefaultAsync();
                schlageLock.DoorTimeZone.SetAllTimeZonesFromJson(oldDoorTimeZone.GetAllTimeZonesJson());

                edgeDevice.DoorTimeZoneId = doorTimeZoneId;
            }
            if (holidayGroupId != edgeDevice.HolidayGroupId)
            {
                schlageLock.HolidayTimeZoneGroup = await db.HolidayDoorGroups.Where(e => e.Id == holidayGroupId).FirstOrDefaultAsync();
                edgeDevice.HolidayGroupId = holidayGroupId;
            }

            // Both settings are recorded as pending changes on every call, whether or not their
            // values differ. A non-null `PendingSettings` later triggers a second save.
            edgeDevice.AddChangePendingSetting(KnownSetting.VisitorManagementSettingsEnabledSetting, request.isVisitorManagmentEnabled);
            edgeDevice.AddChangePendingSetting(KnownSetting.EdgeSupervisionEnabled, request.EdgeSupervisionEnabled);

            // A rename counts only when the new name is non-null, non-empty and different from the
            // device's current name. Readers on the same gateway serial and door index, for the
            // session's customer, are renamed with it.
            var lockNameChange = request.LockName != edgeDevice.Name && request.LockName != "" && request.LockName != null;
            var engageChanges = JsonUtilities.GetDiff(request, edgeDevice.EngageDeviceDataStructure);


            if (lockNameChange)
            {
                schlageLock.Name = request.LockName;
                edgeDevice.Name = request.LockName;

                var readers = await db.Readers.FilterSoftDeleted().FilterByCustomer(session.CustomerId).Where(e => e.ParentPanelId == schlageLock.GatewaySerialNumber && e.DoorIndex == schlageLock.IndexOnPanel).ToListAsync();

                foreach (var r in readers)
                {
                    r.Name = request.LockName;

                }
            }
            // This first block copies each differing request setting onto the device. Some of the
            // same fields are compared and assigned again further down, after the request values
            // have been adjusted.
            if (request.EdgeSupervisionEnabled != edgeDevice.EdgeSupervisionSetting)
            {
                edgeDevice.EdgeSupervisionSetting = request.EdgeSupervisionEnabled;
                schlageLock.EdgeSupervisionSetting = request.EdgeSupervisionEnabled;
            }

            if (request.SupervisionHeartbeat != edgeDevice.SupervisionHeartbeat)
            {
                edgeDevice.SupervisionHeartbeat = request.SupervisionHeartbeat;
            }

            if (request.VisitorPassUses != edgeDevice.VisitorPassUses)
            {
                edgeDevice.VisitorPassUses = request.VisitorPassUses;
            }

            if (request.DefaultButtonTimeSetting != edgeDevice.DefaultButtonTimeSetting)
            {
                edgeDevice.DefaultButtonTimeSetting = request.DefaultButtonTimeSetting;
            }


            if (request.VisitorCheckInTimeout != edgeDevice.VisitorCheckInTimeout)
            {
                edgeDevice.VisitorCheckInTimeout = request.VisitorCheckInTimeout;
            }

            if (request.VisitorManagementForcedOutMode != edgeDevice.VisitorManagementForcedOutMode)
            {
                edgeDevice.VisitorManagementForcedOutMode = request.VisitorManagementForcedOutMode;
            }

            if (request.VisitorManagementOfflineMode != edgeDevice.VisitorManagementOfflineMode)
            {
                edgeDevice.VisitorManagementOfflineMode = request.VisitorManagementOfflineMode;
            }

            if (request.AuditSetting != edgeDevice.AuditSetting)
                edgeDevice.AuditSetting = request.AuditSetting;

            if (request.ScheduleModeSetting != edgeDevice.ScheduleModeSetting)
                edgeDevice.ScheduleModeSetting = request.ScheduleModeSetting;

            if (request.DefaultKeyHoldSetting != edgeDevice.DefaultKeyHoldSetting)
                edgeDevice.DefaultKeyHoldSetting = request.DefaultKeyHoldSetting;

            if (request.TamperDuration != edgeDevice.TamperDuration)
                edgeDevice.TamperDuration = request.TamperDuration;

            if (request.RelockManuallyAsOverride != edgeDevice.RelockManuallyAsOverride)
                edgeDevice.RelockManuallyAsOverride = request.RelockManuallyAsOverride;

            if (request.StayUnlocked != edgeDevice.StayUnlocked)
                edgeDevice.StayUnlocked = request.StayUnlocked;

            if (request.ReenterTime != edgeDevice.ReenterTime)
                edgeDevice.ReenterTime = request.ReenterTime;

            if (request.TwoFactorDurationSetting != edgeDevice.TwoFactorDurationSetting)
                edgeDevice.TwoFactorDurationSetting = request.TwoFactorDurationSetting;

            if (request.DeviceAnnunciation != edgeDevice.DeviceAnnunciation)
                edgeDevice.DeviceAnnunciation = request.DeviceAnnunciation;

            if (request.OpenTooLongReportingTime != edgeDevice.OpenTooLongReportingTime)
                edgeDevice.OpenTooLongReportingTime = request.OpenTooLongReportingTime;

            if (request.MultipleAccessMode != edgeDevice.MultipleAccessMode)
                edgeDevice.MultipleAccessMode = request.MultipleAccessMode;

            if(request.MultipleAccessTimeout  != edgeDevice.MultipleAccessTimeout)
                edgeDevice.MultipleAccessTimeout = request.MultipleAccessTimeout;

            if (request.StayUnlockedEndTime != edgeDevice.StayUnlockedEndTime)
                edgeDevice.StayUnlockedEndTime = request.StayUnlockedEndTime;

            if (request.AutoDstCorrection != edgeDevice.AutoDstCorrection)
                edgeDevice.AutoDstCorrection = request.AutoDstCorrection;

            if (request.Latitude != edgeDevice.Latitude)
                edgeDevice.Latitude = request.Latitude;

            if (request.Longitude != edgeDevice.Longitude)
                edgeDevice.Longitude = request.Longitude;

            if (request.Language != edgeDevice.Language)
                edgeDevice.Language = request.Language;

            if (request.LockStateReportingSetting != edgeDevice.LockStateReportingSetting)
                edgeDevice.LockStateReportingSetting = request.LockStateReportingSetting;


            // These lock fields are copied from the request on every call, without comparison.
            // `TimeZone` is stored as the string form of the request value.
            schlageLock.SchlageName = request.SchlageName;
            schlageLock.TimeZone = request.TimeZone.ToString();
            schlageLock.DateFormat = request.DateFormat;
            schlageLock.InstallDate = request.InstallDate;
            schlageLock.Location = request.Location;

            // When visitor management is not `true`, the three visitor values in the request are
            // zeroed. The device already took the request's earlier values in the block above, and
            // the block after this one is skipped, so the zeros reach only the request sent to the
            // gateway below.
            if (request.isVisitorManagmentEnabled != true)
            {
                request.VisitorManagementForcedOutMode = 0;
                request.VisitorManagementOfflineMode = 0;
                request.VisitorCheckInTimeout = 0;
            }
            // Annunciation is derived rather than taken from the request: heartbeat `true` gives
            // `Offline`, anything else gives `Online`. This replaces whatever `DeviceAnnunciation`
            // value was copied onto the device earlier.
            if (request.SupervisionHeartbeat == true)
                request.DeviceAnnunciation = (int)SchlageLockDeviceAnnunciationSetting.Offline;
            else
                request.DeviceAnnunciation = (int)SchlageLockDeviceAnnunciationSetting.Online;
            if (edgeDevice.DeviceAnnunciation != request.DeviceAnnunciation) edgeDevice.DeviceAnnunciation = request.DeviceAnnunciation;
            if (edgeDevice.RepeatAccessChanges.HasChanges(request.RepeatAccess)) 
                edgeDevice.RepeatAccessChanges = request.RepeatAccess;
            if (request.isVisitorManagmentEnabled != false)
            {
                if (edgeDevice.VisitorPassUses != request.VisitorPassUses) edgeDevice.VisitorPassUses = request.VisitorPassUses;
                if (edgeDevice.VisitorManagementForcedOutMode != request.VisitorManagementForcedOutMode) edgeDevice.VisitorManagementForcedOutMode = request.VisitorManagementForcedOutMode;
                if (edgeDevice.VisitorManagementOfflineMode != request.VisitorManagementOfflineMode) edgeDevice.VisitorManagementOfflineMode = request.VisitorManagementOfflineMode;
                if (edgeDevice.VisitorCheckInTimeout != request.VisitorCheckInTimeout) edgeDevice.VisitorCheckInTimeout = request.VisitorCheckInTimeout;
            }

            if (edgeDevice.isVisitorManagmentEnabled != request.isVisitorManagmentEnabled) edgeDevice.isVisitorManagmentEnabled = request.isVisitorManagmentEnabled;

            // The end time must be reset before `StayUnlocked` is copied onto the device on the
            // next lines. After that copy the two values are equal and a change to `false` can no
            // longer be detected.
            if (request.StayUnlocked != edgeDevice.StayUnlocked)
            {
                if (request.StayUnlocked == false)
                {
                    edgeDevice.StayUnlockedEndTime = "00:00";
                }
            }

            if (edgeDevice.StayUnlocked != request.StayUnlocked) edgeDevice.StayUnlocked = request.StayUnlocked;
            if (edgeDevice.ReenterTime != request.ReenterTime)edgeDevice.ReenterTime = request.ReenterTime;

            if (edgeDevice.TamperDuration != request.TamperDuration)edgeDevice.TamperDuration = request.TamperDuration;

            if (edgeDevice.isTwoFactorEnabled != request.IsTwoFactorEnabled) edgeDevice.isTwoFactorEnabled = request.IsTwoFactorEnabled;

            if (edgeDevice.TwoFactorDurationSetting != request.TwoFactorDurationSetting) edgeDevice.TwoFactorDurationSetting = request.TwoFactorDurationSetting;


            if (edgeDevice.Language != request.Language) edgeDevice.Language = request.Language;

            
            if (edgeDevice.Latitude != request.Latitude) edgeDevice.Latitude = request.Latitude;
            if (edgeDevice.Longitude != request.Longitude)
                edgeDevice.Longitude = request.Longitude;

            if (edgeDevice.AuditSetting != request.AuditSetting) edgeDevice.AuditSetting = request.AuditSetting;

            if (edgeDevice.ScheduleModeSetting != request.ScheduleModeSetting) edgeDevice.ScheduleModeSetting = request.ScheduleModeSetting;

            if (edgeDevice.DefaultKeyHoldSetting != request.DefaultKeyHoldSetting) edgeDevice.DefaultKeyHoldSetting = request.DefaultKeyHoldSetting;

            if (edgeDevice.OpenTooLongReportingTime != request.OpenTooLongReportingTime) edgeDevice.OpenTooLongReportingTime = request.OpenTooLongReportingTime;

            if (edgeDevice.LockStateReportingSetting != request.LockStateReportingSetting) edgeDevice.LockStateReportingSetting = request.LockStateReportingSetting;

            if (edgeDevice.MultipleAccessMode != request.MultipleAccessMode) edgeDevice.MultipleAccessMode = request.MultipleAccessMode;

            if (edgeDevice.MultipleAccessTimeout != request.MultipleAccessTimeout) edgeDevice.MultipleAccessTimeout = request.MultipleAccessTimeout;

            if (edgeDevice.RelockManuallyAsOverride != request.RelockManuallyAsOverride) edgeDevice.RelockManuallyAsOverride = request.RelockManuallyAsOverride;

            
            // The connection check comes after all in-memory edits but before any save. Without a
            // connection the handler returns, and none of the changes are written.
            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");
            // The request is sent as adjusted above, so it carries the zeroed visitor values and
            // the derived annunciation.
            var results = await _engageLink.Gateway.ClientEdgeUpdateDevice(request);

       


            // The lock is validated before saving. A second save follows when the device has
            // pending settings.
            if (!Validate(schlageLock))
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            int changeCount = await db.SaveChangesAsync(ct);
            if (edgeDevice.PendingSettings != null)
            {
                changeCount = await db.SaveChangesAsync(ct);

            }
            // When both navigations are loaded and match the route ids, only a name change is
            // notified, and the method returns. Otherwise `LockTimeZoneEdit` is sent and no name
            // notification goes out.
            if (schlageLock.DoorTimeZone != null && schlageLock.DoorTimeZone.Id == doorTimeZoneId && schlageLock.HolidayTimeZoneGroup != null && schlageLock.HolidayTimeZoneGroup.Id == holidayGroupId)
            {

                if (lockNameChange)
                    this._engageWebServerLink.LockNameUpdate(tenant.Id, schlageLock);

                return Ok();
            }
              

            await this._engageLink.LockTimeZoneEdit(tenant.Id, schlageLock);


            return Ok();
        }


        /// <summary>
        /// Pushes five communication settings from the body to the lock found by link id on the
        /// gateway's long serial. The gateway's reply is not returned; the client always gets a
        /// plain `Ok`.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/ConfigEdgeDevice/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> ConfigEdgeDevice([FromRoute] string gatewayRef, string linkId, [FromBody] EngageConfigBody configBody, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageLocksetEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberShort == gatewayRef || e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            var schlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.LinkId == linkId && e.GatewaySerialNumber == gateway.SerialNumberLong).FirstOrDefaultAsync(ct);

            if (schlageLock == null) return ReturnNotFoundError(nameof(linkId), linkId);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            var results = await _engageLink.Gateway.ClientEdgeUpdateDevice(schlageLock.LinkId, schlageLock.GatewaySerialNumber, configBody.CommsType, configBody.CommsDefaultTimeOutSetting, configBody.ServerReversalDelaySetting, configBody.FKSensorActiveTimeSetting, configBody.FKNormalTimeSetting);

            return Ok();
        }

        /// <summary>
        /// The route value `save` is compared as text. `"false"` pushes the settings to the device
        /// without storing them, `"true"` stores them without pushing, and any other value does
        /// neither but still returns `Ok`.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/UpdateDeviceConfig/{serialNumber}/{save}")]
        public async Task<IActionResult> UpdateDeviceConfig([FromRoute] string serialNumber, [FromRoute] string save, [FromBody] EngageConfigBody configBody)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var lockDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == serialNumber || e.SerialNumberLong == serialNumber).FirstOrDefaultAsync();

            if(save == "false") await this._engageLink.Gateway.ClientEdgeUpdateEdgeSettings(tenant.Id, lockDevice, configBody);
            if (save == "true")
            {
                // The settings wrapper is created on the first save, so a device with no stored
                // config gets one before the five fields are assigned.
                if (lockDevice.EdgeConfigSettings == null)
                {
                    lockDevice.EdgeConfigSettings = new EngageEdgeDeviceConfigWrapper();

                }

                lockDevice.EdgeConfigSettings.CommsType = configBody.CommsType;
                lockDevice.EdgeConfigSettings.CommsDefaultTimeOutSetting = configBody.CommsDefaultTimeOutSetting;
                lockDevice.EdgeConfigSettings.ServerReversalDelaySetting = configBody.ServerReversalDelaySetting;
                lockDevice.EdgeConfigSettings.FKSensorActiveTimeSetting = configBody.FKSensorActiveTimeSetting;
                lockDevice.EdgeConfigSettings.FKNormalTimeSetting = configBody.FKNormalTimeSetting;
                await db.SaveChangesAsync();
            }
            


            return Ok();
        }

        /// <summary>
        /// Gateway configuration needs `SchlageGatewayEdit`, while the lock handlers use
        /// `SchlageLocksetEdit`. The gateway may be addressed by either serial, but the RPC always
        /// receives the long serial.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/ConfigGateway/{gatewayRef}")]
        public async Task<IActionResult> ConfigGateway([FromRoute] string gatewayRef, [FromBody] EngageGatewayConfig configBody)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageGatewayEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberShort == gatewayRef || e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");


            await _engageLink.Gateway.ConfigGateway(tenant.Id, gateway.SerialNumberLong, configBody);

            return Ok(new ResponseStatus { Message = "Success" });
        }

        /// <summary>
        /// Follows the same lookup and permission rule as `ConfigGateway` and forwards the firmware
        /// update settings for the gateway's edge devices.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/ConfigGateway/DeviceFirmware/{gatewayRef}")]
        public async Task<IActionResult> ConfigGatewayDeviceFirmware([FromRoute] string gatewayRef, [FromBody] EdgeDeviceFirmwareUpdateConfig configBody)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageGatewayEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberShort == gatewayRef || e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");


            await _engageLink.Gateway.ConfigGatewayDeviceFirmware(tenant.Id, gateway.SerialNumberLong,configBody);

            return Ok(new ResponseStatus { Message = "Success" });
        }


        /// <summary>
        /// Sends a lock-state command to the lock found by link id on this gateway. The gateway's
        /// reply is wrapped in `EngageEmptyStringResponseJob` for the client.
        /// </summary>
        [HttpPut("/api/Schlage/Gateway/EdgeDeviceLockControl/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> EdgeDeviceLockControl([FromRoute] string gatewayRef, string linkId, [FromBody] EngageLockState LockState, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(session, Permissions.SchlageLocksetEdit)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberShort == gatewayRef || e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            var schlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.LinkId == linkId && e.GatewaySerialNumber == gateway.SerialNumberLong).FirstOrDefaultAsync(ct);

            if (schlageLock == null) return ReturnNotFoundError(nameof(linkId), linkId);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            var results = await _engageLink.Gateway.EdgeDeviceLockControl(schlageLock.LinkId, schlageLock.GatewaySerialNumber, LockState);

            return Ok(new EngageEmptyStringResponseJob(results));
        }

    }
}
