/*
 * Forwards a lock state command to a door lock through its gateway's RPC link. The gateway is
 * looked up by serial number, then a live link is required, then both a device record and a lock
 * the admin session may control. Any missing piece returns a not-found response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
	public partial class SchlageGatewayService : SydeRo
	{
		/// <summary>
        /// Send an edge device lock control message
        /// </summary>
        [HttpPut("/api/Schlage/Lockset/EdgeDeviceLockControl/{gatewayRef}/{linkId}")]
		public async Task<IActionResult> EdgeDeviceLockControl([FromRoute] string gatewayRef, string linkId, [FromBody] EngageLockState LockState, CancellationToken ct = default)
		{
			var tenant = await GetTenant();
			using var db = await GetDb();
			var session = await GetAdminSession();

			var gw = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks).Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();
			if (gw == null)
				return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

			// This check runs after the database lookup, so an unknown gateway is reported before
			// a missing RPC link.
			if(_engageLink.Gateway  == null )
				return ReturnNotFoundError("Gateway", "RPC Connection Not made");

			var dev = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();
			// A lock the session lacks rights to is excluded here, so it yields the same not-found
			// result as a lock that does not exist.
			var door = await db.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Override_Door_UntilResumed).Select(e=>e as SchlageLock).FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();

			if (dev == null || door == null)
				return ReturnNotFoundError(nameof(linkId), linkId);

			// Ok is returned once the gateway call completes, with no body.
			await _engageLink.Gateway.EdgeDeviceLockControl(tenant.Id, gatewayRef, linkId, LockState);
			return Ok();
		}
	}
}
