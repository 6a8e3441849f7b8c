/*
 * Serves one lock's live status from a gateway. The gateway is checked first, then the device and
 * lock records for the gateway serial and link id. The lock must also be visible to the admin
 * session under View_Doors. If all three exist and the gateway RPC link is up, the lock status is
 * fetched from the gateway. A recognised lock-state code is then pushed back to the gateway
 * session as an "Update" with a readable label before the status is returned.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.AdminActivity.Utilities;
using ProtectorNet.Auth;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.WebServices;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lockset.Schlage.Server;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.CloudCommands;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Schlage.Server.Abstract;
using ProtectorNet.APG.Abstract;
using ProtectorNet.APG.Cache;
using ProtectorNet.APG.DTO;
using ProtectorNet.InputReader.Common.Abstract;
using Microsoft.AspNetCore.Http;
using ProtectorNet.Lockset.Schlage.Common.DTO.StatusTracking;
using ProtectorNet.Lockset.Schlage.Common.DTO.GenericConfiguration;
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class GatewayService : ProtectorNet.WebServices.SydeRo
    {
        /// <summary>
        /// The route values gatewayRef and linkId identify the gateway by its long serial number
        /// and the lock by its link id on that gateway.
        /// </summary>
        public async Task<IActionResult?> GatewayServiceGet(string gatewayRef, string linkId)
        {
            var tenant = await this.GetTenant();
            var dbContext = await this.GetDb();
            var session = await this.GetAdminSession();


            // The gateway is matched on SerialNumberLong, while the device and lock below are
            // matched on GatewaySerialNumber, so both columns must hold the same gatewayRef form.
            SchlageGateway? SchlageGateway = await dbContext.SchlageGateways.FilterSoftDeleted()
                .Include(e => e.LinkedLocks).FirstOrDefaultAsync(e =>
                    e.SerialNumberLong == gatewayRef);
            if (SchlageGateway is null) return this.ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            SchlageDevice? device = await dbContext.SchlageDevices.FilterSoftDeleted().FirstOrDefaultAsync(e =>
                e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId);

            // The permission filter runs before the link match, so a lock the session may not view
            // gives the same linkId not-found as a lock that does not exist.
            SchlageLock? SchlageLock =
                await dbContext.SchlageLocks.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, null)
                    .Select(e => e as SchlageLock).FilterSoftDeleted().FirstOrDefaultAsync(e =>
                        e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId);


            // The device row and the lock row must both exist; either one missing ends the request
            // here.
            if (device is null || SchlageLock is null)
                return this.ReturnNotFoundError("linkId", linkId);

            // Without an RPC connection, not-found is returned with the text "RPC Connection Not
            // made" as the offending value.
            if (this._engageLink.Gateway is null) {
                return this.ReturnNotFoundError("gatewayRef", "RPC Connection Not made"); 
            }
            var edgeDeviceStatus =
                await this._engageLink.Gateway.GetLockStatus(tenant.Id, gatewayRef, linkId);
            // A status with no edge device or no lock status is returned unchanged, and no session
            // update is sent.
            if (edgeDeviceStatus.EdgeDevice == null)
                return this.Ok(new GenericFindResponse<EdgeDeviceStatus>(edgeDeviceStatus));

            if (edgeDeviceStatus.EdgeDevice.LockStatus == null)
                return this.Ok(new GenericFindResponse<EdgeDeviceStatus>(edgeDeviceStatus));

            var status = edgeDeviceStatus.EdgeDevice.LockStatus.CurrentLockState;
            // Each known code maps to a label keyed by the lock's short serial, so "frznPass"
            // sends "Frozen Passage". Any other code matches no case, sends nothing and still
            // returns Ok.
            switch (status)
            {
                case "sec":
                    await this._engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", SchlageLock.SerialNumberShort,
                        "Secure", null);
                    break;
                case "pass":
                    await this._engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", SchlageLock.SerialNumberShort,
                        "Passage", null);
                    break;
                case "momUnlck":
                    await this._engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", SchlageLock.SerialNumberShort,
                        "Momentary Unlock", null);
                    break;
                case "frznSec":
                    await this._engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", SchlageLock.SerialNumberShort,
                        "Frozen Secure", null);
                    break;
                case "frznPass":
                    await this._engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gatewayRef, "Update", SchlageLock.SerialNumberShort,
                        "Frozen Passage", null);
                    break;
            }

            return this.Ok(new GenericFindResponse<EdgeDeviceStatus>(edgeDeviceStatus));
        }
    }
}
