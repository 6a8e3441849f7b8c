/*
 * Adds a wireless lockset that is linked to a gateway as a door, in one long sequence. It first
 * runs the licence and gateway-capacity checks and finds or imports the edge device. It then
 * checks permission over any existing door records for the same serial and reads the gateway's
 * current links, returning early on failure. Only after that are old pending updates cleared, old
 * links and door records removed, and the link posted or reused. The door, its inside reader and
 * its reader privilege assignments are saved in three rounds because later rows need ids from
 * earlier ones, and notifications go out only after the last save.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class SchlageGatewayService : SydeRo
    {
        /// <summary>
        /// gatewayRef is matched against the gateway's long serial and deviceId against the
        /// lockset's short serial. linkOnGateway chooses between posting a fresh link to the
        /// gateway and reusing a link the gateway already reports.
        /// </summary>
        private async Task<IActionResult> AddLocksetAsDoorAsync(string gatewayRef, string deviceId, bool linkOnGateway)
        {
            TenantConfig tenant = await GetTenant();
            // The context is disposed when the method returns, so every early return drops
            // whatever tracked changes have not been saved yet.
            using var Db = await GetDb();
            var session = await GetAdminSession();
            var customer = await Db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);

            int numberOfDoorsConfigured = await _licenseCaluclator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
            int numberOfLocksetsSupported = await _licenseCaluclator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            // The calculator value is compared as the count already in use: with a licence of 50
            // doors and a value of 50, the request is rejected. The lockset check below works the
            // same way.
            if (numberOfDoorsConfigured >= license.NumberOfDoorsSupported)
            {
                return await ReturnValidationError(license, new ValidationResult(string.Format(Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)));
            }

            if (numberOfLocksetsSupported >= license.NumberOfLocksets)
            {
                return await ReturnValidationError(license, new ValidationResult(string.Format(Lang.Validation.LicenseMaxLocksets, license.NumberOfLocksets)));
            }

            // The gateway must be visible to the session with hardware-modify permission and not
            // soft-deleted. LinkedLocks is loaded because it later supplies the new door's index
            // and receives the new lock.
            var gateway = await Db.SchlageGateways
                .FilterActorByPermission(session, Permissions.Edit_Panels)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayRef);
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            string gatewayEdgeDeviceTypeString = await Db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == gatewayRef)
                .Select(e => e.DeviceType)
                .FirstOrDefaultAsync();
            // The device type of the gateway's own device record sets the limit: "gwe2" in any
            // letter case gives 5, and any other type or no record gives 10.
            int maximumLocksetsPerGateway = string.Equals(gatewayEdgeDeviceTypeString, "gwe2", StringComparison.OrdinalIgnoreCase) ? 5 : 10;
            if (gateway.LinkedLocks.Count(a=>a.SerialNumberShort==deviceId) >= maximumLocksetsPerGateway)
            {
                return await ReturnValidationError($"This gateway supports a maximum of {maximumLocksetsPerGateway} locksets.");
            }

            // The serial is trimmed and upper-cased once, and the queries below upper-case the
            // stored serial, so matches ignore case and surrounding spaces.
            string normalizedDeviceId = deviceId.Trim().ToUpperInvariant();

            var edgeDevice = await Db.SchlageDevices
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.SerialNumberShort.ToUpper() == normalizedDeviceId);

            if (edgeDevice == null)
            {
                // With no local record, the lockset is looked up through the cloud service for
                // this gateway and added; a null result means it is not known there either.
                edgeDevice = await SchlageLocksetCleanup.AddLocksetFromEngageAsync(Db, _engageCloudService, _encryptor, _logger, gateway, normalizedDeviceId);
            }

            if (edgeDevice == null)
            {
                return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockNotInEngage));
            }

            // Without a live gateway connection none of the link or unlink calls below can run, so
            // this is checked before any cleanup starts.
            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            List<SchlageLock> oldLocks = await Db.SchlageLocks.FilterSoftDeleted()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                .Select(e => e as SchlageLock)
                .Where(e => e.SerialNumberShort.ToUpper() == normalizedDeviceId)
                .ToListAsync();
            // Compares all live lock records with this serial against those the session may
            // modify. If any record is hidden from the user, the whole request reports not found
            // instead of removing records the user cannot see.
            if (await Db.SchlageLocks.FilterSoftDeleted().CountAsync(e => e.SerialNumberShort.ToUpper() == normalizedDeviceId) != oldLocks.Count)
            {
                return ReturnNotFoundError(nameof(deviceId), deviceId);
            }

            List<GatewayLinkListResponseBody> existingLinks = new List<GatewayLinkListResponseBody>();
            try
            {
                var linkResponse = await _engageLink.Gateway.LinkList(tenant.Id, gatewayRef);
                // Only links for this lockset are kept, and a null response or list yields an
                // empty list. A read failure aborts before anything has changed.
                existingLinks = linkResponse?.LinkList?.Where(a => string.Equals(a.DeviceId, normalizedDeviceId, StringComparison.OrdinalIgnoreCase)).ToList() ?? new List<GatewayLinkListResponseBody>();
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to read the links of gateway {Gateway}", gatewayRef);
                return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockLinkFailed));
            }

            var kwiksetLockLink = existingLinks.FirstOrDefault();

            // Reusing a link requires the gateway to already report one; the first match is the
            // one reused.
            if (!linkOnGateway && kwiksetLockLink == null)
            {
                return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockNotLinked));
            }

            foreach (var oldLock in oldLocks)
            {
                try
                {
                    // Failures here are only logged, so pending updates of an old door do not
                    // block relinking.
                    await _engageLink.Gateway.ClearDatabaseUpdates(oldLock);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to cancel the database updates of old Door {DoorId}", oldLock.Id);
                }
            }
            if (linkOnGateway)
            {
                try
                {
                    foreach (var link in existingLinks)
                    {
                        // A non-empty string from the unlink call counts as a refusal. The request
                        // then stops with the old door records still present, although their
                        // pending updates are already cleared.
                        string unlinkResult = await _engageLink.Gateway.UnlinkEdgeDevice(tenant.Id, gatewayRef, link.LinkId);
                        if (!string.IsNullOrEmpty(unlinkResult))
                        {
                            _logger.LogWarning("Gateway {Gateway} did not unlink old link {LinkId} of lockset {DeviceId}: {Result}",
                                gatewayRef, link.LinkId, deviceId, unlinkResult);
                            return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockLinkFailed));
                        }
                        // Reported to the gateway session once per removed link, after that link's
                        // unlink call succeeded.
                        await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Delete", edgeDevice.SerialNumberShort, null, link.LinkId);
                    }
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, "Failed to remove the old link of lockset {DeviceId} from gateway {Gateway}", deviceId, gatewayRef);
                    return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockLinkFailed));
                    
                }
            }

            foreach (var oldLock in oldLocks)
            {
                // Reuses the already loaded gateway when the old lock belongs to it. Otherwise it
                // loads the old parent with its locks, which is null if that gateway no longer
                // exists.
                var currentGateway = oldLock.ParentPanelId == gateway.Id
                    ? gateway
                    : await Db.SchlageGateways.Include(e => e.LinkedLocks).FirstOrDefaultAsync(e => e.Id == oldLock.ParentPanelId);
                // A lock on another gateway is unlinked there; links on the target gateway were
                // already handled above.
                if (currentGateway != null && currentGateway.Id != gateway.Id)
                {
                    await SchlageLocksetCleanup.UnlinkFromGatewayAsync(
                        _engageLink,
                        _logger,
                        tenant.Id,
                        currentGateway.SerialNumberLong,
                        edgeDevice.SerialNumberShort,
                        normalizedDeviceId);
                }

                // currentGateway may be null here, and the activity record then falls back to the
                // target gateway.
                await SchlageLocksetCleanup.RemoveLocksetRecordsAsync(Db, _engageLink, session.TenantId, currentGateway, normalizedDeviceId, oldLock);
                _adminActivityFactory.Create(Db, currentGateway ?? gateway, ActivityType.Modified);
            }
            // The device's time zone and holiday group are reset only when old door records were
            // removed, and the new door loads both by these ids further down. If no live holiday
            // group exists, the previous HolidayGroupId stays.
            if (oldLocks.Count > 0)
            {
                HolidayDoorGroup holidayGroup = await Db.HolidayDoorGroups.FilterSoftDeleted().FirstOrDefaultAsync();
                edgeDevice.DoorTimeZoneId = 3;
                if (holidayGroup != null) edgeDevice.HolidayGroupId = holidayGroup.Id;
                await Db.SaveChangesAsync();
            }

            AddingEdgeDeviceToGatewayResponse response;
            if (linkOnGateway)
            {
                try
                {
                    // Sends the raw deviceId as given, not the normalized one.
                    response = await _engageLink.Gateway.PostEdgeDevice(tenant.Id, gatewayRef, deviceId);
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, "Gateway {Gateway} failed to link lockset {DeviceId}", gatewayRef, deviceId);
                    return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockLinkFailed));
                }

                if (response?.LinkInfo == null)
                {
                    _logger.LogWarning("Gateway {Gateway} returned no link for lockset {DeviceId}", gatewayRef, deviceId);
                    return await ReturnValidationError(deviceId, new ValidationResult(Lang.Validation.SchlageLockLinkFailed));
                }
            }
            else
            {
                // No gateway call is made here: the reported link's fields are copied into the
                // same response shape, so the rest of the method treats both paths alike.
                response = new AddingEdgeDeviceToGatewayResponse
                {
                    LinkInfo = new AddingEdgeDeviceToGatewayResposeBody
                    {
                        LinkId = kwiksetLockLink.LinkId,
                        DeviceId = kwiksetLockLink.DeviceId,
                        DeviceName = kwiksetLockLink.DeviceName,
                        LinkStatus = kwiksetLockLink.LinkCommStatus,
                        ModelType = kwiksetLockLink.ModelType
                    }
                };
            }

            // True when old door records were removed or this request unlinked existing links. For
            // example, no old locks and one existing link give true with linkOnGateway true, but
            // false with linkOnGateway false.
            response.OldRecordsRemoved = oldLocks.Count > 0 || (linkOnGateway && existingLinks.Count > 0);

            try
            {
                edgeDevice.GatewayName = gateway.Name;
                edgeDevice.GatewaySerialNumber = gateway.SerialNumberLong;
                edgeDevice.LinkId = response.LinkInfo.LinkId;
                await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Add", edgeDevice.SerialNumberShort, null, null);
                var newLock = new SchlageLock(edgeDevice, customer, gateway);
                newLock.DoorTimeZone = await Db.DoorTimeZones.FirstOrDefaultAsync(e => e.Id == edgeDevice.DoorTimeZoneId);
                newLock.HolidayTimeZoneGroup = await Db.HolidayDoorGroups.FirstOrDefaultAsync(e => e.Id == edgeDevice.HolidayGroupId);
                // Area number 0 of the gateway's site serves as both the inside and the outside
                // area; it is null if the site has none.
                var area = await Db.Areas.FirstOrDefaultAsync(a => a.SiteId == gateway.SiteId && a.AreaNumber == 0);
                newLock.InsideArea = area;
                newLock.OutsideArea = area;
                var door = newLock;
                // Taken before the add, so the index is zero-based: a gateway with 3 linked locks
                // gives the new door index 3.
                door.IndexOnPanel = gateway.LinkedLocks.Count();
                gateway.LinkedLocks.Add(newLock);
                // RelockDelay is multiplied by 1000, so 5 becomes 5000.
                door.UnlockTime = gateway.RelockDelay * 1000;
                _adminActivityFactory.Create(Db, gateway, ActivityType.Modified);
                // Validation runs on the edge device after the new lock is tracked but before any
                // save. On failure the unsaved changes are discarded with the context.
                if (!Validate(edgeDevice))
                {
                    return await ReturnValidationError(deviceId, LastValidationResults.ToArray());
                }

                int readerId = await Db.SaveChangesAsync();
                Reader insideReader = new Reader
                {
                    CustomerId = door.CustomerId,
                    ParentPanelId = door.ParentPanelId,
                    Name = door.Name,
                };
                Db.Readers.Add(insideReader);
                _adminActivityFactory.Create(Db, insideReader, ActivityType.Added);
                door.InsideReader = insideReader;
                // This second save gives the reader its generated Id, which each reader assignment
                // below needs.
                readerId = await Db.SaveChangesAsync();

                // Privilege group assignments stored against the lockset serial are copied onto
                // the new inside reader, one reader assignment per row. If none are found, the
                // door starts with no privileges.
                List<APGEngageLockAssignment> assignments = await Db.APGEngageLockAssignments
                    .Where(e => e.EngageLockSerialNumberShort == newLock.SerialNumberShort)
                    .ToListAsync();

                foreach (var assignment in assignments)
                {
                    APGReaderAssignment readerAssignment = new APGReaderAssignment
                    {
                        AccessPrivilegeGroupId = assignment.AccessPrivilegeGroupId,
                        UserTimeZoneId = assignment.UserTimeZoneId,
                        ReaderId = insideReader.Id
                    };

                    Db.APGReaderAssignments.Add(readerAssignment);
                }
                readerId = await Db.SaveChangesAsync();

                // Runs only after all three saves, so the door and reader being announced already
                // exist in the database.
                await _engageLink.LockLinkedNotification(session.TenantId, door as SchlageLock, gateway);
                await _engageWebServerLink.LockStatusUpdate(session.TenantId, gateway, door as SchlageLock, true, OverrideType.NoOverride, DoorTimeZoneMode.Card, false);
                _engageLink.Gateway.OnAddEdgeDevice(newLock, gateway, session.TenantId);
                return Ok(new GenericFindResponse<AddingEdgeDeviceToGatewayResponse>(response));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create the Door for lockset {DeviceId} linked to gateway {Gateway}", deviceId, gatewayRef);
                // Logged and then rethrown unchanged, so the caller sees the original exception;
                // changes not yet saved are lost with the context.
                throw;
            }
        }
    }
}
