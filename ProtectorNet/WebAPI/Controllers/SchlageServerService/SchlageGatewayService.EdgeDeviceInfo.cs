/*
 * Serves a GET endpoint that finds a gateway by serial number, then confirms that a device record
 * and a lock readable in the admin session share that gateway serial and link id. Only then does
 * it ask the gateway link for that device's parameters. Each not-found response names the route
 * value that failed, and the gateway call runs only after every database check passes.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.CommonActors;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpGet("/api/Schlage/Gateway/EdgeDeviceInfo/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> GetEdgeDeviceInfo([FromRoute]string gatewayRef, string linkId, CancellationToken ct = new CancellationToken())
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Soft-deleted gateways are filtered out, so a deleted gateway gives the same
            // not-found response as an unknown serial.
            var gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks).FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayRef);
            if (gateway == null) { return BaseController.ReturnNotFoundError(nameof(gatewayRef), gatewayRef); }
            var linkedDevice = await db.SchlageDevices.FilterSoftDeleted().FirstOrDefaultAsync(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId);
            // The permission filter runs before the cast to SchlageLock, so a lock the session may
            // not read looks absent and returns not found rather than forbidden.
            var schlageLock = await db.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, ProtectorNet.Db.Permissions.View_Doors).Select(e => e as SchlageLock).FilterSoftDeleted().FirstOrDefaultAsync(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId);
            if (linkedDevice == null || schlageLock == null) { return BaseController.ReturnNotFoundError(nameof(linkId), linkId); }
            // The gateway link is null when no RPC connection exists, and this is reported as a
            // not-found on gatewayRef.
            if (_engageLink.Gateway == null) { return BaseController.ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made"); }
            var result = await _engageLink.Gateway.GetEdgeDeviceParams(tenant.Id, gatewayRef, linkId);
            return Ok(new GenericFindResponse<EdgeDeviceParams>(result));
        }
    }
}
