/*
 * Scans a lock gateway over its RPC link and returns only the scanned locks that match a device
 * registered at that gateway's site. Each kept entry also carries the name and gateway name of any
 * existing lock with the same serial number. The gateway must be visible through the session's
 * permission filter, and the RPC link must be up, or a not-found error is returned. Every scan
 * entry runs its lookups in turn on one database context, which is disposed when the request ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Db;
using ProtectorNet.ACE.Abstract;
using IActionResult = Microsoft.AspNetCore.Mvc.IActionResult;
using System.Net.Http;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebServices;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.WebAPI.Attributes;
using ProtectorNet.NCE;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using Microsoft.AspNetCore.Http;


using Microsoft.EntityFrameworkCore;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;


namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class SchlageGatewayService : SydeRo
    {


        [HttpGet("/api/Schlage/Gateway/Scan/{gatewayRef}")]
        public async Task<IActionResult> ScanGateway([FromRoute] string gatewayRef, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();

            var session = await GetAdminSession();
            // Soft-deleted gateways are excluded first, then the rest are filtered by the combined
            // LockControl and View flags before matching the route value on SerialNumberLong, so
            // an unknown gateway and a gateway without permission both yield null.
            var gateway = await PermissionQueryableHelpers.FilterActorByPermission(db.SchlageGateways.FilterSoftDeleted(), session, Permissions.View_Panels)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();

            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // The link is checked before scanning because ScanList is called on this Gateway
            // reference.
            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            var gatewayScanObj = await _engageLink.Gateway.ScanList(tenant.Id, gatewayRef);

            ScanGatewayResponse newResponse = new ScanGatewayResponse();
            newResponse.GatewayScanList = new List<ScanGatewayResponseBody>();
            // A null scan result or a null list falls back to an empty list, so the response holds
            // an empty list instead of failing.
            foreach (var item in gatewayScanObj?.GatewayScanList ?? new List<ScanGatewayResponseBody>())
            {
                // Only the scanned serial is upper-cased here, so a scanned "ab12" matches a
                // stored "AB12" only when that device belongs to the gateway's site.
                var device = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == item.MainSerialNumber.ToUpper()
                 && e.SiteReference == gateway.SiteReference).FirstOrDefaultAsync();
                if (device != null)
                {
                    // This lookup upper-cases both sides and is not limited to the site, taking
                    // the first matching lock.
                    var existingLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.SerialNumberShort.ToUpper() == item.MainSerialNumber.ToUpper()).Select(e => new
                    {
                        Name = e.Name,
                        GatewayName = e.GatewayName
                    })
                     .FirstOrDefaultAsync(ct);

                    // When no lock matches, both fields are set to null and the entry is still
                    // kept.
                    item.OldDoorName = existingLock?.Name;
                    item.OldDoorGatewayName = existingLock?.GatewayName;
                    newResponse.GatewayScanList.Add(item);
                }
            }

            return Ok(new GenericFindResponse<ScanGatewayResponse>(newResponse));
        }

    }
}
