/*
 * Handles a GET for one gateway's details within a tenant's integration. It loads the integration
 * config and any stored device record, asks the integration's gateway port for fresh details, and
 * fills the result with the display name, site and partition data and an installed flag. On
 * success it saves the metadata on the device record and marks the gateway online in the status
 * store. If the port throws InvalidOperationException, it rebuilds a response from that saved
 * metadata when it can, and otherwise returns the exception message as a bad request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController : SydeRo
    {
        // ─── Gateway ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Returns the latest identification data for an external gateway by requesting a fresh
        /// Identification from the panel via the integration's registered
        /// <see cref="ILocksetGatewayPort"/>.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateways/{externalGatewayId}/Detail")]
        public async Task<IActionResult> GetGatewayDetail(
            [FromRoute] string integrationKey,
            [FromRoute] int integrationId,
            [FromRoute] string externalGatewayId,
            CancellationToken ct = default)
        {
            // The db context is disposed at the end of the method, so every query and the save
            // below must finish before returning.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Verify integration access
            var config = await _configRepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
            // The lookup is keyed by the session's tenant, so a config from another tenant also
            // yields NotFound.
            if (config == null)
                return ReturnNotFoundError(nameof(integrationId), integrationId);

            // Config JSON may be stored either way; the port and context always get the readable
            // text.
            var rawJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            // Find the stored gateway record (its name)
            var storedGateway = await _deviceRepo.GetByExternalKeyAsync(
                session.TenantId, integrationId, "Gateway", externalGatewayId);

            // The scope holds the services the context and port are built from, and lives until
            // the method returns.
            using var scope = _scopeFactory.CreateScope();
            var sp = scope.ServiceProvider;

            var intKey = IntegrationKey.From(integrationKey);
            var registration = _resolver.Resolve(intKey);
            var descriptor = registration.Descriptor;

            // Both a factory and the capability flag are required; either one missing rejects the
            // request before any port is built.
            if (descriptor.GatewayPortFactory == null || !descriptor.Capabilities.SupportsGateways)
                return BadRequest($"Integration '{integrationKey}' does not support gateways.");

            // The context is filled from the config, not from the route, so its site, partition
            // and customer always match the stored integration.
            var ctx = _locksetIntegrationContextFactory.CreateForQuery(sp, intKey);
            ctx.TenantId = session.TenantId;
            ctx.CustomerId = config.CustomerId;
            ctx.SiteId = config.SiteId;
            ctx.PartitionId = config.PartitionId;
            ctx.ConfigJson = rawJson;
            ctx.ExternalSiteId = config.ExternalSiteId;

            var port = descriptor.GatewayPortFactory(sp);
            // normalized key for snapshot lookups
            var normalizedGatewayId = externalGatewayId.Trim().ToUpperInvariant();
            // The snapshot is read before the port call so that a successful answer can update it
            // and keep its earlier fields.
            var snapshot    = _locksetIntegrationStatusStore.GetGateway(session.TenantId, intKey, normalizedGatewayId);

            try
            {
                // Ask the integration to identify.
                // For hardware integrations, this triggers Identification flow.
                var gateway = await port.GatewayDetailAsync(
                    externalGatewayId,
                    config.Id,
                    rawJson,
                    ct);

                // A null answer returns NotFound without touching the device record or the status
                // store.
                if (gateway == null) return NotFound();

                // A stored display name overrides whatever the gateway reports; the route id is
                // used only when neither gives a name.
                if (!string.IsNullOrWhiteSpace(storedGateway?.DisplayName))
                    gateway.Name = storedGateway.DisplayName;
                else if (string.IsNullOrWhiteSpace(gateway.Name))
                    gateway.Name = externalGatewayId;

                // These four keys are always overwritten with the current config values, replacing
                // any the gateway sent.
                gateway.Metadata ??= new Dictionary<string, object>();
                gateway.Metadata["PartitionId"]   = config.PartitionId;
                gateway.Metadata["PartitionName"] = config.Partition.Name;
                gateway.Metadata["SiteId"]        = config.SiteId;
                gateway.Metadata["SiteName"]      = config.Site.Name;

                // Installed needs both a device row of type "Gateway" and a gateway row flagged
                // Installed; the second query runs only when the first finds a row.
                var added = await db.LocksetIntegrationDevices.AnyAsync(
                    d => d.IntegrationConfigId == config.Id
                      && d.EntityType          == "Gateway"
                      && d.ExternalEntityId    == externalGatewayId, ct);

                var installed = added &&
                    await db.LocksetIntegrationGateways.AnyAsync(
                        g => g.IntegrationConfigId == config.Id
                          && g.ExternalDeviceId    == externalGatewayId
                          && g.Installed == true, ct);

                gateway.Installed = installed;

                // The saved JSON is the only source for the fallback path below, so it is
                // refreshed on every successful answer.
                if (storedGateway != null)
                {
                    storedGateway.PayloadJson = System.Text.Json.JsonSerializer.Serialize(gateway.Metadata ?? new Dictionary<string, object>());
                    await db.SaveChangesAsync(ct);
                }

                // Separators are stripped for the MAC field: with no ExternalKey from either
                // source, route id " aa:bb-cc " becomes "AA:BB-CC" in normalizedGatewayId and then
                // "AABBCC" here.
                var normalized       = (gateway.ExternalKey ?? storedGateway?.ExternalKey ?? normalizedGatewayId)
                                       .Replace(":", "").Replace("-", "").ToUpperInvariant();

                // Preserve previously known fields when a snapshot already exists.
                _locksetIntegrationStatusStore.UpsertGateway(
                    snapshot is null
                        ? new GatewayStatusSnapshot(
                            TenantId:        session.TenantId,
                            Provider:        intKey,
                            GatewayId:       normalizedGatewayId,
                            PanelMacAddress: normalized,
                            LastSeenAt:      DateTimeOffset.UtcNow,
                            IsOnline:        true,
                            Summary:         "Identification answered — gateway reachable")
                        : snapshot with
                        {
                            IsOnline         = true,
                            LastSeenAt       = DateTimeOffset.UtcNow,
                            PanelMacAddress  = string.IsNullOrWhiteSpace(snapshot.PanelMacAddress)
                                                   ? normalized
                                                   : snapshot.PanelMacAddress,
                            Summary          = "Identification answered — gateway reachable",
                        });

                // The status store is updated only on this path; the fallback and error paths
                // leave the snapshot unchanged.
                return Ok(gateway);
            }
            catch (InvalidOperationException ex)
            {
                // Gateway didn't respond – return stored fallback data
                if (storedGateway != null && !string.IsNullOrWhiteSpace(storedGateway.PayloadJson))
                {
                    try
                    {
                        // Values come back as JSON elements, not their original types, because the
                        // target is a dictionary of object.
                        var meta = System.Text.Json.JsonSerializer
                            .Deserialize<Dictionary<string, object>>(storedGateway.PayloadJson);
                        if (meta != null)
                        {
                            // Site and partition come from the current config, so changes made
                            // after the last successful save still show in the fallback.
                            meta["PartitionId"]   = config.PartitionId;
                            meta["PartitionName"] = config.Partition.Name;
                            meta["SiteId"]        = config.SiteId;
                            meta["SiteName"]      = config.Site.Name;
                            // The fallback reads Installed from the stored rows and uses the route
                            // id as both ExternalId and ExternalKey.
                            return Ok(new ProtectorNet.Lockset.Abstract.Gateways.ExternalGatewayDto
                            {
                                ExternalId  = externalGatewayId,
                                ExternalKey = externalGatewayId,
                                SiteId      = config.SiteId.ToString(),
                                Name        = storedGateway.DisplayName ?? externalGatewayId,
                                Installed   = await db.LocksetIntegrationDevices.AnyAsync(
                                                  d => d.IntegrationConfigId == config.Id
                                                    && d.EntityType          == "Gateway"
                                                    && d.ExternalEntityId    == externalGatewayId, ct)
                                              && await db.LocksetIntegrationGateways.AnyAsync(
                                                  g => g.IntegrationConfigId == config.Id
                                                    && g.ExternalDeviceId    == externalGatewayId
                                                    && g.Installed == true, ct),
                                Metadata    = meta
                            });
                        }
                    }
                    catch { }
                }

                // Reached when there is no device record, no saved payload, a payload that
                // deserializes to null or a payload that fails to parse; other exception types are
                // not caught here.
                return BadRequest(ex.Message);
            }
        }
    }
}
