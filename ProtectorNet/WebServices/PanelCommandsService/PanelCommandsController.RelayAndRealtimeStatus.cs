/*
 * Exposes web endpoints that override door outputs on panels, subscribe realtime connections to
 * panel status, and list which devices are online or offline. Each endpoint opens its own database
 * context, loads the admin session, and limits what it reads to records that session is permitted
 * to see. The override path finds eligible outputs, groups them by panel MAC address, writes one
 * audit entry per output, and sends the command before saving. Realtime status needs the caller to
 * already hold an active realtime session, which the status store looks up by tenant and user
 * name.
 */
using CommonValidators;

using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;

using ProtectorNet.Assa.Session;
using ProtectorNet.Assa.Session.Abstract;

using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Controllers.Gen1.Abstract;

using ProtectorNet.Db;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices.PanelCommandsService;
using System.ComponentModel.DataAnnotations;
using System.Security.Authentication;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lang;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// The siteId route takes precedence over RelayIds in the body. Requested outputs are
        /// matched only among those that pass the permission check and are not disabled.
        /// </summary>
        [HttpPost("/api/PanelCommands/OverrideRelay")]
        [HttpPost("/api/PanelCommands/{siteId}/OverrideRelay")]
        [RequiresAccessToAnyPartition(Permissions.Override_Output)]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<OverrideRelayResponse>> OverrideRelay([FromRoute] int? siteId, [FromBody] OverrideRelay request)
        {
            // Audit entries are added to this context and are only persisted by the
            // SaveChangesAsync call after the command is sent.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Selects panels of sites that are not soft-deleted and asks for their relay
            // configurations and each relay's parent panel, whose MAC address is the grouping key
            // below.
            var baseQuery = db.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                    .Include(a => a.RelayConfigurationItems)
                        .ThenInclude(a => a.ParentPanel)
                    .FilterSoftDeleted();

            Dictionary<string, List<PanelRelayConfiguration>> toOverride;

            //dual pronged approach. Request should either include siteId or a list of configured relays it is
            //requested to override.
            if (siteId != null)
            {
                // Grouping runs in memory after ToListAsync and is keyed by MAC address. For
                // example, relays r3 and r4 on panel A and r1 on panel B become {A:[r3,r4],
                // B:[r1]}.
                toOverride = (await baseQuery
                    .Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.RelayConfigurationItems)
                    .FilterDevicesByPermission<PanelRelayConfiguration, HardwarePanel>(session, Permissions.Override_Output)
                    .Where(e => e.RelayUsageVal != (byte)IORelayUsage.Disable)
                    .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if (request.RelayIds != null && request.RelayIds.Count > 0)
            {
                // Ids that don't exist, are disabled, or fall outside the user's permissions are
                // dropped here without being reported one by one. They only surface as the
                // empty-result error below when none remain.
                var relayIds = request.RelayIds.ToArray();
                toOverride = (await baseQuery
                    .SelectMany(a => a.RelayConfigurationItems)
                    .FilterDevicesByPermission<PanelRelayConfiguration, HardwarePanel>(session, Permissions.Override_Output)
                    .Where(e => e.RelayUsageVal != (byte)IORelayUsage.Disable)
                    .Where(a => relayIds.Contains(a.Id))
                    .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {
                // Neither a site nor any relay ids were given, so the error is attached to both
                // fields.
                return await ReturnValidationError(request,
                [
                    new ValidationResult(Lang.Validation.SiteOrOutputRequired, ["SiteId", "RelayIds"])
                ]);
            }

            // Also reached when a site has no enabled, permitted outputs, or when every requested
            // id was filtered out.
            if (toOverride.Count == 0)
            {
                return await ReturnValidationError(request,
                [
                    new ValidationResult(Lang.Validation.OutputNotFound)
                ]);
            }

            foreach (var panel in toOverride)
            {
                foreach (var relay in panel.Value)
                {
                    // Each override type writes one audit entry for each relay. Unlisted values
                    // write no entry, but they are still sent to the panels below.
                    switch (request.OverrideType)
                    {
                        case RelayOverrideType.Deactivate:
                            _adminActivityFactory.Create(db, relay, ProtectorNet.CommonActors.ActivityType.OverrideOutputDeactivated);
                            break;
                        case RelayOverrideType.Activate:
                            _adminActivityFactory.Create(db, relay, ProtectorNet.CommonActors.ActivityType.OverrideOutputActivated);
                            break;
                        case RelayOverrideType.Toggle:
                            _adminActivityFactory.Create(db, relay, ProtectorNet.CommonActors.ActivityType.OverrideOutputToggle);
                            break;
                        case RelayOverrideType.ResumeLastState:
                            _adminActivityFactory.Create(db, relay, ProtectorNet.CommonActors.ActivityType.ResumeOutputLastState);
                            break;
                        case RelayOverrideType.ResumeLastSchedule:
                            _adminActivityFactory.Create(db, relay, ProtectorNet.CommonActors.ActivityType.ResumeOutputLastSchedule);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Panels receive each relay's IndexOnPanel, not its database Id, grouped under the
            // panel's MAC address. The command goes out before the audit rows are saved.
            _webLink.OverrideRelays(session.TenantId, toOverride.ToDictionary(
                a => a.Key,
                a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.OverrideType);
            await db.SaveChangesAsync();

            // Echoes the same MAC-to-index mapping that was sent, so the caller sees exactly which
            // outputs were targeted.
            return new OkObjectResult(new OverrideRelayResponse(request.OverrideType,
                toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())));
        }

        /// <summary>
        /// statusMode is only echoed back in the response. Panel choice uses the macAddress route
        /// value first, then MacAddresses in the body, and otherwise every permitted panel.
        /// </summary>
        [HttpPost("/api/PanelCommands/StartRealtimeStatus")]
        [HttpPost("/api/PanelCommands/StartRealtimeStatus/{statusMode}")]
        [HttpPost("/api/PanelCommands/StartRealtimeStatus/{macAddress}/{statusMode}")]
        [RequiresAccessToAnyPartition(Permissions.View_Status)]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<StartRealtimeStatusResponse>> StartRealtimeStatus([FromRoute] string statusMode, [FromRoute][MacAddressValidator] string macAddress, [FromBody] StartRealtimeStatus request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Sites the user may monitor, optionally narrowed to the partitions named in the body.
            // The body may be null, hence the null-conditional checks.
            var sites = db.Sites
                .FilterActorByPermission(session, Permissions.View_Status)
                .FilterSoftDeleted();

            if (request?.PartitionIds?.Any() ?? false)
                sites = sites.Where(e => request.PartitionIds.Contains(e.PartitionId));

            IQueryable<HardwarePanel> query = sites
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted();

            IEnumerable<HardwarePanel?> records;
            if (!string.IsNullOrEmpty(macAddress))
            {
                // Both sides are upper-cased so the MAC comparison ignores case.
                records = await query.Where(a => a.PanelMacAddress.ToUpper() == macAddress.ToUpper()).ToListAsync();
            }
            else if (request != null && request.MacAddresses != null && request.MacAddresses.Any())
            {
                // Upper-cases the requested addresses once, so the query only needs to upper-case
                // the stored values.
                var modList = request.MacAddresses.Select(a => a.ToUpper()).ToList();
                records = await query.Where(a => modList.Contains(a.PanelMacAddress.ToUpper())).ToListAsync();
            }
            else
            {
                records = await query.ToListAsync();
            }

            // The caller must open a realtime connection before calling this endpoint. Otherwise
            // no session exists and the request fails validation.
            if (!_realtimeSessionStore.TryGetSession(session.TenantId, session.UserName, out var realtimeSession))
            {
                return await ReturnValidationError(request,
                [
                    new ValidationResult("Could not find active realtime connection to subscribe.")
                ]);
            }

            // With no connections, Guid.Empty is returned. With several, the id returned is the
            // last subscription made.
            var id = Guid.Empty;
            foreach (var connection in realtimeSession.Connections)
            {
                // When ExistingId is given, each connection renews that subscription and the
                // selected panels are not used.
                if (request != null && request.ExistingId.HasValue)
                {
                    id = request.ExistingId.Value;
                    _realtimeStatusSubscriber.Renew(connection, request.ExistingId.Value);
                }
                else
                {
                    id = await _realtimeStatusSubscriber.SubscribeToPanelsAsync(connection, records.Select(e => e.PanelMacAddress), true);
                }
            }

            return Ok(new StartRealtimeStatusResponse() { Id = id, StatusMode = statusMode });
        }

        /// <summary>
        /// Returns an empty StopRealtimeStatusResponse without changing any subscription.
        /// </summary>
        [HttpPost("/api/PanelCommands/StopRealtimeStatus")]
        [RequiresAccessToAnyPartition(Permissions.View_Status)]
        [SwaggerNotDocumented]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<StopRealtimeStatusResponse>> Post()
        {
            return new OkObjectResult(new StopRealtimeStatusResponse());
        }

        // Return list of panels that are online
        [HttpGet("/api/PanelCommands/PanelsOnline")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<PanelsOnlineResponse>> Get()
        {
            // Works out online and offline devices for the session's customer. Offline means an
            // installed, permitted panel that no status source reports as connected.
            using var db = await GetDb();
            var session = await GetAdminSession();
            var stateManager = _panelStateManager;

            // MAC addresses are upper-cased so they can be compared directly with the upper-cased
            // connection lists below.
            var allPanels = await db.Panels.BindCustomer(session.CustomerId).FilterActorByPermission(session, Permissions.View_Status)
                .FilterSoftDeleted()
                .Where(a => a.Installed)
                .Select(a => a.PanelMacAddress.ToUpper())
                .ToListAsync();
            // Connected panels are limited to this customer and to the installed, permitted list,
            // so other customers' panels never appear here.
            var connectedPanels = stateManager
                .ConnectedSync(session.TenantId)
                .Where(a => a.MacAddress != null && a.CustomerId == session.CustomerId && allPanels.Contains(a.MacAddress.ToUpper()))
                .Select(a => a.MacAddress.ToUpper())
                .ToList();
            var connectedGateways = _locksetIntegrationStatusStore.GetAllOnlineGateways(session.TenantId, IntegrationKey.From("Dorma"));
            // Lock gateways from the integration store are added as reported, without checking
            // them against allPanels.
            connectedPanels.AddRange(_locksetIntegrationStatusStore.GetAllOnlineGateways(session.TenantId, IntegrationKey.From("Dorma")));

            // Engage Gateway?
            // We need to club the lock sets into the panels as well since in the Lockset We show panels as well as Online LockSets under the Panels Online.
            try
            {
                // Gateway devices are kept only if they are in allPanels. Connected readers from
                // the second link are added without that check.
                if (_engageLink.Gateway != null)
                    connectedPanels.AddRange((await _engageLink.Gateway.Connected(session.TenantId, session.PartitionScope)).Where(a => allPanels.Contains(a)).ToList());

                // Any exception from either link is swallowed, so the response still returns with
                // whatever was collected before the failure.
                connectedPanels.AddRange((await _odysseyDsrLink.GetAllConnectedDSRs(session.TenantId, session.PartitionScope)));

            }
            catch (Exception)
            {
            }
            // Offline is allPanels minus anything connected. For example, allPanels [A,B,C] and
            // connected [A,G1] give online [A,G1] and offline [B,C].
            return new OkObjectResult(new PanelsOnlineResponse(
                connectedPanels,
                allPanels.Where(a => !connectedPanels.Contains(a)).ToList()));
        }

        /// <summary>
        /// Broadcasts "tableUpdateStatus" to both the panel's partition group and its customer
        /// group, identifying the panel by its upper-cased MAC.
        /// </summary>
        private async Task TableUpdateRealtimeNotification(ProtectorNet.Db.HardwarePanel panel, string message)
        {
            _realtimeContext.Clients.Groups(["partition::" + panel.PartitionId, "customer::" + panel.CustomerId]).SendAsync("tableUpdateStatus", panel.PanelMacAddress.ToUpper(), message);

        }

        /// <summary>
        /// Treats null as an empty string and returns lowercase hex of the SHA-256 digest. The
        /// result is always 64 characters, two for each of the 32 hash bytes.
        /// </summary>
        private string ComputeSha256(string input)
        {
            if (input is null) input = string.Empty;
            using var sha = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(input);
            var hash = sha.ComputeHash(bytes);
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

      
    }
}
