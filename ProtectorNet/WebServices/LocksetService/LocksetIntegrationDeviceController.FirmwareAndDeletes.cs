/*
 * Endpoints here change or remove lockset-integration records for the signed-in admin's tenant:
 * gateway lock settings, gateway firmware, forced lockset re-syncs, and deletion of gateways,
 * locksets and doors. Vendor-facing actions share one path: load the integration config with the
 * session's TenantId, decrypt its ConfigJson when it is encrypted, get a vendor port from
 * ResolvePortAsync, then hand the port the config id and the plain JSON. Database-only actions
 * query LocksetIntegrationDevices while skipping rows that have a DeletedOn value. Deletions of
 * devices and doors set DeletedOn instead of removing rows, and the gateway and door deletions
 * then clear the panel data manager's door cache entries.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Db.LocksetIntegations;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes;
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.LocksetService;

/// <summary>
/// Handles lockset-integration–specific configuration operations,
/// including gateway settings, firmware management, lockset re-syncing,
/// and sync triggering.
/// </summary>
public partial class LocksetIntegrationDeviceController : SydeRo
{
    #region Gateway Endpoints

    /// <summary>
    /// Stores the provided lock settings in the gateway device's payload.
    /// </summary>
    [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/LockSettings/Apply")]
    public async Task<IActionResult> ApplyGatewayLockSettings(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string gwId,
        [FromBody] LocksetSettingsDto dto,
        CancellationToken ct)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The gateway is matched on integrationId and gwId with EntityType fixed to "Gateway", and
        // rows with a DeletedOn value are skipped; the first match is used.
        var device = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == integrationId &&
                        d.ExternalEntityId == gwId &&
                        d.EntityType == "Gateway" &&
                        d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        if (device is null)
            return ReturnNotFoundError(nameof(gwId), gwId);

        // Only the "lockSettings" key is replaced and other payload keys are kept, so
        // {"model":"X"} becomes {"model":"X","lockSettings":{...}}. A null, blank or unparseable
        // payload makes TryDeserializePayload return null, and the new payload then holds only
        // lockSettings.
        var existing = TryDeserializePayload(device.PayloadJson) ?? new Dictionary<string, JsonElement>();
        existing["lockSettings"] = JsonSerializer.SerializeToElement(dto);
        device.PayloadJson = JsonSerializer.Serialize(existing);
        // The device entity is tracked by this context, so assigning PayloadJson above is enough
        // for SaveChangesAsync to write it.
        await db.SaveChangesAsync(ct);

        return Ok(new { Ok = 1 });
    }

    /// <summary>
    /// Uploads a .enc2 firmware file to the gateway via the
    /// vendor gateway port. On success, returns the uploaded firmware file.
    /// </summary>
    [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/Firmware")]
    public async Task<IActionResult> UploadFirmware(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string gwId,
        IFormFile file,
        CancellationToken ct)
    {
        // A missing or zero-length upload is rejected before any session or database work.
        if (file is null || file.Length == 0)
            return BadRequest(new { Error = "No file provided." });

        // Path.GetExtension returns only the last extension, lowered here, so "FW.ENC2" passes and
        // "fw.enc2.zip" is rejected as ".zip".
        var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
        if (ext != ".enc2")
            return BadRequest(new { Error = "Only .enc2 firmware files are supported." });

        var session = await GetAdminSession();
        var db = await GetDb();

        // The lookup takes the session's TenantId with the key and id; a null result ends in a 404
        // naming integrationId.
        var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
        if (config is null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);

        // ConfigJson may be stored encrypted; the port always receives plain text, and unencrypted
        // values pass through unchanged.
        var configJson = _crypto.IsEncrypted(config.ConfigJson) ? _crypto.Decrypt(config.ConfigJson) : config.ConfigJson;

        // ResolvePortAsync picks the vendor port for integrationKey; the second tuple value is
        // discarded.
        var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);

        // The stream is disposed when the action returns, which is after the awaited upload, so
        // the port must finish reading it within UploadFirmwareAsync.
        using var stream = file.OpenReadStream();
        // Whatever the port returns becomes the 200 response body unchanged.
        return Ok(await port.UploadFirmwareAsync(stream, file.FileName, config.Id, configJson, ct));
    }

    /// <summary>
    /// Triggers an OTA firmware update to the gateway.
    /// </summary>
    [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/Firmware/{firmwareId}/Apply")]
    public async Task<IActionResult> TriggerFirmwareUpdate(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string gwId,
        [FromRoute] string firmwareId,
        CancellationToken ct)
    {
        var session = await GetAdminSession();
        var db = await GetDb();

        var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);

        if (config is null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);

        var configJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;

        var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
        // Unlike DeleteLockset, this action has no catch blocks, so a failure in the port
        // propagates out of the action instead of being mapped to a status code.
        await port.TriggerFirmwareUpdateAsync(gwId, firmwareId, config.Id, configJson, ct);
        return Ok(new { triggered = true, gatewayId = gwId, firmwareId });
    }

    /// <summary>
    /// Forces a lockset to re-sync by clearing its snapshots and
    /// starting a lockset configure job.
    /// </summary>
    [HttpPost("/api/LocksetIntegrationGateway/{gatewaySerialNumber}/ForceUpdateLockset/{locksetEntityId}")]
    public async Task<IActionResult> ForceUpdateLockset(
        [FromRoute] string gatewaySerialNumber,
        [FromRoute] string locksetEntityId,
        CancellationToken ct)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // The lockset is found by locksetEntityId alone, with no filter on config or entity type;
        // the first active device with that external id is used.
        var device = await db.LocksetIntegrationDevices
            .Where(d => d.ExternalEntityId == locksetEntityId && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        if (device is null)
            return NotFound(new { Error = "Lockset not found." });

        // All snapshots for the lockset are removed and saved before the job starts, so the
        // removal stays committed even if starting the job then throws.
        var snapshots = await db.LocksetIntegrationSnapshots
            .Where(s => s.LocksetExternalId == locksetEntityId)
            .ToListAsync(ct);
        db.LocksetIntegrationSnapshots.RemoveRange(snapshots);
        await db.SaveChangesAsync(ct);

        // The job runs under the device's own config id and the session's user name; its id is
        // returned to the caller.
        var jobId = await _configureStarter.StartConfigureLocksetAsync(
            session.TenantId, device.IntegrationConfigId, locksetEntityId,
            session.UserName, ct);

        _logger.LogInformation("ForceUpdateLockset triggered. Lockset={Id} JobId={Job}",
            locksetEntityId, jobId);

        return Ok(new { message = "Force update started.", jobId });
    }

    /// <summary>
    /// Forces every lockset in the integration of the gateway identified by
    /// <paramref name="gatewaySerialNumber"/> to re-sync, then enqueues a gateway
    /// Configure job.
    /// </summary>
    [HttpPost("/api/LocksetIntegrationGateway/{gatewaySerialNumber}/ForceUpdateAll")]
    public async Task<IActionResult> ForceUpdateAll(
        [FromRoute] string gatewaySerialNumber,
        CancellationToken ct)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Include loads IntegrationConfig so its IntegrationKey can be read when the gateway job
        // is started below.
        var gateway = await db.LocksetIntegrationDevices
            .Include(d => d.IntegrationConfig)
            .Where(d => d.ExternalEntityId == gatewaySerialNumber
                        && d.EntityType == "Gateway"
                        && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        if (gateway is null)
            return NotFound(new { Error = "Gateway not found." });

        // Locksets are selected by config id, not by parent gateway, so for a config with two
        // gateways of three locksets each, all six ids are collected.
        var locksetIds = await db.LocksetIntegrationDevices
            .Where(d => d.IntegrationConfigId == gateway.IntegrationConfigId
                        && d.EntityType == "Lockset"
                        && d.DeletedOn == null)
            .Select(d => d.ExternalEntityId)
            .ToListAsync(ct);

        // EF Core turns Contains over the id list into an IN filter; with no locksets nothing is
        // removed, but the gateway job is still started.
        var snapshots = await db.LocksetIntegrationSnapshots
            .Where(s => locksetIds.Contains(s.LocksetExternalId))
            .ToListAsync(ct);
        db.LocksetIntegrationSnapshots.RemoveRange(snapshots);
        await db.SaveChangesAsync(ct);

        // A single Configure job is started for the gateway; no per-lockset jobs are queued here.
        var jobId = await _configureStarter.StartConfigureGatewayAsync(
            session.TenantId,
            IntegrationKey.From(gateway.IntegrationConfig.IntegrationKey),
            gateway.IntegrationConfigId, gatewaySerialNumber,
            session.UserName, ct);

        _logger.LogInformation("ForceUpdateAll triggered. Gateway={Gw} Locksets={Count} JobId={Job}",
            gatewaySerialNumber, locksetIds.Count, jobId);

        return Ok(new { message = $"Force uspdate started for {locksetIds.Count} lockset(s).", jobId });
    }

    /// <summary>
    /// Removes a firmware file from the gateway.
    /// </summary>
    [HttpDelete("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/Firmware/{firmwareId}")]
    public async Task<IActionResult> DeleteFirmware(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string gwId,
        [FromRoute] string firmwareId,
        CancellationToken ct)
    {
        var session = await GetAdminSession();
        var db = await GetDb();

        var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);

        if (config is null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);

        var configJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;


        var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
        // Only firmwareId and the config are passed to the port; gwId shapes the route and is not
        // forwarded.
        await port.DeleteFirmwareAsync(firmwareId, config.Id, configJson, ct);
        return Ok(new { deleted = true, firmwareId });
    }

    /// <summary>
    /// Deletes a gateway by running DeleteGatewayRecipe through the orchestrator with a context
    /// built for that gateway, then clears cached data for its doors and the config's gateway
    /// ownership.
    /// </summary>
    [HttpDelete("api/lockset-integrations/{integrationKey}/configs/{integrationConfigId}/gateways/{gatewayExternalId}")]
    public async Task<IActionResult> DeleteGateway(
    [FromRoute] string integrationKey,
    [FromRoute] int integrationConfigId,
    [FromRoute] string gatewayExternalId,
    CancellationToken ct)
    {
        // The scope's service provider is used to build the recipe context; the scope is disposed
        // when the action returns, after the awaited orchestrator run.
        using var scope = _scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;

        var session = await GetAdminSession();
        var db = await GetDb();

        var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationConfigId, ct);
        if (config is null)
            return ReturnNotFoundError(nameof(integrationConfigId), integrationConfigId);

        var configJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;

        var key = IntegrationKey.From(integrationKey);

        // The context is filled from the config row and the decrypted JSON so the recipe has
        // tenant, customer, site, partition and external site values without reloading the config.
        var ctx = _locksetIntegrationContextFactory.CreateForGateway(sp, key, gatewayExternalId);
        ctx.TenantId = session.TenantId;
        ctx.CustomerId = config.CustomerId;
        ctx.SiteId = config.SiteId;
        ctx.PartitionId = config.PartitionId;
        ctx.ConfigJson = configJson;
        ctx.ExternalSiteId = config.ExternalSiteId;
        ctx.IntegrationConfigId = integrationConfigId;

        // Door ids are read before the recipe runs, giving the doors linked to this gateway at
        // that moment; FilterSoftDeleted leaves out doors already deleted.
        var affectedDeviceIds = await db.Set<LocksetIntegrationDoor>()
            .FilterSoftDeleted()
            .Where(d => d.IntegrationConfigId == integrationConfigId
                     && d.ParentExternalDeviceId == gatewayExternalId)
            .Select(d => d.ExternalDeviceId)
            .ToListAsync(ct);

        var recipe = new DeleteGatewayRecipe();
        // StartAsync is awaited, so if it throws, neither cache below is invalidated.
        await _orchestrator.StartAsync(recipe, ctx, ct: ct, true);

        // Each door found earlier has its cached panel data invalidated for this tenant.
        foreach (var deviceId in affectedDeviceIds)
            _panelDataManager.InvalidateLocksetIntegrationDoor(session.TenantId, deviceId);

        // The ownership cache is cleared for the whole integration config, not just this gateway.
        _gatewayOwnership.Invalidate(session.TenantId, integrationConfigId);

        return Ok(new
        {
            Message = $"Gateway '{gatewayExternalId}' successfully deleted.",
            GatewayExternalId = gatewayExternalId,
            IntegrationConfigId = integrationConfigId
        });

    }

    #endregion

    #region Lockset Endpoints

    [HttpDelete("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateway/{externalGatewayId}/Locksets/{lockId}")]
    public async Task<IActionResult> DeleteLockset(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string externalGatewayId,
        [FromRoute] string lockId,
        CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
        if (config is null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);

        var configJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;

        // A whitespace-only lockId gives 400, but only after the config lookup, so an unknown
        // config still answers 404 first.
        if (string.IsNullOrWhiteSpace(lockId))
            return BadRequest("lockId is required.");

        var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);

        try
        {
            // The vendor delete runs first; if it throws, the catch blocks below skip the database
            // update entirely.
            await port.DeleteLocksetAsync(externalGatewayId, lockId, config.Id, configJson, ct);

            // A missing local row is not an error: the action still returns 200 with Deleted true
            // after the vendor delete succeeds.
            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d => d.IntegrationConfigId == config.Id && d.ExternalEntityId == lockId && d.DeletedOn == null, ct);

            if (device is not null)
            {
                // The row is soft-deleted and marked "VendorDeleted"; DateTime.UtcNow is read
                // twice, so DeletedOn and UpdatedAt can differ slightly.
                device.DeletedOn = DateTime.UtcNow;
                device.Status = "VendorDeleted";
                device.UpdatedAt = DateTime.UtcNow;
            }

            await db.SaveChangesAsync(ct);

            return Ok(new { IntegrationKey = integrationKey, ExternalGatewayId = externalGatewayId, ExternalLocksetId = lockId, Deleted = true });
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // 499 is returned only when the request's own token was cancelled; other cancellations
            // fall through the filter.
            return StatusCode(499);
        }
        catch (NotSupportedException ex)
        {
            // NotSupportedException from the port is reported as 400 with its message.
            return BadRequest(new { error = ex.Message });
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException is reported as 422 with its message.
            return StatusCode(422, new { error = ex.Message });
        }
        catch (HttpRequestException ex)
        {
            // Transport failures reaching the vendor gateway map to 502.
            return StatusCode(502, new { message = "Gateway unreachable.", detail = ex.Message });
        }
        catch (TaskCanceledException ex)
        {
            // TaskCanceledException derives from OperationCanceledException, so it lands here only
            // when ct is not cancelled, such as an HTTP client timeout, giving 504.
            return StatusCode(504, new { message = "Gateway timeout.", detail = ex.Message });
        }
    }

    #endregion

    #region Door Endpoints

    [HttpDelete("/api/LocksetIntegration/{integrationKey}/{integrationId}/Doors/{doorId}")]
    public async Task<IActionResult> DeleteDoor(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] int doorId,
        CancellationToken ct = default)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();


        // FilterSoftDeleted makes an already-deleted door answer 404.
        var door = await db.Doors
               .FilterSoftDeleted()
               .Where(d => d.Id == doorId)
               .FirstOrDefaultAsync(ct);

        if (door is null)
            return NotFound(new { Error = "Door not found." });

        // Only the first open link, one whose UnlinkedAt is null, is closed; the door itself is
        // deleted below whether or not a link exists.
        var deviceLink = await db.LocksetIntegrationDeviceLinks
            .Where(l => l.LocalEntityType == "Door"
                     && l.LocalEntityId == doorId
                     && l.UnlinkedAt == null)
            .FirstOrDefaultAsync(ct);

        if (deviceLink is not null)
        {
            deviceLink.UnlinkedAt = DateTime.UtcNow;

            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d => d.Id == deviceLink.IntegrationDeviceId, ct);

            if (device is not null)
            {
                // The linked device is soft-deleted only when its vendor sync status is
                // PendingDelete; otherwise it stays as an active, reusable device.
                if (device.VendorSyncStatus == VendorSyncStatus.PendingDelete)
                    device.DeletedOn = _timeProvider.Now();

                // Always free the device regardless of sync status
                device.Status = "Active";
            }
        }

        // Link, device and door changes are written together by this single SaveChangesAsync.
        door.DeletedOn = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);

        // Only LocksetIntegrationDoor instances have a panel cache entry to clear; other door
        // types skip this step.
        if (door is LocksetIntegrationDoor lid)
            _panelDataManager.InvalidateLocksetIntegrationDoor(session.TenantId, lid.ExternalDeviceId);

        return Ok(new { DoorId = doorId, Deleted = true });
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Reads the "lockSettings" entry back into a DTO; it returns null for a blank payload, invalid
    /// JSON, a missing key or any deserialization exception, since the catch swallows every
    /// exception.
    /// </summary>
    private static LocksetSettingsDto TryDeserializeSettings(string payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson)) return null;
        try
        {
            var wrapper = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(payloadJson);
            if (wrapper is null || !wrapper.TryGetValue("lockSettings", out var settingsEl))
                return null;
            return JsonSerializer.Deserialize<LocksetSettingsDto>(settingsEl.GetRawText());
        }
        catch { return null; }
    }

    /// <summary>
    /// Returns null for a blank payload, and the catch also yields null when the JSON is invalid or
    /// its root is not an object, such as an array; a literal "null" payload also gives null.
    /// </summary>
    private static Dictionary<string, JsonElement> TryDeserializePayload(string payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson)) return null;
        try { return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(payloadJson); }
        catch { return null; }
    }


    #endregion
}
