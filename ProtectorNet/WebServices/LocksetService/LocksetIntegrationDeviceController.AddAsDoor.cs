/*
 * Registers an external lockset as a door for the caller's tenant. It first loads the tenant's
 * integration config and rejects the request when the licence counts have already reached their
 * limits. It then reuses a stored device record for the lockset, or builds a new one from the
 * lockset list that the gateway returns. All writes share one database transaction: the device is
 * inserted if new, a door is created, an inside reader is added when the door lacks one, and the
 * device is linked to the door. Gateway call failures before the transaction map to 502 or 504,
 * and any failure inside the transaction rolls back every write and returns 500.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController : SydeRo
    {
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateway/{externalGatewayId}/Locks/{externalLocksetId}/AddDoor")]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> AddAsADoor2(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId,
            [FromRoute] string externalLocksetId,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The lookup is scoped by the session's tenant, so a config belonging to another
            // tenant yields the same not-found response as a missing one.
            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config is null)
                return ReturnNotFoundError("integrationId", integrationId)!;

            // The stored JSON may be encrypted or plain, and only the plain form is handed to the
            // gateway port below.
            string connectionJsonDecrypted = _crypto.IsEncrypted(config.ConfigJson) ? _crypto.Decrypt(config.ConfigJson) : config.ConfigJson;

            var customer = await db.Customers.SingleOrDefaultAsync(e => e.Id == session.CustomerId);
            var licensedLocksets = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);
            var connectedLocksets = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Locksets);
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);

            // The comparisons use >=, so reaching the limit already blocks one more; with 10
            // counted and 10 supported, the max-doors error is returned.
            if (licensedLocksets >= license.NumberOfDoorsSupported)
                return await ReturnValidationError(license, new ValidationResult(string.Format(ProtectorNet.Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)));
            if (connectedLocksets >= license.NumberOfLocksets)
                return await ReturnValidationError(license, new ValidationResult(string.Format(ProtectorNet.Lang.Validation.LicenseMaxLocksets, license.NumberOfLocksets)));

            // On the boolean key, descending order puts a record whose parent is the requested
            // gateway first, and the lowest Id breaks ties. A live record under a different
            // gateway is still reused when no match exists.
            var device = await db.LocksetIntegrationDevices.Where(c =>
                c.DeletedOn == default &&
                c.IntegrationConfigId == config.Id &&
                c.EntityType == "Lockset" &&
                c.ExternalEntityId == externalLocksetId)
            .OrderByDescending(c => c.ParentExternalEntityId == externalGatewayId)
            .ThenBy(c => c.Id)
            .FirstOrDefaultAsync(ct);

            if (device is null)
            {
                // The gateway is only contacted when no stored device exists.
                var (port, oem) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                IReadOnlyList<ExternalLocksetDto> locksetsOnAPI;
                try
                {
                    locksetsOnAPI = await port.ListGatewayLocksetsAsync(externalGatewayId, config.Id, connectionJsonDecrypted, ct);
                }
                catch (HttpRequestException ex)
                {
                    return StatusCode(StatusCodes.Status502BadGateway, new { message = "Gateway unreachable.", detail = ex.Message });
                }
                catch (TaskCanceledException ex)
                {
                    // Cancellation through ct also surfaces here, so it is reported as a gateway
                    // timeout.
                    return StatusCode(StatusCodes.Status504GatewayTimeout, new { message = "Gateway timeout.", detail = ex.Message });
                }
                // String == is an ordinal, case-sensitive match on the external id.
                var locksetOnAPI = locksetsOnAPI.FirstOrDefault(g => g.ExternalId == externalLocksetId);
                if (locksetOnAPI is null) return NotFound("Integration device not found");
                var now = _timeProvider.Now();
                // The new entity is not tracked yet and keeps Id 0, which is how the check inside
                // the transaction tells new devices from stored ones.
                device = new LocksetIntegrationDevice
                {
                    IntegrationConfigId = config.Id,
                    EntityType = "Lockset",
                    ExternalEntityId = locksetOnAPI.ExternalId,
                    ParentExternalEntityId = externalGatewayId,
                    Status = "Active",
                    LastSeenAt = now,
                    DisplayName = locksetOnAPI.Name,
                    CreatedAt = now,
                    UpdatedAt = now
                };
            }

            await using var tx = await db.Database.BeginTransactionAsync(ct);

            try
            {
                if (device.Id == 0)
                {
                    db.LocksetIntegrationDevices.Add(device);
                    // Saving here assigns device.Id before the door and link need it.
                    await db.SaveChangesAsync(ct);
                }

                // This may be null when no installed gateway has this id, and null is passed on
                // unchanged.
                var gateway = await db.LocksetIntegrationGateways.FilterSoftDeleted()
                    .FirstOrDefaultAsync(c => c.ExternalDeviceId == externalGatewayId && c.Installed == true, ct);

                var door = await _coreDoorRepository.CreateForIntegrationAsync(db, session.TenantId, config.Id, device, gateway, ct);
                await db.SaveChangesAsync(ct);

                // Create the inside reader if missing
                if (door.InsideReaderId == null && door.InsideReader == null)
                {
                    // The reader copies the door's customer, panel and name.
                    var reader = new Reader
                    {
                        CustomerId = door.CustomerId,
                        ParentPanelId = door.ParentPanelId,
                        Name = door.Name,
                    };
                    db.Readers.Add(reader);
                    // The first save gives the reader its key, and the second persists the door's
                    // reference so InsideReaderId is filled for the response.
                    await db.SaveChangesAsync(ct);
                    door.InsideReader = reader;
                    await db.SaveChangesAsync(ct);
                }

                // The link is written before commit, so the device, door, reader and link are
                // stored together or not at all.
                await _entityLinkRepository.UpsertDoorLinkAsync(db, device, door.Id, ct);
                await db.SaveChangesAsync(ct);

                await tx.CommitAsync(ct);

                return Ok(new { DoorId = door.Id, IntegrationDeviceId = device.Id, ReaderId = door.InsideReaderId });
            }
            catch (Exception ex)
            {
                // The rollback also discards a device inserted in this request, and the exception
                // message is returned to the caller.
                await tx.RollbackAsync(ct);
                return Problem(ex.Message, statusCode: 500, title: "Door sync failed (rolled back)");
            }
        }
    }
}
