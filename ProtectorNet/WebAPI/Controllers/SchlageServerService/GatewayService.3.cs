/*
 * Pushes configuration to Schlage Engage locks over the gateway RPC link. ConfigureGateway sends
 * one config body to every lock linked to a gateway, while ConfigureEdgeDevice targets a single
 * lock: it first copies changed forced-open, held-open and relock settings into the database and
 * stamps the body with the site's local clock time. Both methods find the gateway by long serial
 * number and return not-found if the RPC link is absent. After sending, each awaits WaitRequest
 * for one audit type on that gateway before reporting success.
 */
using System.Net.Mail;
using Microsoft.AspNetCore.Authorization;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.AccessRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.ConfigurationRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.DateHelpers;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    public partial class GatewayService : SydeRo
    {
        public async Task<IActionResult> ConfigureGateway(string serialNumber, EngageConfigBody configBody, CancellationToken ct = default)
        {    
                var tenant = await GetTenant();
                var db = await GetDb();
                var gateway = await db.SchlageGateways
                        .Include(e => e.LinkedLocks)
                        .Where(e => e.SerialNumberLong == serialNumber)
                        .FirstOrDefaultAsync(ct);

                if (gateway is null)
                {
                    return ReturnNotFoundError(nameof(serialNumber), serialNumber);
                }
                if (_engageLink.Gateway is null)
                {
                    return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");
                }

                // The per-lock config calls run concurrently, and Task.WhenAll rethrows if any of
                // them fails, so WaitRequest is then never reached. A gateway with no linked locks
                // finishes this step at once and still goes on to wait.
                await Task.WhenAll(gateway.LinkedLocks.Select(async item =>
                {
                    // Each call uses the lock's own stored GatewaySerialNumber rather than the
                    // serialNumber argument.
                    await _engageLink.Gateway.ConfigEdgeDevice(tenant.Id, item.GatewaySerialNumber, item.LinkId, configBody);
                }));

                // Awaits the APP_INSTALLED audit type before answering.
                await _engageLink.Gateway.WaitRequest(EngageAuditType.APP_INSTALLED.ToString(), gateway.SerialNumberLong);
                return Ok(new GenericFindResponse<string>("Successfully Configured Gateway"));
 
        }
        public async Task<IActionResult> ConfigureEdgeDevice(string gatewayRef, string linkId, EngageConfigBody configBody, CancellationToken ct = default)
        {
                var tenant = await GetTenant();
                var db = await GetDb();
                var session = await GetAdminSession();
                // Set when any stored lock setting differs from the request; SaveChangesAsync runs
                // only when it is set.
                var enableDisabledLockFunctions = false;

                var gateway = await db.SchlageGateways
                        .Include(e => e.LinkedLocks)
                        .Where(e => e.SerialNumberLong == gatewayRef)
                        .FirstOrDefaultAsync(ct);

                if (gateway is null)
                {
                    return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
                }
                if (_engageLink.Gateway is null)
                {
                    return ReturnNotFoundError(nameof(_engageLink.Gateway), "RPC Connection Not made");
                }

                var existingDevice = await db.SchlageDevices
                        .FilterSoftDeleted()
                        .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                        .FirstOrDefaultAsync(ct);

                // Locks outside the admin's DeviceEdit scope are filtered out, so they get the
                // same not-found answer as a missing link id.
                var existingLock = await db.SchlageLocks
                        .FilterDevicesByPermission(session, Permissions.DeviceEdit)
                        .Select(e => (SchlageLock)e)
                        .FilterSoftDeleted()
                        .Where(e => e.GatewaySerialNumber == gatewayRef && e.LinkId == linkId)
                        .FirstOrDefaultAsync(ct);

                if (existingDevice == null || existingLock == null)
                {
                    return ReturnNotFoundError(nameof(linkId), linkId);
                }

                // The connection check comes before any entity is changed, so a disconnected lock
                // leaves the database untouched.
                if(await _engageLink.Gateway.GatewaySessionEdgeDeviceConnectionStatus(gatewayRef,linkId) == false)
                {
                    return ReturnNotFoundError(nameof(linkId), "Device Currently Not Connected");
                }

                // A null setting in the body means "leave as is" and is never written.
                if (configBody.DisableForcedOpen != null && configBody.DisableForcedOpen != existingLock.DisableForcedOpen)
                {
                    existingLock.DisableForcedOpen = configBody.DisableForcedOpen;
                    enableDisabledLockFunctions = true;
                }

                if (configBody.DisableHeldOpen != null && configBody.DisableHeldOpen != existingLock.DisableHeldOpen)
                {
                    existingLock.DisableHeldOpen = configBody.DisableHeldOpen;
                    enableDisabledLockFunctions = true;
                }

                // RelockTime is scaled by 1000 to compare with UnlockTime, so a RelockTime of 5
                // matches a stored 5000 and otherwise stores 5000.
                if (configBody.RelockTime != null && configBody.RelockTime * 1000 != existingLock.UnlockTime)
                {
                    existingLock.UnlockTime = (int)configBody.RelockTime * 1000;
                    enableDisabledLockFunctions = true;
                }
                
                // The lock edits are only tracked at this point, so returning not-found for a
                // missing site discards them.
                var site = await db.Sites
                        .FilterSoftDeleted()
                        .Where(e => e.Id == gateway.SiteId)
                        .FirstOrDefaultAsync(ct);

                if (site is null)
                {
                    return ReturnNotFoundError(nameof(gateway.SiteId), gateway.SiteId.ToString());
                }

                // ClockTime is the site's local wall time, not UTC.
                var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                var localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, siteTimeZone);

                // Builds a 14-digit string from the year followed by zero-padded month, day, hour,
                // minute and second, so a month of 3 becomes "03".
                var IsoFormattedTime = localTime.Year.ToString() + localTime.Month.ToString().PadLeft(2, '0') + localTime.Day.ToString().PadLeft(2, '0');
                IsoFormattedTime += localTime.Hour.ToString().PadLeft(2, '0') + localTime.Minute.ToString().PadLeft(2, '0') + localTime.Second.ToString().PadLeft(2, '0');
                configBody.ClockTime = IsoFormattedTime;

                if (enableDisabledLockFunctions)
                {
                    // The save runs before the send, so the new settings stay persisted even if
                    // ConfigEdgeDevice throws.
                    await db.SaveChangesAsync();
                }

                await _engageLink.Gateway.ConfigEdgeDevice(tenant.Id, gatewayRef, linkId, configBody);

                // Awaits the REBOOT audit type for the gateway before answering.
                await _engageLink.Gateway.WaitRequest(EngageAuditType.REBOOT.ToString(), gateway.SerialNumberLong);
                return Ok(new GenericFindResponse<string>("Successfully Configured Lock"));
        
        }
    }
}
