/*
 * Handles an HTTP DELETE that unlinks a lock from a gateway. The lock is identified by its short
 * serial number and the gateway by its long serial number. It loads the gateway, the matching
 * device and the lock records, and fails fast when the gateway record or the RPC gateway
 * connection is missing. It then reads the gateway's link list to find the lock's link id. With
 * that id it clears pending updates, sends the unlink command and reports the deletion, and
 * afterwards it removes lockset records, soft-deletes the device, records an admin activity,
 * validates and saves.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Reports;
using Microsoft.Extensions.Options;
using System.Data.Common;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpDelete("/api/Schlage/Gateway/UnlinkEdgeDevice/{gatewayRef}/{serialNumber}")]
        public async Task<IActionResult> UnlinkEdgeDeviceToGateway([FromRoute] String gatewayRef, [FromRoute] String serialNumber)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            db.UseChangeTracker = false;
            var session = await GetAdminSession();
            // Linked locks are loaded with the gateway, which is later handed to the lockset
            // cleanup.
            var gateway = await db.SchlageGateways.FilterSoftDeleted().Include((e) => e.LinkedLocks).FirstOrDefaultAsync((e) => e.SerialNumberLong == gatewayRef);
            if (gateway is null)
                return ReturnNotFoundError("gatewayRef", gatewayRef);

            if (_engageLink.Gateway is null)
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");

            // The serial is trimmed and upper-cased so the case-insensitive comparisons below
            // match, e.g. " ab12 " becomes "AB12".
            var normsSerialNumber = serialNumber?.Trim().ToUpperInvariant();

            var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where((e) => e.SerialNumberShort.ToUpper() == normsSerialNumber).FirstOrDefaultAsync();
            // The lock is searched only among locks the session may view and edit, so a lock
            // outside those rights gives null here.
            var lockData = await PermissionQueryableHelpers.FilterDevicesByPermission<DoorBase, HardwarePanel>(db.SchlageLocks.FilterSoftDeleted(), session, Permissions.Edit_Doors).Select((e) => e as SchlageLock).Where((e) => e.SerialNumberShort.ToUpper() == normsSerialNumber).FirstOrDefaultAsync();
            var deviceIsNull = lockData is null;
            // With no permitted lock, deviceIsNull becomes true only if a lock with this serial
            // exists anyway. An existing but unpermitted lock therefore gets a not-found error,
            // while a serial with no lock record at all goes on to the unlink.
            if (deviceIsNull)
                deviceIsNull = await db.SchlageLocks.FilterSoftDeleted().Where((e) => e.SerialNumberShort.ToUpper() == normsSerialNumber).AnyAsync();
            
            if (deviceIsNull)
                return ReturnNotFoundError("serialNumber", serialNumber);

            
            GatewayLinkListResponse response;
            string LinkId;
            // Search for LinkId to use in UnlinkDevice command and remove.
            try
            {
                response = await _engageLink.Gateway.LinkList(tenant.Id, gatewayRef);
                // The link must have device type "Lockset" and a matching upper-cased serial; a
                // null list or no match leaves LinkId null.
                LinkId = response.LinkList?.FirstOrDefault((e) => e.DeviceType == "Lockset" && e.DeviceId.ToUpper() == normsSerialNumber)?.LinkId;
            }
            catch (Exception)
            {
                // Any failure reading the link list ends the request before any change is made.
                return ReturnNotFoundError("Gateway", "RPC Connection Not made,Please try again later");
            }

            // Prefers the stored casing, taking the lock's serial first, then the device's, then
            // the normalized input.
            var normsEdgeSerialNumber = lockData?.SerialNumberShort ?? edgeDevice?.SerialNumberShort ?? normsSerialNumber; 

            try
            {
                if (lockData is not null)
                {
                    // Pending updates are cleared only when a permitted lock record exists, and
                    // before the unlink is sent.
                    await _engageLink.Gateway.ClearDatabaseUpdates(lockData);
                }

                if (LinkId is not null)
                {
                    // Unlink Edge to Gateway
                    var data = await _engageLink.Gateway.UnlinkEdgeDevice(tenant.Id, gatewayRef, LinkId);

                    // A non-empty string from the unlink command becomes the response body, and
                    // the status report, cleanup and save below are skipped.
                    if (!string.IsNullOrEmpty(data))
                    {
                        return Ok(new GenericFindResponse<string>(data));
                    }
                    
                    // Reached only when the unlink command returned null or empty.
                    await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Delete", normsEdgeSerialNumber, null, LinkId);
                }
            }
            catch (Exception)
            {
                return ReturnNotFoundError("Gateway", "RPC Connection Not made,Please try again later");
            }
            
            // Runs even when no link id was found, so local records are removed when the gateway
            // no longer lists the lock.
            await SchlageLocksetCleanup.RemoveLocksetRecordsAsync(db, _engageLink, session.TenantId, gateway, normsSerialNumber, lockData);


            if (edgeDevice is not null)
            {
                // Gateway fields are blanked before the soft delete, so the device no longer
                // points at this gateway.
                edgeDevice.GatewayName = "";
                edgeDevice.GatewaySerialNumber = "";
                edgeDevice.LinkId = "";
                edgeDevice.DoSoftDelete();
            }

            _adminActivityFactory.Create(db, gateway, ActivityType.Deleted);

            // Validation follows the changes but precedes SaveChangesAsync, so a failure returns
            // without saving.
            if (edgeDevice is not null && !Validate(edgeDevice))
                return await ReturnValidationError(serialNumber, LastValidationResults.ToArray());

            await db.SaveChangesAsync();
            // The message names the device when one was found, otherwise the chosen serial, e.g.
            // "Successfully Unlinked AB12 From Lobby".
            return Ok(new GenericFindResponse<string>($"Successfully Unlinked {edgeDevice?.Name ?? normsEdgeSerialNumber} From {gateway.Name}"));
        }
    }
}
