/*
 * Reports the live lock state of one wireless lock for the signed-in administrator. The gateway is
 * matched by its long serial number, and the lock by that serial plus its link id. The lock must
 * also pass the session's permission filter, and a device record must exist for it. Only then is
 * the gateway asked for the lock's status over the engage link. Recognised state codes are sent to
 * live gateway sessions under a readable name before the gateway's answer is returned.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    /// <summary>
    /// Defines Endpoints for SchlageDevice
    /// </summary>
    public partial class SchlageGatewayService : SydeRo
    {
        [HttpGet("/api/Schlage/Gateway/EdgeDeviceLockStatus/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> GetEdgeDeviceLockStatus([FromRoute] string gatewayRef, string linkId, CancellationToken ct = default)
        {
            TenantConfig tenant = await GetTenant();
            using MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // A missing or soft-deleted gateway ends the request here, before any device or lock
            // lookups run.
            SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks).Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();
            if (gateway == null) return BaseController.ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            SchlageDevice? device = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();

            // The lock query is filtered by the admin session with the View, Config, Edit and
            // Delete flags combined, and soft-deleted locks are excluded.
            SchlageLock? schlageLock = await db.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors).Select(e => e as SchlageLock).FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId).FirstOrDefaultAsync();
            // A missing device record and an unseen lock give the same not-found error on linkId,
            // so the caller cannot tell them apart.
            if (device == null || schlageLock == null) return BaseController.ReturnNotFoundError(nameof(linkId), linkId);
            // With no gateway connection, the answer is a not-found error on gatewayRef rather
            // than a connection failure.
            if (_engageLink.Gateway == null) return BaseController.ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");
            EdgeDeviceStatus edgeDeviceStatus = await _engageLink.Gateway.GetLockStatus(tenant.Id, gatewayRef, linkId);
            // A status with no edge device is returned unchanged, and no session update is sent.
            if (edgeDeviceStatus.EdgeDevice == null) return Ok(new GenericFindResponse<EdgeDeviceStatus>(edgeDeviceStatus));
            if (edgeDeviceStatus.EdgeDevice.LockStatus != null)
            {

                var curState = edgeDeviceStatus.EdgeDevice.LockStatus.CurrentLockState;
                // Each known code maps to a display name, for example "frznSec" becomes "Frozen
                // Secure". Other codes send nothing, but the status is still returned below.
                switch(curState)
                {
                    case "sec": await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", schlageLock.SerialNumberShort, "Secure", null); break;
                    case "pass": await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", schlageLock.SerialNumberShort, "Passage",null); break;
                    case "momUnlck": await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", schlageLock.SerialNumberShort, "Momentary Unlock", null); break;
                    case "frznSec": await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", schlageLock.SerialNumberShort, "Frozen Secure", null); break;
                    case "frznPass": await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", schlageLock.SerialNumberShort, "Frozen Passage", null); break;
                    default: break;
                }
            }
            return Ok(new GenericFindResponse<EdgeDeviceStatus>(edgeDeviceStatus));
        }
    }
}
