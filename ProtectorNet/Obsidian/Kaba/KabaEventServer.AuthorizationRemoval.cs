/*
 * Handles lock work after authorization and removes stale card permissions for each device. On
 * authorization it subscribes to permission events first and, unless SkipDormakabaStatus is set,
 * opens each enabled tenant's database and requests status for every lockset that is not
 * soft-deleted. For removal it compares each device's stored reader assignments with the
 * credentials still granted and passes the stale ones to SyncRemovedPermssions. The failures from
 * all devices are joined into one list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using ProtectorNet.Kaba.DTO.Devices;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.RealTime;
using ProtectorNet.Utilities;

using Newtonsoft.Json;

using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using System.Net.Http;
using ProtectorNet.Security;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Configuration;
using System.Linq;

namespace ProtectorNet.Obsidian.Kaba
{
    public partial class KabaEventServer : IKabaEventServer, IObsidianFeature
    {
        public async Task OnAuthorized()
        {
            // The subscription runs before the config check, so it still happens when the method
            // returns early.
            await SubscribeToPermissionEvents();
            if (_config.SkipDormakabaStatus) return;
            var tenants = _multiTenantConfigManager.GetEnabledTenants();
            foreach (var tenant in tenants)
            {
                // Each tenant has its own database, and the finally block disposes it even when a
                // query or status call throws. Nothing here catches that exception, so it also
                // stops the loop over the remaining tenants.
                var db = await _databaseLocator.LocateDatabase(tenant.Id);
                try
                {
                    // Parent panels are loaded with each lockset, and status requests run one at a
                    // time, awaiting each in turn.
                    var readers = (await db.EvoSaffireLocksets.Include(e => e.ParentPanel).FilterSoftDeleted().Where(e => e is EvoSaffireLockset).ToListAsync());
                    foreach (var reader in readers)
                    {
                        var device = await GetDeviceStatus(tenant.Id, reader);
                    }
                }
                finally
                {
                    (db as IDisposable)?.Dispose();
                }
            }
        }

        /// <summary>
        /// storedAssignments is keyed by device id, and credentials is keyed by integer id. An
        /// empty result means no device batch reported a failure.
        /// </summary>
        public async Task<List<string>> RemoveKabaPermissions(Guid tenantId, MainDatabaseContext db, List<DeviceAssignments> assignments, Dictionary<string, List<EvoSaffireReaderAssignment>> storedAssignments, Dictionary<int, Card> credentials)
        {
            var failedPermissions = new List<string>();
            foreach (var kabaGroup in assignments)
            {
                var kabaDeviceId = kabaGroup.KabaEvoDeviceId;
                // A device with no stored entry gets an empty dictionary, so nothing is removed
                // for it. ToDictionary throws if two stored assignments share a CredentialId.
                var kabaStoredAssignments = storedAssignments.TryGetValue(kabaDeviceId, out var t) ? t.ToDictionary(r => r.CredentialId, r => r) : new Dictionary<string, EvoSaffireReaderAssignment>();
                // Credential ids missing from credentials are ignored. The cards' Kaba credential
                // ids are matched against the stored keys.
                var kabaCredentialIds = new HashSet<string>(kabaGroup.Permissions.SelectMany(p => p.Users).SelectMany(u => u.Credentials).Where(credentials.ContainsKey).Select(id => credentials[id].KabaCredentialId));
                // Example: stored keys {A, B, C}, where C is already removed, and a granted set
                // {A} leave B as the only removal.
                var removedAssignments = kabaStoredAssignments.Where(k => !kabaCredentialIds.Contains(k.Key)).Where(k => k.Value.RequestType != EvoSaffirePermissionRequestType.Remove).Select(k => k.Value).ToList();
                // Skipping here avoids a BulkRequest call and the log lines for devices with
                // nothing to remove.
                if (removedAssignments.Count == 0) continue;
                _logger.LogInformation("EvoSaffire: Queueing device {deviceId} delete {permissionTotal} permissions.", kabaDeviceId, removedAssignments.Count);
                var failures = await SyncRemovedPermssions(tenantId, db, kabaDeviceId, removedAssignments);
                // Example: 10 removals with 3 failure strings logs 7 successes and 3 failures.
                _logger.LogInformation("EvoSaffire: For device {deviceId} deleted {permissionSuccessCount} permissions and failed {permissionFailCount}.", kabaDeviceId, removedAssignments.Count - failures.Count, failures.Count);
                failedPermissions.AddRange(failures);
            }
            return failedPermissions;
        }
    }
}
