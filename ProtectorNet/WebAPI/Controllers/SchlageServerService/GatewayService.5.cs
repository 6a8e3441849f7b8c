/*
 * Updates a Schlage lock behind a gateway: its door time zone, holiday group, description and
 * name. It loads the gateway, the device record and the permission-filtered lock record, then
 * changes only the fields that differ from the request. A rename is sent first to the gateway over
 * the RPC link and then to the Engage cloud using the site's stored login. Every early return
 * comes before SaveChangesAsync, so edits are kept only when the method reaches its end, where an
 * admin activity is logged and all changes are saved together.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.License.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Server;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.Devices;
using ProtectorNet.WebServices;
using static ProtectorNet.Lockset.Schlage.Common.Responses.SetHiLoStateResponse;
using static System.Net.Mime.MediaTypeNames;


namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class GatewayService : SydeRo
    {
        public async Task<IActionResult> EditGatewayDevice([FieldLength(Schlage.Lenth.HexDoorRef)] string gatewayRef, int doorTimeZoneId, int holidayGroupId, ClientEngageEditDeleteRequest request)
        {
            var tenant = await GetTenant();
            var Db = await GetDb();
            var session = await GetAdminSession();

            // The gateway must exist and not be soft-deleted; its linked locks are loaded, but
            // only its presence is checked here.
            var gateway = await Db.SchlageGateways.FilterSoftDeleted().Include(e=>e.LinkedLocks).FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayRef);
            if (gateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // Without an open RPC connection no rename could be sent, so the request fails before
            // any record is touched.
            if (_engageLink.Gateway == null) return ReturnNotFoundError("Gateway", "RPC Connection Not made");

            var edgeDevice = await Db.SchlageDevices.FilterSoftDeleted()
                            .FirstOrDefaultAsync(e => e.DeviceReference == request.DeviceReference);

            // The lock is found through the admin's door-management permissions, so a lock this
            // session may not manage is reported as not found, just like a missing one.
            var lockDevice = await Db.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.DoorsManagement, null)
                .Select(e => e as SchlageLock).FilterSoftDeleted().FirstOrDefaultAsync(e => e.DeviceReference == request.DeviceReference);

            if (edgeDevice == null || lockDevice == null) return ReturnNotFoundError(nameof(request.DeviceReference), request.DeviceReference);


            
            // Both records get the new time zone: the device by id, and the lock through its
            // navigation property loaded from DoorTimeZones.
            if (lockDevice.DoorTimeZoneId != doorTimeZoneId)
            {
                edgeDevice.DoorTimeZoneId = doorTimeZoneId;
                lockDevice.DoorTimeZone = await Db.DoorTimeZones.FirstOrDefaultAsync(e => e.Id == doorTimeZoneId);
                var oldassignment = await Db.APGEngageLockAssignments.FilterSoftDeleted().FirstOrDefaultAsync(e => e.EngageLockSerialNumberShort == lockDevice.SerialNumberShort);
            }
            if (lockDevice.HolidayTimeZoneGroupId != holidayGroupId)
            {
                edgeDevice.HolidayGroupId = holidayGroupId;
                lockDevice.HolidayTimeZoneGroupId = holidayGroupId;
            }
            if (lockDevice.Description != request.Description) lockDevice.Description = request.Description;
            if (lockDevice.Name != request.NewName)
            {
                // A non-null reply from the gateway ends the request with that text, and nothing
                // is saved.
                var renameResponse = await _engageLink.Gateway.EditEdgeDeviceName(tenant.Id, gatewayRef, edgeDevice.LinkId, request.NewName);
                if (renameResponse!=null)
                {
                    return Ok(new GenericFindResponse<string>(renameResponse));
                }
                var siteReference = await Db.SchlageEngageSites.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumber == edgeDevice.SiteReference);
                string decryptPassword = _encryptor.DecryptPassword(siteReference.Password, siteReference.SiteKey);
                string credentialString = siteReference.Email + ":" + decryptPassword;
                // The cloud call takes the site email and decrypted password joined as
                // "email:password", UTF-8 encoded and then Base64 encoded.
                var credentials = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentialString));
                EngageDeviceEditNameResponse response = await _engageCloudService.EditEngageDeviceName(credentials, request.SiteReference, request.NewName, request.DeviceReference, request.Timestamp);
                // A reply with no device reference ends the request with its friendly name as the
                // message, again without saving.
                if (response.DeviceReference == null)
                {
                    return Ok(new GenericFindResponse<string>(response.FriendlyName));
                }
                // The cloud's timestamp and friendly name, not the requested name, are stored on
                // both records.
                edgeDevice.Timestamp = response.Timestamp;
                edgeDevice.Name = response.FriendlyName;
                lockDevice.Name = response.FriendlyName;
            }
            _adminActivityFactory.Create(Db, (Door)lockDevice, ActivityType.Modified);
            await Db.SaveChangesAsync();
            return Ok(new GenericFindResponse<string>("Successfully Updated Lock"));
        }


    }
}
