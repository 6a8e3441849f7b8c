/*
 * Reads live parameters and status for one lock linked to a Schlage gateway. Both actions take the
 * same path. They find the gateway by serial number, then the device record, then a lock the
 * session may view under the same gateway serial and link id. Only once all three are found do
 * they ask the gateway connection in _engageLink for the data. That result is wrapped in a
 * GenericFindResponse and returned with 200.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DummyEncryption;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.NCE.Abstract;
using ProtectorNet.Rest.Result;
using ProtectorNet.STID.Server;
using ProtectorNet.STID.Server.Exceptions;
using ProtectorNet.STID.Server.SSEventHandling;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Commands;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.Devices;
using ProtectorNet.WebAPI.DataJobs;
using ProtectorNet.WebAPI.GatewayWSEventHandlers;
using ProtectorNet.WebServices;
using System.Security.Claims;
using static LinqKit.Extensions;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class GatewayService : SydeRo
    {
        /// <summary>
        /// The lookups run in this order, so an unknown gateway is reported against gatewayRef
        /// before any link lookup happens. Each lookup skips soft-deleted rows.
        /// </summary>
        public async Task<IActionResult> EdgeDeviceParams_Get(string gatewayRef, string linkId)
        {
            var tenantConfig = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var dbGateway = await db.SchlageGateways
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();

            if (dbGateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            var dbDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                .FirstOrDefaultAsync();

            // The permission filter makes a lock the session cannot view look the same as a
            // missing one. For example, if the gateway and device exist but ViewDevice is denied,
            // dbLock is null and the caller gets a not-found on linkId.
            var dbLock = await db.SchlageLocks
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(
                    session, 
                    Permissions.ViewDevice)
                .Select(e => e as SchlageLock)
                .FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                .FirstOrDefaultAsync();

            if (dbDevice == null || dbLock == null) return ReturnNotFoundError(nameof(linkId), linkId);

            // With no gateway connection, the action returns a not-found on gatewayRef with a
            // fixed message instead of throwing, so the remote call is never made.
            if (_engageLink.Gateway == null) return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            var results = await _engageLink.Gateway!.GetEdgeDeviceParams(tenantConfig.Id, gatewayRef, linkId);

            return Ok(new GenericFindResponse<EdgeDeviceParams>(results));
        }

        /// <summary>
        /// Uses the same checks and error order as EdgeDeviceParams_Get; only the final gateway
        /// call differs.
        /// </summary>
        public async Task<IActionResult> EdgeDeviceStatus_Get(string gatewayRef, string linkId, CancellationToken ct)
        {
            var tenantConfig = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var dbGateway = await db.SchlageGateways
                .Include(e => e.LinkedLocks)
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();

            if (dbGateway == null) return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            var dbDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                .FirstOrDefaultAsync();

            var dbLock = await db.SchlageLocks
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(
                    session,
                    Permissions.ViewDevice)
                .Select(e => e as SchlageLock)
                .FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                .FirstOrDefaultAsync();

            if (dbDevice == null || dbLock == null) return ReturnNotFoundError(nameof(linkId), linkId);

            if (_engageLink.Gateway == null) return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // Passes the tenant id from GetTenant, the gateway serial and link id, the empty
            // string and four flags as given, and the cancellation token.
            var results = await _engageLink.Gateway!.GetEdgeDeviceStatus(tenantConfig.Id, gatewayRef, linkId, "", true, true, true, true, ct);

            return Ok(new GenericFindResponse<EdgeDeviceStatus>(results));
        }
    }
}
