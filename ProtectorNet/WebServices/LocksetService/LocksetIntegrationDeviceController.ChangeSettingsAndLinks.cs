/*
 * Handles admin write requests for a lock integration: setting a gateway's time zone, storing
 * gateway and lockset settings, adopting a gateway as a local panel, switching a gateway's join
 * mode and unlinking a lockset from its door. Most actions first load the integration config for
 * the session's tenant. They decrypt its ConfigJson when it is encrypted, then resolve a provider
 * port through ResolvePortAsync and call the provider with the config id and the plain JSON. Local
 * state sits in the integration device, device link, panel, door and job tables, and each action
 * commits through SaveChangesAsync on a context it disposes when it returns. Per-lockset work is
 * written as a job with one item per lockset, and the job id is queued only after those rows are
 * saved.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationWorker.Hosting;
using ProtectorNet.WebAPI.Common;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IntegrationOperationMode = ProtectorNet.Lockset.Abstract.Gateways.GatewayProgrammingMode;

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController : SydeRo
    {
        /// <summary>
        /// Sets the gateway's time zone through the provider, copies it to the config's site, and
        /// queues one Timezone update item for each lockset under that gateway. The response
        /// reports whether the gateway call worked and which job was created, if any.
        /// </summary>
        [HttpPut("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/Timezone")]
        public async Task<IActionResult> SetGatewayTimezone(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId,
            [FromBody] SetTimezoneRequest req,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            // Decryption is conditional, so both encrypted and plain stored configs reach the
            // provider as plain JSON.
            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;
            var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
            bool gatewayUpdated = false;
            // A failed provider call is logged and not rethrown, so the site and lockset steps
            // below still run and the response carries GatewayUpdated = false.
            try
            {
                await port.SetGatewayDateTimeAsync(externalGatewayId, req.TimeZoneId, config.Id, localConfigJson, ct);
                gatewayUpdated = true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Gateway timezone set failed. GwId={Gw}", externalGatewayId);
                gatewayUpdated = false;
            }
            // The site keeps the new time zone even when the gateway call failed; a missing site
            // is skipped without an error.
            var site = await db.Sites.FirstOrDefaultAsync(s => s.Id == config.SiteId, ct);
            if (site != null) site.TimeZone = req.TimeZoneId;

            // Only non-deleted Lockset rows whose parent is this gateway are picked up; Gateway
            // rows and locksets under other gateways are left out.
            var locksets = await db.LocksetIntegrationDevices
                .Where(d => d.IntegrationConfigId == config.Id
                         && d.ParentExternalEntityId == externalGatewayId
                         && d.EntityType == "Lockset"
                         && d.DeletedOn == null)
                .ToListAsync(ct);

            int? createdJobId = null;
            // With no matching locksets no job is created, and JobId stays null in the response.
            if (locksets.Any())
            {
                var job = new Db.LocksetIntegrationJob
                {
                    IntegrationConfigId = config.Id,
                    GatewayExternalId = externalGatewayId,
                    Status = "Pending",
                    TriggeredAt = DateTime.UtcNow,
                    CreatedBy = session.UserName,
                    CreatedAt = DateTime.UtcNow,
                };
                db.LocksetIntegrationJobs.Add(job);
                // Saving here lets the database assign job.Id, which every item below needs as its
                // LocksetJobId. This save also commits the site's time zone change.
                await db.SaveChangesAsync(ct);

                // One item per lockset, keyed by its external id. For example, three locksets give
                // one job with three Pending items.
                foreach (var l in locksets)
                {
                    db.LocksetIntegrationJobItems.Add(new LocksetIntegrationJobItem
                    {
                        LocksetJobId = job.Id,
                        LocksetExternalId = l.ExternalEntityId,
                        RecordType = "Timezone",
                        RecordId = l.ExternalEntityId,
                        Operation = "Update",
                        SyncMode = "Incremental",
                        Status = "Pending",
                        CreatedAt = DateTime.UtcNow,
                    });
                }
                createdJobId = job.Id;
            }

            // Commits the job items, or only the site change when no job was made.
            await db.SaveChangesAsync(ct);
            // The job is queued only after the save, so the job and all its items are already
            // stored when the id goes on the channel.
            if (createdJobId.HasValue) _jobChannel.Enqueue(session.TenantId, createdJobId.Value);

            return Ok(new { TimeZoneId = req.TimeZoneId, JobId = createdJobId, GatewayUpdated = gatewayUpdated });
        }

        /// <summary>
        /// Stores lock settings inside the gateway device's PayloadJson under the "lockSettings"
        /// key. Nothing is sent to the gateway or provider here.
        /// </summary>
        [HttpPut("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{gwId}/LockSettings")]
        public async Task<IActionResult> SaveGatewayLockSettings(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string gwId,
            [FromBody] LocksetSettingsDto dto,
            CancellationToken ct)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            // The gateway must belong to this config, have the Gateway type and not be
            // soft-deleted; otherwise the response is a not-found error on gwId.
            var device = await db.LocksetIntegrationDevices
                .FirstOrDefaultAsync(d => d.IntegrationConfigId == config.Id
                                       && d.ExternalEntityId == gwId
                                       && d.EntityType == "Gateway"
                                       && d.DeletedOn == null, ct);

            if (device == null)
                return ReturnNotFoundError(nameof(gwId), gwId);

            // Merges rather than replaces: other payload keys survive. For example, a payload
            // holding {"a":1} becomes {"a":1,"lockSettings":{...}}, and a null or unreadable
            // payload starts from an empty map.
            var existing = TryDeserializePayload(device.PayloadJson) ?? new();
            existing["lockSettings"] = JsonSerializer.SerializeToElement(dto);
            device.PayloadJson = JsonSerializer.Serialize(existing);

            await db.SaveChangesAsync(ct);
            return Ok(dto);
        }

        /// <summary>
        /// Builds a settings-update request from the DTO and hands it to the configure starter,
        /// which returns a job id.
        /// </summary>
        [HttpPut("/api/LocksetIntegration/{integrationKey}/{integrationId}/Locksets/{lockId}/Settings")]
        public async Task<IActionResult> UpdateLocksetSettings(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string lockId,
            [FromBody] LocksetSettingsDto dto,
            CancellationToken ct)
        {
            var session = await GetAdminSession();
            // Only these six DTO fields are passed on to the starter.
            var request = new UpdateLockSettingsRequest
            {
                FunctionType = dto.FunctionType,
                UnlockTime = dto.UnlockTime,
                TamperCount = dto.TamperCount,
                ShuntTimer = dto.ShuntTimer,
                ManualPassageDuration = dto.ManualPassageDuration,
                DoorHeldOpenTime = dto.DoorHeldOpenTime,
            };
            var jobId = await _configureStarter.StartConfigureSettingsAsync(
                session.TenantId, integrationId, lockId, request, session.UserName, ct);
            // A returned job id of 0 is reported as unchanged = true.
            return Ok(new { jobId, unchanged = jobId == 0 });
        }

        /// <summary>
        /// Adopts a discovered gateway as a local panel. It reuses a linked panel, otherwise the
        /// newest draft panel, otherwise creates one, then makes sure an active Panel link points
        /// at it and the panel is marked installed.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/Gateways/{siteReference}/{externalGatewayId}/AddAsPanel")]
        public async Task<IActionResult> AddGatewayAsPanel(
        [FromRoute] string integrationKey,
        [FromRoute] string siteReference,
        [FromRoute] string externalGatewayId,
        CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The config is found by tenant, integration key and site reference, not by an
            // integration id.
            var config = await _configRepo.GetBySiteIdAsync(session.TenantId, integrationKey, siteReference, ct);
            if (config == null) return ReturnNotFoundError(nameof(siteReference), siteReference);

            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            var device = await db.LocksetIntegrationDevices
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(d => d.IntegrationConfigId == config.Id
                                       && d.EntityType == "Gateway"
                                       && d.ExternalEntityId == externalGatewayId, ct);
            if (device == null) return ReturnNotFoundError(nameof(externalGatewayId), externalGatewayId);

            // Only an active Panel link counts; links with UnlinkedAt set are ignored.
            var link = await db.LocksetIntegrationDeviceLinks
                .FirstOrDefaultAsync(l => l.IntegrationDeviceId == device.Id
                                       && l.LocalEntityType == "Panel" && l.UnlinkedAt == null, ct);

            HardwarePanel? panel = null;
            if (link != null)
                panel = await db.Panels
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(p => p.Id == link.LocalEntityId, ct);

            // Reached when there is no active link or the linked panel is soft-deleted, so a stale
            // link is repaired below.
            if (panel == null)
            {
                // When several gateway panels match this config and external id, the one with the
                // highest Id is taken.
                var draft = await db.Panels
                    .FilterSoftDeleted()
                    .OfType<LocksetIntegrationGateway>()
                    .Where(p => p.IntegrationConfigId == config.Id && p.ExternalDeviceId == externalGatewayId)
                    .OrderByDescending(p => p.Id)
                    .FirstOrDefaultAsync(ct);

                if (draft == null)
                {
                    // PanelMacAddress is the device's ExternalKey with ':' and '-' removed and
                    // upper-cased. For example, "aa:bb-cc" becomes "AABBCC", and a null key
                    // becomes "".
                    draft = new LocksetIntegrationGateway
                    {
                        CustomerId = config.CustomerId,
                        SiteId = config.SiteId,
                        PartitionId = config.PartitionId,
                        Name = device.DisplayName ?? $"Gateway {externalGatewayId}",
                        Description = $"(Created by setup) {integrationKey} gateway",
                        Installed = false,
                        PanelModel = "Integration-Gateway",
                        PanelMacAddress = (device.ExternalKey ?? "").Replace(":", "").Replace("-", "").ToUpperInvariant(),
                        IntegrationConfigId = config.Id,
                        ExternalDeviceId = externalGatewayId,
                        ExternalKey = device.ExternalKey,
                        IntegrationDataJson = device.PayloadJson,
                    };
                    db.Panels.Add(draft);
                    // Saved now so the database assigns panel.Id before the link below refers to
                    // it.
                    await db.SaveChangesAsync(ct);
                }
                panel = draft;

                if (link == null)
                {
                    link = new LocksetIntegrationDeviceLink
                    {
                        IntegrationDeviceId = device.Id,
                        LocalEntityType = "Panel",
                        LocalEntityId = panel.Id,
                        LinkedAt = DateTime.Now,
                        UnlinkedAt = null,
                    };
                    db.LocksetIntegrationDeviceLinks.Add(link);
                }
                else
                {
                    // An existing link, active or pointing at a deleted panel, is repointed to the
                    // chosen panel instead of adding a second link.
                    link.LocalEntityId = panel.Id;
                    link.UnlinkedAt = null;
                }
            }

            // Runs on every path, including a panel already linked, so repeating the request only
            // ensures Installed is true.
            if (!panel.Installed) panel.Installed = true;
            await db.SaveChangesAsync(ct);

            // Cached gateway ownership for this config is invalidated and a status request is sent
            // only after the commit, so both see the new panel and link.
            _gatewayOwnership.Invalidate(session.TenantId, config.Id);
            await _sessionManager.RequestGatewayStatusAsync(session.TenantId, config.Id, externalGatewayId, ct);

            return Ok(new { ExternalGatewayId = externalGatewayId, PanelId = panel.Id, PanelName = panel.Name, panel.Installed });
        }

        /// <summary>
        /// Puts the gateway into JoinOn programming mode for request.Minutes, and maps provider
        /// exceptions to HTTP status codes.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/JoinOn")]
        public async Task<IActionResult> SetGatewayJoinOn(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId,
            [FromBody] JoinOnRequest request,
            CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;
            var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);

            // TaskCanceledException derives from OperationCanceledException. A cancellation from
            // the caller's token therefore matches the 499 filter first, while a provider timeout
            // with the token still live falls through to 504.
            try
            {
                await port.SetGatewayProgrammingModeAsync(
                    new SetGatewayProgrammingModeRequest
                    {
                        ExternalGatewayId = externalGatewayId,
                        Mode = IntegrationOperationMode.JoinOn,
                        DurationMinutes = request.Minutes,
                    },
                    config.Id,
                    localConfigJson,
                    ct);
                return Ok(new { IntegrationKey = integrationKey, ExternalGatewayId = externalGatewayId, Status = "JoinOn", DurationMinutes = request.Minutes });
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // 499 Client Closed Request.
                return StatusCode(499);
            }
            catch (NotSupportedException ex)
            {
                // Provider doesn't implement this op — clear caller error.
                return BadRequest(new { message = ex.Message });
            }
            catch (InvalidOperationException ex)
            {
                // Provider rejected the request (unknown gateway, bad state).
                return StatusCode(422, new { message = ex.Message });
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException means the provider could not be reached, so the response is
                // 502 with the exception message as detail.
                return StatusCode(502, new { message = "Gateway provider unreachable.", detail = ex.Message });
            }
            catch (TaskCanceledException ex)
            {
                return StatusCode(504, new { message = "Gateway provider timeout.", detail = ex.Message });
            }
        }

        /// <summary>
        /// Turns the gateway's programming mode Off, using the same exception-to-status mapping as
        /// JoinOn.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/JoinOff")]
        public async Task<IActionResult> SetGatewayJoinOff(
           [FromRoute] string integrationKey,
           [FromRoute] int integrationId,
           [FromRoute] string externalGatewayId,
           [FromBody] JoinOnRequest request,
           CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;
            var (port, _) = await ResolvePortAsync(integrationKey, config, _scopeFactory, _resolver, _locksetIntegrationContextFactory, session);
            try
            {
                // The body may be null here: a null request passes a null duration to the
                // provider, and the response reports 0 minutes.
                await port.SetGatewayProgrammingModeAsync(
                    new SetGatewayProgrammingModeRequest
                    {
                        ExternalGatewayId = externalGatewayId,
                        Mode = IntegrationOperationMode.Off,
                        DurationMinutes = request?.Minutes,
                    },
                    config.Id,
                    localConfigJson,
                    ct);
                return Ok(new { IntegrationKey = integrationKey, ExternalGatewayId = externalGatewayId, Status = "JoinOff", DurationMinutes = request?.Minutes ?? 0 });
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return StatusCode(499);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(new { message = ex.Message });
            }
            catch (InvalidOperationException ex)
            {
                return StatusCode(422, new { message = ex.Message });
            }
            catch (HttpRequestException ex)
            {
                return StatusCode(502, new { message = "Gateway unreachable.", detail = ex.Message });
            }
            catch (TaskCanceledException ex)
            {
                return StatusCode(504, new { message = "Gateway timeout.", detail = ex.Message });
            }
        }

        /// <summary>
        /// Ends a lockset's active Door link, soft-deletes that door and marks the lockset device
        /// as Unlinked, all in one save.
        /// </summary>
        [HttpPost("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateway/{externalGatewayId}/Locksets/{lockId}/Unlink")]
        public async Task<IActionResult> UnlinkLockset(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string externalGatewayId,
        [FromRoute] string lockId,
        CancellationToken ct = default)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            if (config == null) return ReturnNotFoundError(nameof(integrationId), integrationId);

            var localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            var device = await db.LocksetIntegrationDevices
            .FirstOrDefaultAsync(d => d.IntegrationConfigId == config.Id
                                   && d.EntityType == "Lockset"
                                   && d.ExternalEntityId == lockId
                                   && d.DeletedOn == null, ct);
            // Each not-found case returns its own message, so a missing lockset can be told apart
            // from a lockset that has no active door link.
            if (device == null)
                return NotFound(new { message = "Lockset device not found." });

            var link = await db.LocksetIntegrationDeviceLinks
                .FirstOrDefaultAsync(l => l.IntegrationDeviceId == device.Id
                                       && l.LocalEntityType == "Door"
                                       && l.UnlinkedAt == null, ct);

            if (link == null)
                return NotFound(new { message = "No active door link found for this lockset." });

            // Mark link as unlinked
            link.UnlinkedAt = DateTime.UtcNow;

            // Soft-delete the local door so it disappears from hierarchy queries
            var door = await db.LocksetIntegrationDoors
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(d => d.Id == link.LocalEntityId && d.ExternalDeviceId == lockId, CancellationToken.None);
            // The door must match both the link's LocalEntityId and this lockset's
            // ExternalDeviceId. If none matches, the link is still ended and the device still
            // marked.
            if (door != null)
            {
                ((DoorBase)door).DeletedOn = _timeProvider.Now();
            }

            // Mark device status as unlinked
            device.Status = "Unlinked";
            device.UpdatedAt = _timeProvider.Now();

            // One SaveChangesAsync commits the ended link, the door deletion and the device status
            // together.
            await db.SaveChangesAsync(ct);
            return Ok(new { IntegrationKey = integrationKey, ExternalGatewayId = externalGatewayId, ExternalLocksetId = lockId, Unlinked = true });
        }
    }
}
