/*
 * Turns stored JSON into lock settings and credential counts, checks lock serial strings, and
 * builds a vendor gateway port together with a query context for one integration. The static
 * helpers never throw on bad JSON; they fall back to null or zero, so callers must handle those
 * results. ResolvePortAsync is the only member that uses the instance's _crypto, and it fills the
 * context from both the caller's session and the stored integration config. The nested classes are
 * the request and response shapes for gateway, lockset, time zone and gateway-database endpoints.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using System;                                                      // DateTime
using System.Collections.Generic;                                   // Preview items
using System.Linq;                                                 // LINQ ops
using System.Threading.Tasks;                                      // async

namespace ProtectorNet.WebServices.LocksetService
{
    public partial class LocksetIntegrationDeviceController : SydeRo
    {        
        /// <summary>
        /// Returns null when the input is blank, malformed, or its root is not a JSON object. A
        /// nested "lockSettings" object is preferred; otherwise the whole payload is read as flat
        /// settings. Property matching ignores case, so "unlockTime" binds to UnlockTime, and any
        /// field that is absent keeps its LocksetSettingsDto default.
        /// </summary>
        private static LocksetSettingsDto ReadSettingsFromPayload(string payloadJson)
        {
            if (string.IsNullOrWhiteSpace(payloadJson)) return null;
            try
            {
                var opts   = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var root   = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(payloadJson, opts);
                // A root array or string would make the object deserialization throw, so it is
                // turned away here with null instead.
                if (root.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
                // Try nested lockSettings key first, then flat
                if (root.TryGetProperty("lockSettings", out var ls))
                    return System.Text.Json.JsonSerializer.Deserialize<LocksetSettingsDto>(ls.GetRawText(), opts);
                return System.Text.Json.JsonSerializer.Deserialize<LocksetSettingsDto>(payloadJson, opts);
            }
            catch { return null; }
        }

        private async Task<(ILocksetGatewayPort port, LocksetIntegrationContext ctx)>
            ResolvePortAsync(string integrationKey, LocksetIntegrationConfig config,
                             IServiceScopeFactory scopeFactory,
                             LocksetIntegrationResolver resolver,
                             ILocksetIntegrationContextFactory ctxFactory,
                             HCCustomSession session)
        {
            // The caller uses the port and context after this returns, so the scope they are built
            // from is disposed with the request.
            var scope = scopeFactory.CreateScope();
            HttpContext.Response.RegisterForDispose(scope);
            IServiceProvider sp = scope.ServiceProvider;
            IntegrationKey key = IntegrationKey.From(integrationKey);
            var reg = resolver.Resolve(key);
            // Integrations that have no gateway port factory fail here, before any decryption or
            // context work is done.
            if (reg.Descriptor.GatewayPortFactory == null)
                throw new NotSupportedException($"Integration '{integrationKey}' does not expose a gateway port.");

            // Stored config may be either encrypted or plain; either way, only plaintext reaches
            // the context's ConfigJson.
            string localConfigJson = _crypto.IsEncrypted(config.ConfigJson)
                ? _crypto.Decrypt(config.ConfigJson)
                : config.ConfigJson;

            // The tenant comes from the session, while customer, site, partition and the external
            // site id all come from the stored config row.
            var ctx = ctxFactory.CreateForQuery(sp, key);
            ctx.TenantId = session.TenantId;
            ctx.CustomerId = config.CustomerId;
            ctx.SiteId = config.SiteId;
            ctx.PartitionId = config.PartitionId;
            ctx.ConfigJson = localConfigJson;
            ctx.ExternalSiteId = config.ExternalSiteId;

            return (reg.Descriptor.GatewayPortFactory(sp), ctx);
        }
        // Extract credential count from a JSON plan object
        private static int ExtractCredentialCount(string planJson)
        {
            // Returns the number of entries in the "CredentialIds" array and 0 in every other
            // case: blank or malformed JSON, a missing property, or a non-array value. The
            // property lookup is case-sensitive. Example: {"CredentialIds":[4,9,12]} gives 3, and
            // {"credentialIds":[4]} gives 0.
            if (string.IsNullOrWhiteSpace(planJson)) return 0;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(planJson);
                if (doc.RootElement.TryGetProperty("CredentialIds", out var arr) &&
                    arr.ValueKind == System.Text.Json.JsonValueKind.Array)
                    return arr.GetArrayLength();
            }
            catch { }
            return 0;
        }

        internal static bool
        IsLocksetSerial(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Colons and dashes are removed before trimming, so only leading or trailing spaces
            // are forgiven. Example: "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E", which is 12 hex
            // digits and so is true; "001A-2B3C-4D5" leaves 11 characters and is false.
            var h = s.Replace(":", "").Replace("-", "").Trim();
            return h.Length == 12 &&
                   h.All(Uri.IsHexDigit);
        }

        // ── Time zone ──────────────────────────────────────────────────────────

        public sealed class SetTimezoneRequest
        {
            public string? TimeZoneId { get; set; }
        }

        /// <summary>
        /// Pairs a gateway's vendor identifiers with whether it exists at the vendor and whether it
        /// also exists as a local panel.
        /// </summary>
        public class GatewayResponse
        {
            public string IntegrationKey { get; set; }
            public string ExternalSiteId { get; set; }
            public string ExternalGatewayId { get; set; }
            public string ExternalKey { get; set; }
            public string Name { get; set; }
            public bool IsConnected { get; set; }

            // Existence checks (vendor vs local)
            public bool ExistsInIntegration { get; set; }
            public bool ExistsAsPanel { get; set; }

            // Local panel result (if ExistsAsPanel = true)
            public int? PanelId { get; set; }
            public string? PanelName { get; set; }
            public string Status { get; set; }
            /// <summary>
            /// This reads "InSync" unless a caller sets it to something else.
            /// </summary>
            public string VendorSyncStatus { get; set; } = "InSync";
            public string? SuggestedAction { get; set; }
        }

        /// <summary>
        /// Pairs one vendor lockset with its acceptance state, whether it exists locally as a door,
        /// and a live online snapshot.
        /// </summary>
        public sealed class LocksetResponse
        {
            public string IntegrationKey { get; set; }
            public string ExternalGatewayId { get; set; }       // vendor parent for this lockset
            public string ExternalLocksetId { get; set; }       // vendor id (SRN)
            public string Name { get; set; }

            public bool Accepted { get; set; }

            // Existence checks
            public bool ExistsInIntegration { get; set; }
            public bool ExistsAsDoor { get; set; }

            // Local door result (if ExistsAsDoor = true)
            public int? DoorId { get; set; }
            public string? DoorName { get; set; }
            public bool InSystem { get; set; }

            // Live status snapshot
            public bool IsOnline { get; set; }
                     

            public LocksetStatuses Status { get; set; }
            public string? SuggestedAction { get; set; }       // guidance for UI (optional)
            
        }

        public class JoinOnRequest
        {
            /// <summary>
            /// This type enforces no range on the value.
            /// </summary>
            public int Minutes { get; set; }
        }

        public sealed class AcceptLocksetRequest
        {
            /// <summary>
            /// Because the member is required, System.Text.Json rejects a request body that lacks
            /// this property, and object initializers must set it.
            /// </summary>
            public required string ExternalLocksetId { get; init; }

        }

        // DTOs for gateway database status polling
        public sealed class GatewayDatabaseStatusResponse
        {
            public GatewayDatabaseStatusDto? DbStatus { get; set; }
            /// <summary>
            /// Starts as an empty list, so a response with no queued items serializes as [] rather
            /// than null.
            /// </summary>
            public List<GatewayDatabaseQueueItemDto> DbQueue { get; set; } = new();
        }

        public sealed class GatewayDatabaseStatusDto
        {
            /// <summary>
            /// Null while no operation is running; Percent and the counts then stay 0.
            /// </summary>
            public int? OperationId { get; set; }
            public string? LockName { get; set; }
            public DateTime? StartedOn { get; set; }
            public string? Message { get; set; }
            public int Percent { get; set; }
            public int AddCount { get; set; }
            public int UpdateCount { get; set; }
            public int DeleteCount { get; set; }
        }

        public sealed class GatewayDatabaseQueueItemDto
        {
            public string LocksetEntityId { get; set; }
            public string Name { get; set; }
            public string Serial { get; set; }
            public DateTime CreatedOn { get; set; }
            public int AddCount { get; set; }
            public int UpdateCount { get; set; }
            public int DeleteCount { get; set; }
            public int CredentialCount { get; set; }
            public int OperationId { get; set; }  // gateway-side OperationId
        }

        public sealed class LocksetSettingsDto
        {
            /// <summary>
            /// These initial values are what ReadSettingsFromPayload yields for any property the
            /// payload leaves out.
            /// </summary>
            public int FunctionType { get; set; } = 0;
            public int UnlockTime { get; set; } = 5;
            public int TamperCount { get; set; } = 9;
            public int ShuntTimer { get; set; } = 90;
            public int ManualPassageDuration { get; set; } = 24;
            public int DoorHeldOpenTime { get; set; } = 60;
        }

        public class UpdateGatewayNameRequest
        {
            public string? Name { get; set; }
        }
    }
}
