/*
 * Handles one GET request for a gateway found by its long serial number. It first prunes locks
 * removed in the cloud and saves an activity record only if something was removed. It then fetches
 * the live link list over RPC and compares it with the gateway's stored locks, both ways. Serials
 * are trimmed and upper-cased before every comparison.
 */
#nullable disable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class SchlageGatewayService : SydeRo
    {


        [HttpGet("/api/Schlage/Gateway/LinkList/{gatewayRef}")]
        public async Task<IActionResult> GetGatewayLinkList([FromRoute] string gatewayRef, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var adminSession = await GetAdminSession();
            using var db = await GetDb();

            var gateway = await db.SchlageGateways.FilterActorByPermission(adminSession, Permissions.View_Panels).FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayRef);
            if (gateway == null) return BaseController.ReturnNotFoundError("gatewayRef", gatewayRef);
            // This check runs after the database lookup, so an unknown gateway serial is reported
            // as not found before a missing RPC connection is reported.
            if (_engageLink.Gateway == null) return BaseController.ReturnNotFoundError("gatewayRef", "RPC Connection Not made");

            var removedFromEngage = await SchlageLocksetCleanup.RemoveLocksetsDeletedInEngageAsync(db, _engageLink, _engageCloudService, _encryptor, _logger, tenant.Id, gateway);
            // The activity record and the save happen only when the cleanup returned at least one
            // door; otherwise this request writes nothing.
            if (removedFromEngage.Count > 0)
            {
                _adminActivityFactory.Create(db,gateway, ActivityType.Modified);
                await db.SaveChangesAsync();
            }

            var response = await _engageLink.Gateway.LinkList(tenant.Id, gatewayRef);
            var hasLinkList = response?.LinkList != null;
            // A null response or a null list becomes an empty list, so the loop below runs zero
            // times. hasLinkList stays false, which keeps DoorsWithoutLink unfilled; otherwise
            // every stored door would look unlinked.
            if (!hasLinkList) response = new GatewayLinkListResponse() { LinkList = new List<GatewayLinkListResponseBody>() };
            
            // Only locks with a short serial are loaded, because that serial is the only key
            // matched against link device ids.
            var linkedLocks = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.ParentPanelId == gateway.Id && e.SerialNumberShort != null)
                .Select(e => new { e.Name, e.SerialNumberShort })
                .ToListAsync(ct);

            // Both sides are normalised the same way, so a lock serial "ab12 " and a DeviceId
            // "AB12" both become "AB12" and HasDoor is true.
            var linkedSerialNumbers = linkedLocks.Select(e => e.SerialNumberShort.Trim().ToUpperInvariant()).ToHashSet();
            // Links with a null DeviceId always get HasDoor false.
            foreach (var update in response.LinkList) update.HasDoor = update.DeviceId != null && linkedSerialNumbers.Contains(update.DeviceId.Trim().ToUpperInvariant());

            if (hasLinkList)
            {
                var engageSerialNumbers = response.LinkList.Where(e => e.DeviceId != null).Select(e => e.DeviceId.Trim().ToUpperInvariant()).ToHashSet();
                response.DoorsWithoutLink = linkedLocks.Where(e => e.SerialNumberShort != null && !engageSerialNumbers.Contains(e.SerialNumberShort.Trim().ToUpperInvariant()))
                    .Select(e => new GatewayDoorWithoutLink() { DoorName = e.Name, SerialNumber = e.SerialNumberShort })
                    .ToList();
            }
            // This is set even when no link list came back, so removed doors are still reported.
            response.DoorsRemovedInEngage = removedFromEngage.Select(e => e.Name).ToList();

            return Ok(new GenericFindResponse<GatewayLinkListResponse>(response));
        }
    }
}
