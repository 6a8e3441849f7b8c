/*
 * Lists a site's lock-integration gateways as one paged list and syncs what the vendor reports
 * into local records. The method loads the site config and the panels the admin may view or edit,
 * then asks the integration's gateway port for the vendor's gateways. Each vendor gateway updates
 * or creates a tracking device. If the gateway has no linked panel and its key passes the MAC
 * check, it gets a panel: a stored one is reused, or an uninstalled draft is made. After a first
 * save assigns IDs, new drafts are linked to their devices, and linked devices the vendor no
 * longer reports are marked missing. A vendor failure other than a missing site falls back to
 * stored devices and saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.LocksetIntegations;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Exceptions;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Status;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController
    {
        /// <summary>
        /// Returns a paginated list of gateways for a site, merged between
        /// external integration (always fresh from API) and local DB state.
        /// Gateways that exist in DB but are absent from the external API
        /// are returned as missing.
        /// </summary>
        [HttpGet("/api/LocksetIntegration/{integrationKey}/Gateways/{siteReference}")]
        public async Task<IActionResult> GetLocksetGateways(
            [FromRoute] string integrationKey,
            [FromRoute] string siteReference,
            [FromQuery] GenericPagedRequest<GatewayResponse> request = null,
            CancellationToken ct = default)
        {
            // The context is disposed when the method returns, and both the vendor path and the
            // fallback path use it.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The config lookup is scoped by tenant, integration key and site reference, so a site
            // from another tenant returns 404 here.
            var config = await _configRepo.GetBySiteIdAsync(session.TenantId, integrationKey, siteReference, ct);
            if (config is null)
                return ReturnNotFoundError(nameof(siteReference), siteReference);

            // The stored config may be encrypted. The same plain-text value goes to both the
            // integration context and the vendor port call.
            var raw = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            // Only live panels on this site and live site that the session may view or edit are
            // loaded. Every later panel lookup goes through this dictionary, so a linked panel
            // outside it counts as unlinked.
            var hcPanels = await db.Panels
                .FilterSoftDeleted()
                .Where(p => p.SiteId == config.SiteId && p.Site.DeletedOn == null)
                .FilterActorByPermission(session, Permissions.View_Panels)
                .ToListAsync(ct);

            var hcPanelById = hcPanels.ToDictionary(p => p.Id, p => p);

            // The scope supplies services to both the context factory and the port factory and
            // lives until the method returns.
            using var scope = _scopeFactory.CreateScope();
            var providers = scope.ServiceProvider;

            var intKey = IntegrationKey.From(integrationKey);
            var registration = _resolver.Resolve(intKey);
            var descriptor = registration.Descriptor;

            // Returns 400 when the integration has no gateway port or does not advertise gateway
            // support.
            if (descriptor.GatewayPortFactory is null || !descriptor.Capabilities.SupportsGateways)
                return BadRequest($"Integration '{integrationKey}' does not support gateways.");

            var integrationCtx = _locksetIntegrationContextFactory.CreateForQuery(providers, intKey);
            integrationCtx.TenantId = session.TenantId;
            integrationCtx.CustomerId = config.CustomerId;
            integrationCtx.SiteId = config.SiteId;
            integrationCtx.PartitionId = config.PartitionId;
            integrationCtx.ConfigJson = raw;
            integrationCtx.ExternalSiteId = config.ExternalSiteId;

            var port = descriptor.GatewayPortFactory(providers);

            try
            {
                // From here on, a VendorSiteNotFoundException ends in 410 and any other exception
                // ends in the stored-data fallback, including one thrown after a save.
                var externalGateways = await port.ListSiteGatewayAsync(
                    config.ExternalSiteId, config.Id, raw, ct);

                // Holds every reported vendor ID, blank ones included. The missing-gateway check
                // below uses it.
                var externalGatewayIds = new HashSet<string>(
                    externalGateways.Select(g => g.ExternalId));

                // One timestamp is used for every LastSeenAt, UpdatedAt and MissingSince this
                // request writes.
                var now = _timeProvider.Now();

                // Blank and duplicate IDs are dropped, so the database Contains filter gets a
                // clean list.
                var externalGatewayIdsFromVendor = externalGateways
                    .Select(x => x.ExternalId)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct()
                    .ToList();

                // Loads gateway panels already stored for this config whose external device ID the
                // vendor still reports, so they are reused before a draft is created.
                var localPanelMappings = await db.Panels
                    .FilterSoftDeleted()
                    .OfType<LocksetIntegrationGateway>()
                    .Where(p => p.IntegrationConfigId == config.Id
                        && externalGatewayIdsFromVendor.Contains(p.ExternalDeviceId))
                    .ToListAsync(ct);

                // Two stored panels with the same external device ID make ToDictionary throw,
                // which sends the request to the fallback path.
                var localPanelByExternalId = localPanelMappings
                    .Where(p => !string.IsNullOrWhiteSpace(p.ExternalDeviceId))
                    .ToDictionary(p => p.ExternalDeviceId!, p => (HardwarePanel)p);

                // Loads this config's tracking devices of type "Gateway". Soft-deleted ones are
                // dropped on the next line.
                var localGateways = await _deviceRepo.ListByEntityTypeAsync(
                    session.TenantId, config.Id, "Gateway", ct);

                var localGatewaysAlive = localGateways.Where(d => !d.DeletedOn.HasValue).ToList();

                // Keyed by vendor ID. A duplicate vendor ID among live devices throws here and
                // also leads to the fallback.
                var localGatewaysWithExternalId = localGatewaysAlive
                    .Where(d => !string.IsNullOrWhiteSpace(d.ExternalEntityId))
                    .ToDictionary(d => d.ExternalEntityId!, d => d);

                // Despite its name, this list holds local device record IDs. The link query
                // filters on them.
                var externalGatewayIdsList = localGatewaysAlive.Select(d => d.Id).ToList();
                // Only links to panels that have not been unlinked count as current.
                var deviceLinks = await db.LocksetIntegrationDeviceLinks
                    .Where(l => externalGatewayIdsList.Contains(l.IntegrationDeviceId)
                        && l.LocalEntityType == "Panel"
                        && l.UnlinkedAt == null)
                    .ToListAsync(ct);

                // If a device has several active links, the first link returned decides its panel.
                var deviceToPanelMap = deviceLinks
                    .GroupBy(l => l.IntegrationDeviceId)
                    .ToDictionary(g => g.Key, g => g.First().LocalEntityId);

                // Drafts are keyed by vendor ID and linked only after the first save, because
                // their IDs and their devices' IDs don't exist until then.
                var newPanelsToBeCreatedByIntegratedDevices = new Dictionary<string, HardwarePanel>();
                var newlyCreatedDeviceLinks = new List<LocksetIntegrationDeviceLink>();

                var results = new List<GatewayResponse>();

                foreach (var ext in externalGateways)
                {
                    // An unknown vendor gateway gets a new Active device. It is added to both
                    // collections so a repeated vendor entry, the link step and the missing check
                    // all find it.
                    if (!localGatewaysWithExternalId.TryGetValue(ext.ExternalId, out var localRecord))
                    {
                        localRecord = new LocksetIntegrationDevice
                        {
                            IntegrationConfigId = config.Id,
                            EntityType = "Gateway",
                            ExternalEntityId = ext.ExternalId,
                            ExternalKey = ext.ExternalKey,
                            Status = "Active",
                            LastSeenAt = now,
                            MissingSince = null,
                            DisplayName = ext.Name,
                            PayloadJson = null,
                            CreatedAt = now,
                            UpdatedAt = now
                        };
                        db.LocksetIntegrationDevices.Add(localRecord);
                        localGatewaysAlive.Add(localRecord);
                        localGatewaysWithExternalId[ext.ExternalId] = localRecord;
                    }
                    else
                    {
                        // A reported gateway is refreshed and any missing state is cleared.
                        // DisplayName is not overwritten, so a locally set name survives the sync.
                        localRecord.ExternalKey = ext.ExternalKey;
                        localRecord.LastSeenAt = now;
                        localRecord.MissingSince = null;
                        localRecord.Status = "Active";
                        localRecord.UpdatedAt = now;
                        localRecord.VendorSyncStatus = VendorSyncStatus.InSync;
                    }

                    // A panel counts as linked only when an active link exists and the linked
                    // panel is among the permitted panels loaded above.
                    HardwarePanel? localPanel = null;
                    if (deviceToPanelMap.TryGetValue(localRecord.Id, out var panelId))
                        hcPanelById.TryGetValue(panelId, out localPanel);

                    // With no usable linked panel, a gateway whose key passes IsStrictMacAddress
                    // gets a panel. A stored gateway panel with the same vendor ID is preferred
                    // over a new draft.
                    if (localPanel is null && IsStrictMacAddress(ext.ExternalKey))
                    {
                        if (localPanelByExternalId.TryGetValue(ext.ExternalId, out var existingPanel))
                        {
                            // Separators are removed and letters upper-cased, e.g.
                            // "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF". A reused panel is not
                            // added to the draft list, so no link is created for it here.
                            existingPanel.PanelMacAddress = ext.ExternalKey.Replace(":", "").Replace("-", "").ToUpperInvariant();
                            localPanel = existingPanel;
                        }
                        else
                        {
                            // The draft is saved as not installed, so the gateway is still
                            // reported as "New" with "AddAsPanel" until someone installs it.
                            var draftPanel = new LocksetIntegrationGateway
                            {
                                CustomerId = config.CustomerId,
                                SiteId = config.SiteId,
                                PartitionId = config.PartitionId,
                                Name = ext.Name,
                                Description = $"(Draft) {integrationKey} gateway",
                                Installed = false,
                                PanelModel = "Integration-Gateway",
                                PanelMacAddress = ext.ExternalKey.Replace(":", "").Replace("-", "").ToUpperInvariant(),
                                IntegrationConfigId = config.Id,
                                ExternalDeviceId = ext.ExternalId,
                                ExternalKey = ext.ExternalKey,
                                IntegrationDataJson = null,
                            };
                            db.Panels.Add(draftPanel);
                            // Tracked for linking after the save. The lookup is also updated so a
                            // repeated vendor entry reuses this draft instead of creating another.
                            newPanelsToBeCreatedByIntegratedDevices[ext.ExternalId] = draftPanel;
                            localPanelByExternalId[ext.ExternalId] = draftPanel;
                            localPanel = draftPanel;
                        }
                    }

                    // Only an installed panel counts. A draft or uninstalled reused panel leaves
                    // the gateway as "New".
                    var existsAsPanel = localPanel is not null && localPanel.Installed;

                    var gatewayStatusKey = IntegrationKey.From(integrationKey);
                    // Online state comes from the status store, not the vendor call. A gateway
                    // with no stored status is reported offline.
                    var gatewayStatus = _locksetIntegrationStatusStore.GetGateway(session.TenantId, gatewayStatusKey, ext.ExternalId);
                    var isOnline = gatewayStatus?.IsOnline ?? false;

                    // The response prefers the stored display name over the vendor's name.
                    results.Add(new GatewayResponse
                    {
                        IntegrationKey = integrationKey,
                        ExternalSiteId = siteReference,
                        ExternalGatewayId = ext.ExternalId,
                        ExternalKey = ext.ExternalKey,
                        Name = localRecord.DisplayName ?? ext.Name,
                        IsConnected = isOnline,
                        ExistsInIntegration = true,
                        ExistsAsPanel = existsAsPanel,
                        PanelId = localPanel?.Id,
                        PanelName = localPanel?.Name,
                        SuggestedAction = existsAsPanel ? "None" : "AddAsPanel",
                        Status = existsAsPanel ? "Active" : "New",
                        VendorSyncStatus = VendorSyncStatus.InSync.ToString()
                    });
                }

                // The first save inserts new devices and draft panels so both have IDs for the
                // links built next.
                await db.SaveChangesAsync(ct);

                foreach (var kvp in newPanelsToBeCreatedByIntegratedDevices)
                {
                    // A draft is skipped if its device can't be found or already has an active
                    // panel link.
                    if (!localGatewaysWithExternalId.TryGetValue(kvp.Key, out var device))
                        continue;

                    if (deviceToPanelMap.ContainsKey(device.Id))
                        continue;

                    newlyCreatedDeviceLinks.Add(new LocksetIntegrationDeviceLink
                    {
                        IntegrationDeviceId = device.Id,
                        LocalEntityType = "Panel",
                        LocalEntityId = kvp.Value.Id,
                        LinkedAt = now,
                        UnlinkedAt = null
                    });
                    // Both maps are updated so the missing check below sees the new links.
                    deviceToPanelMap[device.Id] = kvp.Value.Id;
                    hcPanelById[kvp.Value.Id] = kvp.Value;
                }

                // The second save runs only when at least one link was created.
                if (newlyCreatedDeviceLinks.Any())
                {
                    db.LocksetIntegrationDeviceLinks.AddRange(newlyCreatedDeviceLinks);
                    await db.SaveChangesAsync(ct);
                }

                // A device is flagged missing only if it has a vendor ID the vendor did not report
                // and an active link to a permitted panel. Other unreported devices are left
                // unchanged and left out of the list.
                foreach (var device in localGatewaysAlive)
                {
                    if (string.IsNullOrWhiteSpace(device.ExternalEntityId))
                        continue;

                    if (externalGatewayIds.Contains(device.ExternalEntityId))
                        continue;

                    if (!deviceToPanelMap.TryGetValue(device.Id, out var mappedPanelId))
                        continue;

                    if (!hcPanelById.TryGetValue(mappedPanelId, out var panel))
                        continue;

                    // MissingSince keeps the first miss. A device first missed at T1 and missed
                    // again at T2 still shows T1.
                    device.MissingSince ??= now;
                    device.Status = "MissingCandidate";
                    device.UpdatedAt = now;
                    device.VendorSyncStatus = VendorSyncStatus.DeletedOnVendor;

                    results.Add(new GatewayResponse
                    {
                        IntegrationKey = integrationKey,
                        ExternalSiteId = siteReference,
                        ExternalGatewayId = device.ExternalEntityId,
                        ExternalKey = device.ExternalKey,
                        Name = device.DisplayName ?? panel.Name,
                        IsConnected = false,
                        ExistsInIntegration = false,
                        ExistsAsPanel = panel.Installed,
                        PanelId = panel.Id,
                        PanelName = panel.Name,
                        SuggestedAction = "ReviewMissing",
                        Status = "Missing",
                        VendorSyncStatus = VendorSyncStatus.DeletedOnVendor.ToString()
                    });
                }

                // The third save persists the missing flags set above.
                await db.SaveChangesAsync(ct);

                // Vendor and missing rows are paged together, ordered by Name ascending by
                // default. The request may be null.
                return Ok(await DefaultPagedResponse<GatewayResponse>(
                    results.AsQueryable(), request, ct,
                    new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));
            }
            catch (VendorSiteNotFoundException ex)
            {
                // The 410 body carries the route for deleting this config, so the client can
                // remove a config whose vendor site no longer exists.
                return StatusCode(410, new { ErrorCode = "VENDOR_SITE_NOT_FOUND", Message = ex.Message, DeleteUrl = $"api/lockset-integrations/{integrationKey}/configs/{config.Id}" });
            }
            catch (Exception ex)
            {
                // Only the exception message is logged at error level. The full exception and
                // stack trace go to debug level.
                _logger.LogError("Dorma API unreachable, falling back to DB: {Reason}. SiteRef={S}", ex.Message, siteReference);
                _logger.LogDebug(ex, "Dorma API unreachable detail. SiteRef={S}", siteReference);

                // The fallback reads stored devices only. It changes nothing and never saves.
                var localGateways = await _deviceRepo.ListByEntityTypeAsync(
                    session.TenantId, config.Id, "Gateway", ct);

                var localGatewaysAlive = localGateways.Where(d => !d.DeletedOn.HasValue).ToList();

                var results = new List<GatewayResponse>();

                // Links are queried once per device, so the cost grows with the number of stored
                // gateways.
                foreach (var device in localGatewaysAlive)
                {
                    // Hämta gateway-panel för visning
                    var deviceLink = await db.LocksetIntegrationDeviceLinks
                        .FirstOrDefaultAsync(l => l.IntegrationDeviceId == device.Id
                            && l.LocalEntityType == "Panel"
                            && l.UnlinkedAt == null, ct);

                    // Unlike the vendor path, any linked permitted panel counts here, installed or
                    // draft.
                    HardwarePanel? panel = null;
                    if (deviceLink is not null)
                        hcPanelById.TryGetValue(deviceLink.LocalEntityId, out panel);

                    // The name falls back to the vendor ID. Status is always "Active", because
                    // missing state can't be judged without the vendor.
                    results.Add(new GatewayResponse
                    {
                        IntegrationKey = integrationKey,
                        ExternalSiteId = siteReference,
                        ExternalGatewayId = device.ExternalEntityId,
                        ExternalKey = device.ExternalKey,
                        Name = device.DisplayName ?? device.ExternalEntityId,
                        IsConnected = false, // okänt – API ej nåbart
                        ExistsInIntegration = true, // finns i DB
                        ExistsAsPanel = panel is not null,
                        PanelId = panel?.Id,
                        PanelName = panel?.Name,
                        SuggestedAction = panel is not null ? "None" : "AddAsPanel",
                        Status = "Active",
                        VendorSyncStatus = "VendorUnreachable"
                    });
                }

                // Paging and default ordering match the vendor path, so clients receive the same
                // response shape either way.
                return Ok(await DefaultPagedResponse<GatewayResponse>(
                    results.AsQueryable(), request, ct,
                    new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));
            }
        }

        /// <summary>
        /// A MAC address of six hex pairs, with or without ':' or '-' between them
        /// ("aa:bb:cc:dd:ee:ff", "AABBCCDDEEFF"); anything else (a serial, an id) is not one.
        /// </summary>
        private static bool IsStrictMacAddress(string? value) =>
            !string.IsNullOrEmpty(value) &&
            System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-9A-Fa-f]{2}([:-]?[0-9A-Fa-f]{2}){5}$");
    }
}
