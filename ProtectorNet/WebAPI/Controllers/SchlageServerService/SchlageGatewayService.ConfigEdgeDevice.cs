/*
 * Handles a PUT request that sends configuration to one lock linked to a gateway. It loads the
 * gateway, the matching device record and a permission-filtered lock record. It returns a
 * not-found response if any of these is missing, if the gateway link has no RPC connection, or if
 * the lock is not currently connected. A changed relock time is stored on the lock in
 * milliseconds, and the site's local time is added to the body. The body then goes to the gateway,
 * and the request waits for the configuration-change audit.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;




#pragma warning disable CA1416


namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpPut("/api/Schlage/Gateway/ConfigEdgeDevice/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> ConfigEdgeDevice([FromRoute] string gatewayRef, string linkId, [FromBody] EngageConfigBody configBody, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            using var Db = await GetDb();
            var session = await GetAdminSession();

            // Set only when the relock time differs, and used solely to decide whether to save
            // database changes.
            bool sendClocktimeUpdate = false;

            var gateway = await Db.SchlageGateways.FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();

            if (gateway == null)
            {
                return ReturnNotFoundError("gatewayRef", gatewayRef);
            }

            // This check runs after the gateway lookup, so an unknown gatewayRef is reported
            // before a missing RPC connection.
            if (_engageLink.Gateway is null)
            {
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");
            }



            var schlageDevice = await Db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();
            // Because of the permission filter, a lock the session may not access gives the same
            // not-found response as a lock that does not exist.
            var schlageLock = await Db.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Edit_Doors).Select(e => e as SchlageLock).FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();

            if (schlageDevice is null || schlageLock is null)
            {
                return ReturnNotFoundError("linkId", linkId);
            }

            //Check If device is even connected (We dont want to just throw away config params when device is unplugged for a while)
            if (!await _engageLink.Gateway.GatewaySessionEdgeDeviceConnectionStatus(gatewayRef, linkId))
            {
                return ReturnNotFoundError("linkId", "Device Currently Not Connected");
            }

            // RelockTime is in seconds and UnlockTime in milliseconds, so a RelockTime of 5 is
            // compared as 5000; a stored 3000 triggers the update.
            if (configBody.RelockTime != null && (int)(configBody.RelockTime.Value * 1000u) != schlageLock.UnlockTime)
            {
                schlageLock.UnlockTime = ((int)configBody.RelockTime) * 1000;
                sendClocktimeUpdate = true;
            }





            //Add site local clock time
            var site = await Db.Sites.FilterSoftDeleted().Where(e => e.Id == gateway.SiteId).FirstOrDefaultAsync();
            if (site is null)
            {
                return ReturnNotFoundError("SiteId", gateway.SiteId);
            }
            var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
            DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
            // Builds the time as year, month, day, hour, minute and second, each after the year
            // padded to two digits, so 7:05:09 ends in "070509".
            string clocktime = localTime.Year.ToString();
            clocktime += localTime.Month.ToString().PadLeft(2, '0');
            clocktime += localTime.Day.ToString().PadLeft(2, '0');
            clocktime += localTime.Hour.ToString().PadLeft(2, '0');
            clocktime += localTime.Minute.ToString().PadLeft(2, '0');
            clocktime += localTime.Second.ToString().PadLeft(2, '0');
            configBody.ClockTime = clocktime;



            //save db changes if relock time changes.
            if (sendClocktimeUpdate) { await Db.SaveChangesAsync(); }

            await _engageLink.Gateway.ConfigEdgeDevice(tenant.Id, gatewayRef, linkId, configBody);

            // Blocks until the gateway reports the configuration-change audit for this gateway
            // serial.
            await _engageLink.Gateway.WaitRequest(EngageAuditType.EngageConfigurationChange.ToString(), gateway.SerialNumberLong);

            return Ok(new GenericFindResponse<string>("Successfully Configured Lock"));
        }



    }
}
#pragma warning restore CA1416
