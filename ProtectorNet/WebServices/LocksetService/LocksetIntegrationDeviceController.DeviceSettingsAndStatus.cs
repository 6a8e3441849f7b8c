/*
 * Serves gateway and lockset read endpoints, plus a few provider actions: time zone lookup, lock
 * clock sync, firmware listing and store status, settings reads, online status and lockset
 * acceptance. Provider-backed calls follow one path: load the tenant's integration config, decrypt
 * its ConfigJson when encrypted, resolve a port with ResolvePortAsync, then call the port. Several
 * endpoints return a default body instead of an error when the provider fails. Examples are "UTC",
 * Synced = false and isOnline = false. Status endpoints read snapshots from the shared status
 * store first; settings come from the PayloadJson stored on integration devices.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController : SydeRo
    {
        /// <summary>
        /// Reads the gateway's time zone from the provider and falls back to "UTC" when the gateway
        /// is not returned or the call throws. DisplayName repeats TimeZoneId.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/Timezone")]
        public async Task<IActionResult> GetGatewayTimezone(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId,
            CancellationToken ct = default)
        {
            var db = await GetDb();
            try
            {
                HCCustomSession session = await GetAdminSession();
                var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
                if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);
                var configJson = _crypto.IsEncrypted(config.ConfigJson)
                    ? _crypto.Decrypt(config.ConfigJson)
                    : config.ConfigJson;
                var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                try
                {
                    var gw = await resolveResult.port.GatewayByIdAsync(externalGatewayId, config.ExternalSiteId, config.Id, configJson, ct);
                    return Ok(new { TimeZoneId = gw?.TimeZoneId ?? "UTC", DisplayName = gw?.TimeZoneId ?? "UTC" });
                }
                catch (Exception ex)
                {
                    // The message alone is logged at Error level and the full exception only at
                    // Debug level.
                    _logger.LogError("GetGateway Time zone failed: {Reason}. GatewayId={GwId}", ex.Message, externalGatewayId);
                    _logger.LogDebug(ex, "GetGateway Time zone failed detail. GatewayId={GwId}", externalGatewayId);
                    return Ok(new { TimeZoneId = "UTC", DisplayName = "UTC" });
                }
            }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>
        /// Asks the provider to set the lock's clock. A failure is logged and returned as 200 with
        /// Synced = false rather than as an error status.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Locksets/{lockId}/SetDateTime")]
        public async Task<IActionResult> SetLockDateTime(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string lockId,
            CancellationToken ct)
        {
            var db = await GetDb();
            try
            {
                HCCustomSession session = await GetAdminSession();
                var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
                if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);
                var configJson = _crypto.IsEncrypted(config.ConfigJson)
                    ? _crypto.Decrypt(config.ConfigJson)
                    : config.ConfigJson;
                var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                try
                {
                    await resolveResult.port.SetLockDateTimeAsync(lockId, config.Id, configJson, ct);
                    return Ok(new { LockId = lockId, Synced = true });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Set lock date time failed. LockId={LockId}", lockId);
                    return Ok(new { LockId = lockId, Synced = false });
                }
            }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>
        /// Lists firmware files from the provider for this config. Exceptions from the port are not
        /// caught here.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/Firmware")]
        public async Task<IActionResult> ListFirmwares(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string gwId,
            CancellationToken ct)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);
            var configJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;
            var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
            var files = await resolveResult.port.ListFirmwaresAsync(config.Id, configJson, ct);
            return Ok(new { files });
        }

        /// <summary>
        /// Returns 404 when no non-deleted Gateway row has this external id. Otherwise the whole
        /// PayloadJson is deserialized as settings, or empty settings are returned when the payload
        /// is null.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{key}/{id}/Gateways/{gwId}/Settings")]
        public async Task<IActionResult> GetGatewaySettings(
            [FromRoute] string key,
            [FromRoute] int id,
            [FromRoute] string gwId,
            CancellationToken ct)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                var device = await db.LocksetIntegrationDevices
                    .Where(d => d.ExternalEntityId == gwId && d.EntityType == "Gateway" && d.DeletedOn == null)
                    .FirstOrDefaultAsync(ct);
                if (device == null) return NotFound();
                var settings = device.PayloadJson != null
                    ? System.Text.Json.JsonSerializer.Deserialize<LocksetSettingsDto>(device.PayloadJson)
                    : new LocksetSettingsDto();
                return Ok(settings);
            }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>
        /// Unlike the gateway settings lookup, a missing gateway gives 200 with empty settings. A
        /// payload TryDeserializeSettings cannot read gives the same result.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/LockSettings")]
        public async Task<IActionResult> GetGatewayLockSettings(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string gwId,
            CancellationToken ct)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                var device = await db.LocksetIntegrationDevices
                    .Where(d => d.IntegrationConfigId == integrationId && d.ExternalEntityId == gwId && d.EntityType == "Gateway" && d.DeletedOn == null)
                    .FirstOrDefaultAsync(ct);
                if (device == null) return Ok(new LocksetSettingsDto());
                return Ok(TryDeserializeSettings(device.PayloadJson) ?? new LocksetSettingsDto());
            }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>
        /// Settings resolve in order: the lockset's own payload, then its parent gateway's payload,
        /// then empty defaults. For example, a lockset with no stored settings under a gateway that
        /// has them returns the gateway's settings.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Locksets/{lockId}/Settings")]
        public async Task<IActionResult> GetLocksetSettings(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string lockId,
            CancellationToken ct)
        {
            var db = await GetDb();
            try
            {
                var lockset = await db.LocksetIntegrationDevices
                    .Where(d => d.IntegrationConfigId == integrationId && d.ExternalEntityId == lockId && d.EntityType == "Lockset" && d.DeletedOn == null)
                    .FirstOrDefaultAsync(ct);
                if (lockset == null) return Ok(new LocksetSettingsDto());

                var settings = ReadSettingsFromPayload(lockset.PayloadJson);
                if (settings == null)
                {
                    // The parent is looked up by the lockset's ParentExternalEntityId within the
                    // same config; a missing parent yields a null payload and so the defaults.
                    var gateway = await db.LocksetIntegrationDevices
                        .Where(d => d.IntegrationConfigId == integrationId && d.ExternalEntityId == lockset.ParentExternalEntityId && d.EntityType == "Gateway" && d.DeletedOn == null)
                        .FirstOrDefaultAsync(ct);
                    settings = ReadSettingsFromPayload(gateway?.PayloadJson) ?? new LocksetSettingsDto();
                }

                return Ok(settings);
            }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>
        /// Returns a lock's status from the cached snapshot when one exists. Otherwise it asks the
        /// provider live, and answers isOnline = false if that call throws.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Locksets/{lockId}/Status")]
        public async Task<IActionResult> GetLocksetStatus(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string lockId,
            CancellationToken ct)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // The store is optional here; when it is not registered the cache step is skipped and
            // the provider is asked directly.
            var store = HttpContext.RequestServices.GetService(typeof(LocksetIntegrationStatusStore)) as LocksetIntegrationStatusStore;

            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            var configJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            var locksetDevice = await db.LocksetIntegrationDevices
                .Where(d => d.IntegrationConfigId == integrationId && d.ExternalEntityId == lockId && d.EntityType == "Lockset" && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);
            if (locksetDevice == null) return NotFound();

            // Snapshots are keyed by gateway, so the lock's parent gateway id is needed; a lockset
            // with no parent looks under "".
            var gwId = locksetDevice.ParentExternalEntityId ?? "";
            if (store != null)
            {
                // LockId must match exactly, and any hit is returned with fromCache = true without
                // contacting the provider.
                var snap = store.GetLocks(session.TenantId, IntegrationKey.From(integrationKey), gwId)
                    .FirstOrDefault(l => l.LockId == lockId);
                if (snap != null)
                {
                    return Ok(new
                    {
                        isOnline = snap.IsOnline,
                        voltage = snap.Voltage,
                        batteryStatus = snap.BatteryStatus,
                        summary = snap.Summary,
                        lastSeenAt = snap.LastSeenAt,
                        CurrentTime = snap.LockTime,
                        fromCache = true
                    });
                }
            }

            // Port resolution sits inside the try, so a failure to resolve also ends in the
            // offline fallback below.
            try
            {
                var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                var status = await resolveResult.port.GetLockStatusAsync(
                    session.TenantId, config.Id, lockId, configJson, ct);
                return Ok(status);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Get lock status failed. LockId={LockId}", lockId);
                return Ok(new { isOnline = false, fromCache = false });
            }
        }

        /// <summary>
        /// Returns the cached gateway snapshot. When the snapshot is missing or offline, it also
        /// fires a status request that cannot be cancelled by the client; any failure of that
        /// request is logged at Debug only.
        /// </summary>
        [HttpGet("/api/LocksetIntegrationGateway/{integrationKey}/{integrationConfigId}/{externalGatewayId}/Status")]
        public async Task<IActionResult> GetGatewayStatus(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationConfigId,
            [FromRoute] string externalGatewayId, CancellationToken ct)
        {
            var session = await GetAdminSession();
            var key = IntegrationKey.From(integrationKey);

            var snap = _locksetIntegrationStatusStore.GetGateway(session.TenantId, key, externalGatewayId);
            if (snap == null || !snap.IsOnline)
            {
                try { await _sessionManager.RequestGatewayStatusAsync(session.TenantId, integrationConfigId, externalGatewayId, CancellationToken.None); }
                catch (Exception ex) { _logger.LogDebug(ex, "Gateway status request failed. Gateway={Gw} ConfigId={Cfg}", externalGatewayId, integrationConfigId); }
            }

            // The snapshot read before the request is returned, so a refreshed state appears only
            // on a later call; with no snapshot, isOnline, lastSeenAt and summary are null.
            return Ok(new { externalGatewayId, isOnline = snap?.IsOnline, lastSeenAt = snap?.LastSeenAt, summary = snap?.Summary, });
        }

        /// <summary>
        /// Reads only the status store and never contacts the provider; with no snapshot it returns
        /// isOnline = false and fromCache = false.
        /// </summary>
        [HttpGet("/api/LocksetIntegrationGateway/{integrationKey}/{integrationConfigId}/{externalGatewayId}/Locksets/{locksetId}/Status")]
        public async Task<IActionResult> GetLocksetStatus(
            [FromRoute] string integrationKey, [FromRoute] int integrationConfigId,
            [FromRoute] string externalGatewayId, [FromRoute] string locksetId, CancellationToken ct)
        {
            var session = await GetAdminSession();
            var key = IntegrationKey.From(integrationKey);

            // Ids are trimmed and upper-cased before the lookup, so " gw-1 " and "GW-1" find the
            // same snapshot.
            var normGw = externalGatewayId.Trim().ToUpperInvariant();
            var normLock = locksetId.Trim().ToUpperInvariant();
            var snap = _locksetIntegrationStatusStore.GetLock(session.TenantId, key, normGw, normLock);

            if (snap == null)
                return Ok(new { locksetId, isOnline = false, fromCache = false });
            else
                return Ok(new { locksetId, isOnline = snap.IsOnline, batteryStatus = snap.BatteryStatus, voltage = snap.Voltage, summary = snap.Summary, lastSeenAt = snap.LastSeenAt, fromCache = true });
        }

        /// <summary>
        /// Passes the provider's firmware store status for the gateway straight through as the
        /// response body.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/Firmware/Status")]
        public async Task<IActionResult> GetFirmwareStoreStatus(
            [FromRoute] string integrationKey, [FromRoute] int integrationId,
            [FromRoute] string gwId, CancellationToken ct)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            var configJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
            return Ok(await resolveResult.port.GetFirmwareStoreStatusAsync(gwId, config.Id, configJson, ct));
        }

        /// <summary>
        /// Asks the provider to accept a lockset on the gateway, using the same exception-to-status
        /// mapping as the join mode endpoints.
        /// </summary>
        [HttpPut("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateway/{externalGatewayId}/Locksets/{lockId}/Accept")]
        public async Task<IActionResult> AcceptLockset(
            [FromRoute] string integrationKey, [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId, [FromRoute] string lockId, CancellationToken ct = default)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                    
                var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
                if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

                var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                                        ? _crypto.Decrypt(config.ConfigJson)
                                        : config.ConfigJson;

                // The lockId check runs after the config load and decryption, so an unknown config
                // is reported before an empty or blank lockId.
                if (string.IsNullOrWhiteSpace(lockId))
                    return BadRequest("lockId is required.");

                var resolveResult = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
                var gatewayPort = resolveResult.port;

                // As in the join mode handlers, caller cancellation is matched first as 499, and a
                // TaskCanceledException with the token still live becomes 504.
                try
                {
                    await gatewayPort.AcceptGatewayLocksetAsync(externalGatewayId, lockId, config.Id, localConfigJson, ct);
                    return Ok(new { IntegrationKey = integrationKey, ExternalGatewayId = externalGatewayId, ExternalLocksetId = lockId, Accepted = true });
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { return StatusCode(499); }
                catch (NotSupportedException ex) { return BadRequest(new { message = ex.Message }); }
                catch (InvalidOperationException ex) { return StatusCode(422, new { message = ex.Message }); }
                catch (HttpRequestException ex) { return StatusCode(502, new { message = "Gateway unreachable.", detail = ex.Message }); }
                catch (TaskCanceledException ex) { return StatusCode(504, new { message = "Gateway timeout.", detail = ex.Message }); }
            }
            finally { if (db != null) db.Dispose(); }
        }
    }
}
