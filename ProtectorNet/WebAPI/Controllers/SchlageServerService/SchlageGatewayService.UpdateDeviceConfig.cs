/*
 * Copies edge-device settings from the request body onto a gateway found by its long or short
 * serial and saves them. When the save segment is "update" and the gateway reports connected, it
 * then sends the same body to each lock stored against that gateway. Both the gateway record and
 * the RPC link are checked before anything is written.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpPut("/api/Schlage/Gateway/UpdateDeviceConfig/{serialNumber}/{save}")]
        public async Task<IActionResult> UpdateDeviceConfig([FromRoute] string serialNumber, [FromRoute] string save, [FromBody] EngageConfigBody configBody)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var adminSession = await GetAdminSession();
            var gateway = await db.SchlageGateways
                .FilterActorByPermission(adminSession, Permissions.View_Panels)
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();
            if (gateway == null)
            {
                return BaseController.ReturnNotFoundError(nameof(serialNumber), serialNumber);
            }

            if (_engageLink.Gateway == null)
            {
                return BaseController.ReturnNotFoundError("Gateway", "RPC Connection Not made");
            }

            gateway.ADADelay = (int)configBody.ADADelay.Value;
            gateway.DoorPropDelay = (int)configBody.DoorPropTime.Value;
            gateway.RelockDelay = (int)configBody.RelockTime.Value;
            gateway.EdgeDeviceType = configBody.Type;
            // Only "T" keeps invalid card format events; any other value, including null,
            // suppresses them.
            gateway.SuppressInvalidCardFormatEvents = configBody.InvCardAuditEnable == "T" ? false : true;
            // DPS auditing is enabled only for exactly "T".
            gateway.DPSAuditEnable = configBody.DPSEnable == "T" ? true : false;

            // Saving comes before any push, so the settings persist even when the locks are not
            // updated.
            await db.SaveChangesAsync();

            // Any save value other than "update" stores the settings without touching the locks.
            if (save == "update")
            {
                // Locks are matched by the gateway's long serial and limited to those the session
                // may view.
                var locks = await ((IQueryable<DoorBase>)db.SchlageLocks)
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Permissions.View_Doors)
                    .Select(e => e as SchlageLock)
                    .FilterSoftDeleted()
                    .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong)
                    .ToListAsync();

                // A disconnected gateway skips the push, but the action still reports success.
                if (await _engageLink.Gateway.IsGatewayConnected(tenant.Id, gateway.SerialNumberLong))
                {
                    foreach (var _lock in locks)
                    {
                        // Each lock is addressed by its own link id.
                        await _engageLink.Gateway.ConfigEdgeDevice(tenant.Id, _lock.GatewaySerialNumber, _lock.LinkId, configBody);

                    }
                }
            }
            return Ok(new GenericFindResponse<string>("Successfully Updated Device Config"));
        }
    }
}
