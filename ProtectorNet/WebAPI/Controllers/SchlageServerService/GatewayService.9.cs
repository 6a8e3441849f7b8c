/*
 * Applies a posted configuration body to one gateway and can push its locks to it. The gateway is
 * looked up by long or short serial number, limited to records that are not soft-deleted and that
 * the admin session may update. The delay, device type and audit settings are written and saved
 * first. Only when the save argument is "update" and the gateway's link reports a connection are
 * its locks sent, each on a background task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.Requests;
using ProtectorNet.Lockset.Schlage.Common.Models;
using ProtectorNet.Lockset.Schlage.Common.Reponses;
using ProtectorNet.Lockset.Schlage.Common.Requests;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Query;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService;

public partial class GatewayService : SydeRo
{
    public async Task<IActionResult> EngageConfig(string serialNumber, string save, EngageConfigBody configBody)
    {
        try
        {
            //Find the BRARENEX Service Base Class in ProtectorNet.WebServices.
            var tenant = await GetTenant();
            // The database context is disposed when the method exits, after the lock query and
            // save have run.
            await using var db = await GetDb();
            var session = await GetAdminSession();
            //Check for existing gateways or not.
            var gateway = await db.SchlageGateways
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Update)
                .Include(e => e.LinkedLocks)
                .FirstOrDefaultAsync(e =>
                    e.SerialNumberLong == serialNumber || e.SerialNumberShort == serialNumber);

            if (gateway == null)
            {
                // Soft-deleted gateways and those the session lacks Update permission for also end
                // here, not only unknown serials.
                return ReturnNotFoundError(nameof(serialNumber), serialNumber);
            }

            // Checked after the lookup, so an unknown serial is reported before a missing link.
            if (_engageLink.Gateway == null)
            {
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");
            }

            // A null nullable value makes its cast throw, and the catch below turns that into the
            // handler's response.
            gateway.ADADelay = (int)configBody.ADADelay!;
            gateway.DoorPropDelay = (int)configBody.DoorPropTime;
            gateway.RelockDelay = (int)configBody.RelockTime!;
            gateway.EdgeDeviceType = configBody.Type;
            // Only the exact string "T" keeps invalid-card-format events; "F", null or any other
            // value suppresses them.
            gateway.SuppressInvalidCardFormatEvents = !(configBody.InvCardAuditEnable == "T");
            gateway.DPSAuditEnable = (configBody.DPSEnable == "T");
            // Saved before any push, so the settings persist even when the locks are not sent.
            await db.SaveChangesAsync();
            if (save == "update")
            {
                // Locks are matched on the gateway's long serial only, whichever serial form the
                // caller passed.
                var getLocks = db.SchlageLocks
                    .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View)
                    .Select(e => e as SchlageLock)
                    .FilterSoftDeleted()
                    .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong);

                var locks = await getLocks.ToListAsync();

                //check gateway ws connection push locks. 
                var gateway_ws = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, gateway.SerialNumberLong);
                if (gateway_ws)
                {
                    foreach (var item in locks)
                    {
                        // The send tasks are not awaited, so the success response can return
                        // before any lock is sent.
                        _ = Task.Run(async () =>
                        {
                            await _engageLink.Lock.SendLock(tenant.Id, item.SerialNumberLong);
                        });
                    }
                }                
            }

            return Ok(new GenericFindResponse<string>("Successfully Updated Device Config"));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }
}
