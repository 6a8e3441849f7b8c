/*
 * Keeps the database, the gateways and the Engage cloud list in step when locksets are removed or
 * found again. RemoveLocksetsDeletedInEngageAsync reads the site's cloud device list and handles
 * each Door of the gateway that is missing from it in turn: UnlinkFromGatewayAsync, then
 * RemoveLocksetRecordsAsync, then soft-deleting the matching device records, with one save at the
 * end. RemoveLocksetRecordsAsync and AddLocksetFromEngageAsync mostly stage changes on the given
 * context, so the caller has to call SaveChangesAsync for them to be stored. Serial numbers are
 * compared trimmed and upper-case throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Locksets.Schlage.Common;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService;

internal static class SchlageLocksetCleanup
{
    /// <summary>
    /// Removes the lockset's database records: its <see cref="APGEngageLockAssignment"/>,
    /// <see cref="SchlageLockCredential"/>, <see cref="SchlageLockDbUpdate"/>,
    /// the <see cref="SchlageLock"/> itself, and - when the lockset had an inside reader -
    /// that <see cref="Reader"/> and its <see cref="APGReaderAssignment"/>.
    /// It also tells Engage to unlink the lockset and clears the lockset's link data.
    /// </summary>
    internal static async Task RemoveLocksetRecordsAsync(MainDatabaseContext db, IEngageLink engageLink, Guid tenantId, SchlageGateway gateway, string normalizedSerialNumber, SchlageLock schlageLock)
    {
        // The column side is upper-cased with ToUpper but the argument is not, so callers must
        // pass an already upper-cased serial number; a lower-case one matches nothing. A null or
        // empty serial skips only these two removals, and the lock itself is still processed.
        if (!string.IsNullOrEmpty(normalizedSerialNumber))
        {
            // The rows are loaded and removed through the change tracker, so they are deleted only
            // when the caller saves.
            var engageLockAssignments = await db.APGEngageLockAssignments.Where(a => a.EngageLockSerialNumberShort.ToUpper() == normalizedSerialNumber).ToListAsync();
            var schlageLockCredentials = await db.SchlageLockCredentials.Where(a => a.LockSerialNumber.ToUpper() == normalizedSerialNumber).ToListAsync();

            foreach (var assignment in engageLockAssignments)
                db.APGEngageLockAssignments.Remove(assignment);
            foreach (var credential in schlageLockCredentials)
                db.SchlageLockCredentials.Remove(credential);
        }

        // With no lock, only the assignment and credential removals above are staged.
        if (schlageLock == null)
            return;

        // This batch delete (EF Core's ExecuteDeleteAsync) runs against the database at once and does not
        // wait for SaveChanges, so it stays done even if the caller never saves.
        await db.SchlageLockDbUpdates.Where(e => e.LockId == schlageLock.Id).ExecuteDeleteAsync();

        // The notification gets the lock while its device reference and serial numbers are still
        // set, because they are cleared just below.
        if (gateway != null)
            await engageLink.LockUnLinkedNotification(tenantId, schlageLock, gateway);

        schlageLock.DeviceReference = null;
        schlageLock.GatewayName = null;
        schlageLock.SerialNumberLong = null;
        schlageLock.SerialNumberShort = null;

        // The inside reader is only soft-deleted, but its reader assignments are removed outright.
        if (schlageLock.InsideReaderId != null)
        {
            var insideReader = await db.Readers.Where(a => a.Id == schlageLock.InsideReaderId).FirstOrDefaultAsync();
            if (insideReader != null)
            {
                insideReader.DoSoftDelete();

                var readerAssignments = await db.APGReaderAssignments.Where(a => a.Reader.Id == insideReader.Id).ToListAsync();
                foreach (var assignment in readerAssignments)
                    db.APGReaderAssignments.Remove(assignment);
            }
        }

        if (gateway != null)
        {
            // The non-zero index of each door on the gateway moves down by one
            var locksOnSameGateway = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong).ToListAsync();
            // Every lock on the gateway with a non-zero index is decremented, whatever the removed
            // lock's own index was. For example, indices 0, 1, 2, 3 become 0, 0, 1, 2. The removed
            // lock is included in this list because its soft delete comes last.
            foreach (var Lock in locksOnSameGateway)
                if (Lock.IndexOnPanel != 0)
                {
                    Lock.IndexOnPanel--;
                }
            // The null check skips this step when the LinkedLocks collection is not loaded.
            gateway.LinkedLocks?.Remove(schlageLock);
        }

        // The soft delete is done last so that the gateway query above still finds this lock.
        schlageLock.DoSoftDelete();
    }

    /// <summary>
    /// Removes the Doors of a gateway whose locksets were deleted directly in the Engage app.
    /// A Door is only removed when its lockset is missing from the Engage cloud list of the same site
    /// while that list contains the gateway.
    /// </summary>
    internal static async Task<List<SchlageLock>> RemoveLocksetsDeletedInEngageAsync(MainDatabaseContext db, IEngageLink engageLink, IEngageCloudService engageCloudService, ICredentialConverter encryptor, ILogger logger, Guid tenantId, SchlageGateway gateway)
    {
        // Holds the Doors that were removed; it stays empty on every early return.
        var removed = new List<SchlageLock>();

        var site = await db.SchlageEngageSites.FilterSoftDeleted().Where(e => e.SerialNumber == gateway.SiteReference).FirstOrDefaultAsync();
        if (site == null)
            return removed;

        List<ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures.DeviceListResponse> cloudDevices;
        try
        {
            string password = encryptor.DecryptPassword(site.Password, site.SiteKey);
            // Builds HTTP Basic credentials by Base64-encoding the UTF-8 bytes of
            // "email:password".
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{site.Email}:{password}"));
            cloudDevices = await engageCloudService.GetEngageDevices(site.SerialNumber, auth);
        }
        catch (Exception ex)
        {
            // If the Engage cloud can not be read there is nothing safe to conclude, so nothing is removed.
            logger.LogWarning(ex, "Could not read the Engage cloud devices of site {Site}; no Doors were checked", site.SerialNumber);
            return removed;
        }

        // Gateways and locksets are returned by the same device list, so the gateway has to be in it.
        // A failed read is distinguished from a lockset that is really gone.
        bool gatewayInList = cloudDevices != null && cloudDevices.Any(d => (d.DeviceType == "gwe" || d.DeviceType == "gwe2") && string.Equals(d.SerialNumberShort?.Trim(), gateway.SerialNumberShort?.Trim(), StringComparison.OrdinalIgnoreCase));
        // The gateway match trims both serials and ignores case, so a cloud value " abc1 " matches
        // a stored "ABC1".
        if (!gatewayInList)
        {
            logger.LogWarning("The Engage cloud list of site {Site} does not contain gateway {Gateway}; no Doors were checked", site.SerialNumber, gateway.SerialNumberLong);
            return removed;
        }

        // Gateways and entries with a blank serial are left out, and each serial is normalised the
        // same way as the Door serials below. For example, " ab12 " is stored as "AB12".
        var cloudSerialNumbers = cloudDevices.Where(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2" && !string.IsNullOrWhiteSpace(d.SerialNumberShort)).Select(d => d.SerialNumberShort.Trim().ToUpperInvariant()).ToHashSet();

        // Only Doors that are not deleted, belong to this gateway and have a serial number are
        // checked, so a Door with no serial is never removed here.
        var doors = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.ParentPanelId == gateway.Id && e.SerialNumberShort != null).ToListAsync();

        // Iterates the list already loaded in memory, so the soft deletes made inside the loop do
        // not change which Doors are visited.
        foreach (var door in doors.Where(e => !cloudSerialNumbers.Contains(e.SerialNumberShort.Trim().ToUpperInvariant())))
        {
            string serialNumber = door.SerialNumberShort;
            string normalizedSerialNumber = serialNumber.Trim().ToUpperInvariant();

            logger.LogWarning("Door {Door} was removed because its lockset {DeviceId} was deleted in the Engage app", door.Name, normalizedSerialNumber);

            // Gets the raw serial for the "Delete" status message and the normalised one for link
            // matching. Unlink failures are logged inside and do not stop the removal.
            await UnlinkFromGatewayAsync(engageLink, logger, tenantId, gateway.SerialNumberLong, serialNumber, normalizedSerialNumber);

            try
            {
                // A failure here is logged and the Door is still removed.
                if (engageLink.Gateway != null)
                    await engageLink.Gateway.ClearDatabaseUpdates(door);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to cancel the database updates of Door {DoorId}", door.Id);
            }

            // Passing the gateway means the index shift and the unlink notification happen once
            // for each removed Door.
            await RemoveLocksetRecordsAsync(db, engageLink, tenantId, gateway, normalizedSerialNumber, door);

            // The lockset's own device record is unlinked and soft-deleted.
            var devices = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort.ToUpper() == normalizedSerialNumber).ToListAsync();
            // The gateway fields are set to empty strings rather than null, which matches how
            // AddLocksetFromEngageAsync creates devices.
            foreach (var device in devices)
            {
                device.GatewayName = "";
                device.GatewaySerialNumber = "";
                device.LinkId = "";
                device.DoSoftDelete();
            }

            removed.Add(door);
        }

        // One save stores all the tracked changes; when nothing was removed, nothing is saved.
        if (removed.Count > 0)
            await db.SaveChangesAsync();

        return removed;
    }

    /// <summary>
    /// Reads the lockset of a site directly from the Engage cloud and, when Engage has it,
    /// adds a <see cref="SchlageDevice"/> record for it to the site.
    /// If the lockset is not in the Engage site list it returns null.
    /// </summary>
    internal static async Task<SchlageDevice> AddLocksetFromEngageAsync(MainDatabaseContext db, IEngageCloudService engageCloudService, ICredentialConverter encryptor, ILogger logger, SchlageGateway gateway, string normalizedSerialNumber)
    {
        var site = await db.SchlageEngageSites.FilterSoftDeleted().Where(e => e.SerialNumber == gateway.SiteReference).FirstOrDefaultAsync();
        if (site == null)
            return null;

        List<ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures.DeviceListResponse> cloudDevices;
        try
        {
            string password = encryptor.DecryptPassword(site.Password, site.SiteKey);
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{site.Email}:{password}"));
            cloudDevices = await engageCloudService.GetEngageDevices(site.SerialNumber, auth);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not read the Engage cloud devices of site {Site} to add lockset {DeviceId}", site.SerialNumber, normalizedSerialNumber);
            return null;
        }

        // A null cloud list or a serial missing from it gives null. Only the cloud value is
        // trimmed, so the argument must already be trimmed.
        var cloudLockset = cloudDevices?.FirstOrDefault(d => d.DeviceType != "gwe" && d.DeviceType != "gwe2" && string.Equals(d.SerialNumberShort?.Trim(), normalizedSerialNumber, StringComparison.OrdinalIgnoreCase));
        if (cloudLockset == null)
        {
            logger.LogWarning("Lockset {DeviceId} is not in the Engage site {Site}, so it cannot be added as a Door", normalizedSerialNumber, site.SerialNumber);
            return null;
        }

        // The new device gets a default timezone and the first holiday group.
        var defaultHolidayGroup = await db.HolidayDoorGroups.FilterSoftDeleted().FirstOrDefaultAsync();

        // With no unordered ordering given, the holiday group used is whichever row the database
        // returns first, and HolidayGroupId is 0 when there is none.
        var device = new SchlageDevice
        {
            Name = cloudLockset.FriendlyName,
            DeviceReference = cloudLockset.DeviceReference,
            DeviceType = cloudLockset.DeviceType,
            SerialNumberShort = cloudLockset.SerialNumberShort,
            SerialNumberLong = cloudLockset.SerialNumberLong,
            SiteReference = site.SerialNumber,
            GatewaySerialNumber = "",
            GatewayName = "",
            Timestamp = cloudLockset.TimeStamp,
            LinkId = "",
            DoorTimeZoneId = 3,
            HolidayGroupId = defaultHolidayGroup?.Id ?? 0,
        };
        // The collection is created when it was not loaded. The new device is stored only when the
        // caller saves.
        site.Devices ??= new();
        site.Devices.Add(device);

        logger.LogInformation("Lockset {DeviceId} was read from the Engage site {Site} because it had no device record", normalizedSerialNumber, site.SerialNumber);

        return device;
    }

    /// <summary>Removes the gateway's link of the lockset, when both the gateway and the lockset still exist.</summary>
    internal static async Task UnlinkFromGatewayAsync(IEngageLink engageLink, ILogger logger, Guid tenantId, string gatewaySerialNumber, string serialNumber, string normalizedSerialNumber)
    {
        // With no connected gateway client, the links are left as they are and the caller goes on.
        if (engageLink.Gateway == null)
        {
            logger.LogWarning("The Schlage service is not connected, so gateway {Gateway} keeps its link of lockset {DeviceId}", gatewaySerialNumber, normalizedSerialNumber);
            return;
        }

        try
        {
            var linkList = await engageLink.Gateway.LinkList(tenantId, gatewaySerialNumber);
            // A null response is treated as the gateway not answering, and no link is removed.
            if (linkList?.LinkList == null)
            {
                logger.LogWarning("Gateway {Gateway} did not answer, so its link of lockset {DeviceId} was not removed", gatewaySerialNumber, normalizedSerialNumber);
                return;
            }

            // Every link whose DeviceId matches is unlinked, so duplicate links of one lockset are
            // all removed, and each unlink is followed by a "Delete" session status.
            foreach (var oldLink in linkList.LinkList.Where(e => string.Equals(e.DeviceId?.Trim(), normalizedSerialNumber, StringComparison.OrdinalIgnoreCase)))
            {
                await engageLink.Gateway.UnlinkEdgeDevice(tenantId, gatewaySerialNumber, oldLink.LinkId);
                await engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewaySerialNumber, "Delete", serialNumber, null, oldLink.LinkId);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the caller continues. Links unlinked
            // before the failure stay unlinked.
            logger.LogWarning(ex, "Failed to remove the link of lockset {DeviceId} from gateway {Gateway}", normalizedSerialNumber, gatewaySerialNumber);
        }
    }
}
