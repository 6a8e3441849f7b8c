/*
 * Unlinks a Schlage edge device from a gateway in one authorized controller action. It finds the
 * gateway, the edge device and an editable lock by serial number, deletes the lock's engage
 * assignments, then has the connected gateway link post an unlink audit, wait for it and unlink
 * the device. A non-null reference from that unlink is returned without further local clean-up.
 * Otherwise it sends status and notification, clears the device's link fields, soft-deletes the
 * inside reader and the lock, shifts panel indexes and saves once validation passes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Api;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.STID.Server.Schlage;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Validators;
using ProtectorNet.WebAPI.Documentation.Abstract.Swagger;
using ProtectorNet.WebAPI.Helpers;
using ProtectorNet.WebAPI.Sessions;
using ProtectorNet.WebServices;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class GatewayService : SydeRo
    {
        public async Task<IActionResult> UnlinkGateway(string gatewayRef, string serialNumber)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            // The gateway is matched on its long serial number, and LinkedLocks is loaded so the
            // lock can be removed from that collection later.
            var gateway = await db.SchlageGateways.FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            //Check if Dev is in 
            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();

            // Only locks the admin session may edit are found, so a lock outside that permission
            // gets the same not-found reply as a missing one.
            var schlageLock = await db.SchlageLocks
                .FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.Edit)
                .Select(e => e as SchlageLock)
                .Where(e => e.SerialNumberShort == serialNumber)
                .FirstOrDefaultAsync();

            if (edgeDevice == null || schlageLock == null)
                return ReturnNotFoundError(nameof(serialNumber), serialNumber);


            // Without a live gateway connection, none of the device calls below can run, so the
            // action stops here before changing anything.
            if (_engageLink.Gateway == null)
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");


            //Remove From List
            var lockAssignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == edgeDevice.SerialNumberShort).ToListAsync();
            foreach (var item in lockAssignments)
            {
                db.APGEngageLockAssignments.Remove(item);
            }

            // This save commits the assignment removals before any gateway call, so they stay
            // removed even if a later step returns early or fails.
            await db.SaveChangesAsync();
            

            await _engageLink.Gateway.PostCredentials(schlageLock, AwareEvent.AuditDNA(EngageAuditType.LockUnlinked), true);
            await _engageLink.Gateway.WaitRequest(EngageAuditType.LockUnlinked.ToString(), gateway.SerialNumberLong);

            var successfullyUnlinkedAsynRef = await _engageLink.Gateway.UnlinkEdgeDevice(tenant.Id, gatewayRef, edgeDevice.LinkId);
            // A non-null reference returns at once, skipping the status update, the notification
            // and every local change below.
            if (successfullyUnlinkedAsynRef != null)  return   Ok(new GenericFindResponse<string>(successfullyUnlinkedAsynRef));
            await _engageLink.Gateway.GatwaySessionEdgeDeviceStatus(gateway.SerialNumberLong, "Delete", edgeDevice.SerialNumberShort, null, edgeDevice.LinkId);
            await _engageLink.LockUnLinkedNotification(session.TenantId, schlageLock, gateway);
            

            // Do Unlink
            edgeDevice.GatewayName = "";
            edgeDevice.GatewaySerialNumber = "";
            edgeDevice.GatewaySerialNumber = "";
            edgeDevice.LinkId = "";

            // First throws if no reader has the lock's InsideReaderId.
            var insideReader = db.Readers.First(e => e.Id == schlageLock.InsideReaderId);
            insideReader.DoSoftDelete();

            //Remove From List
            var readerAssignments = await db.APGReaderAssignments.Where(e => e.Reader.Id == insideReader.Id).ToListAsync();
            foreach (var item in readerAssignments)
            {
                db.APGReaderAssignments.Remove(item);
            }


            //Update Corresponding Devices
            foreach (var item in (await db.SchlageLocks.FilterSoftDeleted()
            .Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong).ToListAsync()))
            {
                // Each lock on this gateway whose index is above zero moves down by one, so 3
                // becomes 2 and 0 stays 0; the lock being unlinked is not yet soft-deleted, so
                // this query can include it.
                if (item.IndexOnPanel != 0)
                    item.IndexOnPanel = item.IndexOnPanel - 1;
            }              
         



            gateway.LinkedLocks.Remove(schlageLock);
            schlageLock.DoSoftDelete();
            _adminActivityFactory.Create(db, gateway, ActivityType.RemovedChildFromTarget);

            // A validation failure returns before the second save, after the gateway-side unlink
            // has already been sent.
            if (!Validate(edgeDevice))
                return await ReturnValidationError(serialNumber, LastValidationResults.ToArray());

            // One save commits the cleared link fields, both soft deletes, the reader assignment
            // removals, the index shifts and the activity record.
            await db.SaveChangesAsync();

            return Ok(new GenericFindResponse<string>($"Successfully Unlinked {edgeDevice.Name} From {gateway.Name}"));
        }
    }
}
