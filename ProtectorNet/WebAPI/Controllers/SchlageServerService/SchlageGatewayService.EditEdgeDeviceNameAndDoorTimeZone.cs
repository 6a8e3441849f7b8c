/*
 * Handles an HTTP PUT that edits a wireless lock attached to a gateway. It first resolves the
 * tenant, a database context and the admin session, checks that the gateway exists and the RPC
 * link is up, and then loads the device record and lock record that share the request's device
 * reference. Only values that differ from the request are changed, always on both records. A
 * rename goes first to the gateway and then to the cloud service, whose reply can supply the final
 * name and timestamp. Every change is tracked by the one context and written by a single save
 * after the activity is logged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebServices;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpPut("/api/Schlage/Gateway/EditEdgeDeviceNameAndDoorTimeZone/{gatewayRef}/{doorTimeZoneId}/{holidayGroupId}")]
        public async Task<IActionResult> EditEdgeDeviceNameAndDoorTimeZone(
            [FromRoute] string gatewayRef,
            [FromRoute] int doorTimeZoneId,
            [FromRoute] int holidayGroupId,
            [FromBody] ClientEngageEditDeleteRequest request,
            CancellationToken ct = default
        )
        {
            var tenant = await GetTenant();

            using var db = await GetDb();

            var session = await GetAdminSession();

            // The gateway is matched on its long serial number against the route value, skipping
            // soft-deleted rows, and its linked locks are loaded with it.
            var schlageGateway = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageGateways)
                .Include(e => e.LinkedLocks)
                .FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayRef);
            if (schlageGateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // The gateway lookup runs first, so an unknown gateway reports not found even when the
            // RPC link is also down.
            if (_engageLink.Gateway == null)
            {
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");
            }
            SchlageDevice edgeDevice = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageDevices)
                .FirstOrDefaultAsync(e => e.DeviceReference == request.DeviceReference);
            // The permission filter returns no row when the admin lacks the edit-hardware right,
            // so a lock they cannot edit gives the same not-found result as a missing one.
            SchlageLock schlageLock = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageLocks
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors)
                .Select(e => e as SchlageLock))
                .FirstOrDefaultAsync(e => e.DeviceReference == request.DeviceReference);
            if (edgeDevice == null || schlageLock == null) return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);

            // The device record stores only the time zone id, while the lock, viewed as a door,
            // gets the loaded time zone entity.
            if ((schlageLock.DoorTimeZoneId != doorTimeZoneId))
            {
                edgeDevice.DoorTimeZoneId = doorTimeZoneId;

                var schlageProDoor = schlageLock as Door;
                schlageProDoor.DoorTimeZone = await db.DoorTimeZones.FirstOrDefaultAsync(e => e.Id == doorTimeZoneId);
                var assignment = await db.APGEngageLockAssignments.FirstOrDefaultAsync(e => e.EngageLockSerialNumberShort == schlageLock.SerialNumberShort);
            }

            // The holiday group id is copied to both records so they stay in step.
            if (schlageLock.HolidayTimeZoneGroupId != holidayGroupId)
            {
                edgeDevice.HolidayGroupId = holidayGroupId;
                schlageLock.HolidayTimeZoneGroupId = holidayGroupId;
            }

            if (schlageLock.Description != request.Description) schlageLock.Description = request.Description;
            if (schlageLock.Name != request.NewName)
            {
                // Any exception from the gateway rename is caught and dropped, so the cloud rename
                // and the save still run.
                try
                {
                    await _engageLink.Gateway.EditEdgeDeviceName(
                        tenant.Id,
                        gatewayRef,
                        edgeDevice.LinkId,
                        request.NewName
                    );
                }
                catch (Exception) { }
                // The requested name is the default and is replaced by the cloud's friendly name
                // only when the cloud call completes.
                var activeLockName = request.NewName;
                try
                {
                    var site = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageEngageSites)
                        .FirstOrDefaultAsync(e => e.SerialNumber == edgeDevice.SiteReference);
                    var decPassword = _encryptor.DecryptPassword(site.Password, site.SiteKey);
                    // For example, an email e and a password p become the UTF-8 bytes of "e:p",
                    // which are then base64-encoded for the cloud call.
                    var upCloudEmailPassword = $"{site.Email}:{decPassword}";
                    var encEmailPassword = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(upCloudEmailPassword));
                    var response = await _engageCloudService.EditEngageDeviceName(
                            encEmailPassword,
                            request.SiteReference,
                            request.NewName,
                            request.DeviceReference,
                            request.Timestamp
                        );
                    // A reply with no device reference keeps the requested name and timestamp, and
                    // the other edits are still logged and saved.
                    if (response.DeviceReference != null)
                    {
                        edgeDevice.Timestamp = response.Timestamp;
                        activeLockName = response.FriendlyName;
                    }
                }
                catch (Exception) { }
                // Both records receive the same final name.
                edgeDevice.Name = activeLockName;
                schlageLock.Name = activeLockName;
            }

            // The activity is created on the same context, so the save below writes it together
            // with the edits.
            _adminActivityFactory.Create(
                db,
                schlageLock as Door,
                ProtectorNet.CommonActors.ActivityType.Modified
            );

            await db.SaveChangesAsync();

            return Ok(new GenericFindResponse<string>("Successfully Updated Lock"));
        }
    }
}
