/*
 * Handles a POST that sets the state of a lock linked to a gateway. It finds the non-soft-deleted
 * gateway by serial number and checks that the RPC link to a gateway exists. It then looks up the
 * device and the lock by gateway serial and link id before sending the requested state, with the
 * tenant id, through that link.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.SchlageLocks;
using ProtectorNet.Controllers.SchlageLocks.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.EdgeCloudStructs;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class GatewayService : SydeRo
    { 
        [HttpPost]
        [Route(WebAPISchlageGatewayServiceRoutings.ED_LOCK_CTRL)]
        public async Task<IActionResult> EdgeLockLinkControl(string gatewayRef, string linkId, EngageLockState LockState, CancellationToken ct)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();
            var gateway = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageGateways).Include(e=>e.LinkedLocks).Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();
            if (gateway == null)
            {
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            }
            // Runs after the database lookup, so an unknown gatewayRef is reported before a
            // missing RPC connection.
            if (_engageLink.Gateway == null)
            {
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");
            }
            var device = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageDevices).Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();
            // Only locks that the admin session may update firmware on are returned.
            var lock_ = await ServiceExtensionHelpers.FilterSoftDeleted(db.SchlageLocks.FilterDevicesByPermission<DoorBase,HardwarePanel>(session, Permissions.UpdateFirmware).Select(e => e as SchlageLock))
                .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();             
            // Both records must exist, so a lock the session lacks permission for gives the same
            // not-found response as a lock that does not exist.
            if(device == null || lock_ == null)
            {
                return ReturnNotFoundError(nameof(linkId), linkId);
            }
            await _engageLink.Gateway.EdgeDeviceLockControl(tenant.Id, gatewayRef, linkId, LockState);
            return Ok();
        }
    }
}
