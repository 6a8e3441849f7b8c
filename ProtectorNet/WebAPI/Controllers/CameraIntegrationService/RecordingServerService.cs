/*
 * Exposes HTTP endpoints that turn entries from the unknown recording server list into registered
 * RecordingServer records, and that manage those records afterwards. Each action gets the admin
 * session and a tenant database, filters by permission, edits entities and saves them. After
 * saving, if the server has a live session in the recording session store, the action sends it an
 * Authorize message. That message carries this side's encoded public key and a fresh secret
 * encrypted with the server's public key. Adding, reauthenticating and replacing each consume one
 * UnknownRecordingServer row and copy its public key, while credential updates push a new
 * discovery config to a connected session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Recording.Services;
using ProtectorNet.CommonActors;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Security;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    /// <summary>
    /// Reachable only when the camera systems feature flag is on and the caller authenticates by
    /// cookie or by one of the two key schemes. Each action also checks partition or actor
    /// permissions itself.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.Cameras)]
    public class RecordingServerService : SydeRo
    {
        /// <summary>
        /// Holds live sessions of connected recording servers, looked up either by tenant and
        /// server id or by public key. A hit decides whether an Authorize message or a config
        /// update can be delivered right away.
        /// </summary>
        private readonly IRecordingSessionStore _recordingSessionStore;
        /// <summary>
        /// Supplies this side's encoded public key and encrypts each new secret with a recording
        /// server's public key, so the secret travels only in encrypted form.
        /// </summary>
        private readonly PKICrypto _pkiCrypto;
        /// <summary>
        /// Is told about each newly added server so that server's snapshot refresh schedule is set
        /// up under the caller's tenant.
        /// </summary>
        private readonly SnapshotService _snapshotService;

        public RecordingServerService(
            IMultiTenantConfigurationManager mtfConfig,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IRecordingSessionStore recordingSessionStore,
            PKICrypto pkiCrypto,
            SnapshotService snapshotService)
            : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
            _pkiCrypto = pkiCrypto;
            _snapshotService = snapshotService;
        }

        /// <summary>
        /// Query for unknown recording servers
        /// </summary>
        [HttpGet("/api/RecordingServers/Unknown")]
        public async Task<IActionResult> QueryUnknownServers([FromQuery] GenericPagedRequest<UnknownRecordingServer> request, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Listing is refused unless the caller holds AddCameraSystems on at least one
            // non-deleted partition. The unknown list itself is not narrowed by partition
            // afterwards.
            if (!await db.Partitions.FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Add_Camera_Systems).AnyAsync(ct))
            {
                return await ReturnValidationError(null, new ValidationResult("No permission to add camera systems"));
            }

            var query = db.UnknownRecordingServers.AsQueryable();
            // Paging comes from the request, with CreatedOn descending supplied as the default
            // ordering, so the newest unknown servers come first.
            var ret = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Descending, nameof(UnknownRecordingServer.CreatedOn)));
            return Ok(ret);
        }

        /// <summary>
        /// Get discovery credentials of recording server
        /// </summary>
        /// <param name="id">Recording Server Id</param>
        [HttpGet("/api/RecordingServers/{Id}/DiscoveryCredentials")]
        public async Task<ActionResult<GenericListResponse<CameraDiscoveryCredential>>> GetDiscoveryCredentials(int id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // A server that exists but is outside the caller's ReadCameraSystems rights gives the
            // same not-found result as a missing id.
            var server = await db.RecordingServers.Include(e => e.DiscoveryCredentials).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Camera_Systems).FirstOrDefaultAsync(e => e.Id == id);

            if (server == null)
                return ReturnNotFoundError(nameof(id), id);

            foreach (var cred in server.DiscoveryCredentials)
            {
                // Each password is replaced by asterisks of the same length, so a 6-character
                // password comes back as ******. No save follows, so the stored value is
                // untouched.
                cred.Password = new string('*', cred.Password.Length);
            }

            return Ok(new GenericListResponse<CameraDiscoveryCredential>(server.DiscoveryCredentials));
        }

        /// <summary>
        /// The attribute demands AddCameraSystems on some partition, and the body check below
        /// narrows that to the chosen PartitionId.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Camera_Systems)]
        [HttpPost("/api/RecordingServers")]
        public async Task<ActionResult<GenericAddResponse>> AddRecordingServer([FromBody] AddRecordingServer request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Validation
            if (!ValidateModelState(out var actionResult))
                return actionResult;

            if (!await ValidatePartitionSelection(request, session, new[] { request.PartitionId }, Permissions.Add_Camera_Systems)) return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoPermissionsToPartition, Permissions.Add_Camera_Systems.ToString())));

            // Find the recording server in the unknown list
            var u = await db.UnknownRecordingServers.FirstOrDefaultAsync(e => e.Id == request.UnknownServerId);
            if (u == null)
                return ReturnNotFoundError(nameof(request.UnknownServerId), request.UnknownServerId);

            // Remove from the unknown list
            db.UnknownRecordingServers.Remove(u);

            // Create a new RecordingServer
            var dto = new RecordingServer
            {
                Name = request.Name,
                IntegratorType = CameraIntegratorType.RecordingServer,
                PartitionId = request.PartitionId,
                TimeZone = request.TimeZone,
                PublicKey = u.PublicKey,
                LastConnection = u.LastUpdated,
                LastConnectionIP = u.IpAddress,
                LastUpdated = DateTime.UtcNow,
                Version = u.Version,
                DiscoveryMode = request.CameraDiscoveryMode,

                Secret = Guid.NewGuid().ToString(),
                DiscoveryCredentials = request.Credentials,
                EnableServerTimeSync = true,
                TimeSyncInterval = 10,
                EnableSnapshotRefresh = true,
                SnapshotRefreshInterval = 60,
                SnapshotUseNotification = true
            };

            // The time zone is checked after the entity is built. Nothing has been saved yet, so
            // an unknown name leaves the unknown row and the database unchanged when the context
            // is disposed.
            var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            if (tz == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound, new[] { "TimeZone" }));

            // The new server takes its public key, version and last connection details from the
            // unknown row and gets a new GUID secret. Time sync and snapshot refresh are turned on
            // with fixed intervals.
            db.RecordingServers.Add(dto);

            // Create and save some default schedules
            var anySchedules = await db.RecordingSchedules.FilterSoftDeleted().AnyAsync(e => e.PartitionId == request.PartitionId);

            // Defaults are created only when the partition has no non-deleted schedule. A second
            // server added to the same partition therefore reuses the existing schedules instead
            // of adding another pair.
            if (!anySchedules)
            {
                // If no schedules currently exist in DB, create always and on motion schedules

                db.RecordingSchedules.Add(DefaultSchedules.CreateAlwaysRecord(request.PartitionId));
                db.RecordingSchedules.Add(DefaultSchedules.CreateRecordOnMotion(request.PartitionId));
            }

            // Save the database
            await _adminActivityFactory.SaveLinked(db, dto, ActivityType.Added);

            // Send the connection request to the recording server if it has signed in
            if (_recordingSessionStore.TryGetSessionByPublicKey(dto.PublicKey, out var rs))
            {
                // This runs after the save because dto.Id is only assigned when the row is
                // inserted. If the server has no live session, no message is sent and the add
                // still succeeds.
                await rs.Connection.Authorize(dto.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(dto.PublicKey, dto.Secret));
            }

            // Uses the saved entity, so the schedule is keyed by a real id.
            _snapshotService.UpdateSchedule(session.TenantId, dto);
            return Ok(new GenericAddResponse()
            {
                Id = dto.Id
            });
        }

        /// <summary>
        /// Rebinds an existing server to new credentials. The unknown row whose ExistingId points
        /// at this server supplies the public key, and a fresh secret replaces the old one. Both
        /// are saved before the connected session is sent the Authorize message.
        /// </summary>
        [HttpPost("/api/RecordingServers/{Id}/Reauthenticate")]
        public async Task<ActionResult<GenericUpdateResponse>> Reauthenticate([FromRoute] int id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var server = await db.RecordingServers.Include(e => e.DiscoveryCredentials).Include(e => e.Partition).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == id);

            if (server == null)
                return ReturnNotFoundError(nameof(id), id);

            // Find a matching UnknownRecordingServer session that has signed in
            var matchingUnknownR = await db.UnknownRecordingServers.FirstOrDefaultAsync(e => e.ExistingId == server.Id);

            // Without an unknown row tied to this server there is no new key to adopt, so nothing
            // changes.
            if (matchingUnknownR == null)
                return await ReturnValidationError($"No UnknownServer record found for server to reauthenticate with");

            server.PublicKey = matchingUnknownR.PublicKey;
            server.Secret = Guid.NewGuid().ToString();
            server.LastUpdated = DateTime.UtcNow;

            // Remove the unknown server
            db.UnknownRecordingServers.Remove(matchingUnknownR);
            // The save happens before the session lookup. When no live session is found, the error
            // is returned with the new key and secret already stored and the unknown row already
            // removed.
            await db.SaveChangesAsync();

            // The session is looked up by the newly copied key, which is the same value now held
            // in server.PublicKey.
            if (_recordingSessionStore.TryGetSessionByPublicKey(matchingUnknownR.PublicKey, out var rs))
            {
                await rs.Connection.Authorize(server.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(server.PublicKey, server.Secret));
            }
            else
            {
                return await ReturnValidationError($"Recording Server must be connected to server to reauthenticate");
            }

            return Ok(new GenericUpdateResponse(id, 1));
        }

        /// <summary>
        /// Replace an existing recording server with a different recording server, this will keep all schedules
        /// </summary>
        /// <param name="id">Id of recording server to be replaced</param>
        /// <param name="unknownServerId">Id for the unknown recording server</param>
        [HttpPost("/api/RecordingServers/{Id}/Replace/{UnknownServerId}")]
        public async Task<ActionResult<GenericUpdateResponse>> Replace([FromRoute] int id, [FromRoute] int unknownServerId)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var server = await db.RecordingServers.Include(e => e.DiscoveryCredentials).Include(e => e.Partition).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == id);

            // Check we have control of the existing recording server
            if (server == null)
                return ReturnNotFoundError(nameof(id), id);

            // Check that server is not currently connected
            if (_recordingSessionStore.TryGetSession(session.TenantId, server.Id, out _))
            {
                // The old server must have no live session under this tenant and id before its
                // record is rekeyed.
                return await ReturnValidationError($"Existing Recording Server must be not connected to server to replace");
            }

            // Find the unknown recording server
            var u = await db.UnknownRecordingServers.FirstOrDefaultAsync(e => e.Id == unknownServerId);

            // Any unknown row may be used here, matched only by its own id. Reauthenticate instead
            // requires the row's ExistingId to point at the server.
            if (u == null)
                return await ReturnValidationError($"No UnknownServer record found for server to reauthenticate with");

            // The record keeps its id, partition and everything linked to it, and only the key,
            // secret and timestamp change. This is how the schedules survive the swap.
            server.PublicKey = u.PublicKey;
            server.Secret = Guid.NewGuid().ToString();
            server.LastUpdated = DateTime.UtcNow;

            // Remove the unknown server
            db.UnknownRecordingServers.Remove(u);
            // As in Reauthenticate, the change is saved before the new server's connection is
            // checked, so the error below leaves the swap already stored.
            await db.SaveChangesAsync();

            // Check that the new recording server is connected
            if (!_recordingSessionStore.TryGetSessionByPublicKey(u.PublicKey, out var rs))
            {
                return await ReturnValidationError($"New Recording Server must be connected to server to replace");
            }

            // The secret is encrypted with the newly adopted public key, so only the new server
            // can read it.
            await rs.Connection.Authorize(server.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(server.PublicKey, server.Secret));

            return Ok(new GenericUpdateResponse(id, 1));
        }

        /// <summary>
        /// Update the discovery credentials of a recording server
        /// </summary>
        /// <param name="id">Recording Server Id</param>
        [HttpPut("/api/RecordingServers/{Id}/DiscoveryCredentials")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDiscoveryCredentials([FromRoute] int id, [FromBody] UpdateDiscoveryCredentials request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Model state validation
            if (!ValidateModelState(out var validationResult))
                return validationResult;

            var server = await db.RecordingServers.Include(e => e.DiscoveryCredentials).Include(e => e.Partition).FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Edit_Camera_Systems).FirstOrDefaultAsync(e => e.Id == id);

            // Check valid server id
            if (server == null)
                return ReturnNotFoundError(nameof(id), id);

            // The mode is applied unconditionally, even when the credential list is empty.
            server.DiscoveryMode = request.Mode;
            foreach (var credential in request.Credentials)
            {
                // An entry with no id, or id 0, is new. It is added only when both name and
                // password are non-empty and is otherwise skipped without an error.
                if (!credential.Id.HasValue || credential.Id.Value == 0) // Addition
                {
                    if (!string.IsNullOrEmpty(credential.Name) && !string.IsNullOrEmpty(credential.Password))
                        server.DiscoveryCredentials.Add(new CameraDiscoveryCredential() { Username = credential.Name, Password = credential.Password });
                }
                else // Update
                {
                    // An existing entry sent with an empty password keeps both its stored username
                    // and its stored password.
                    if (!string.IsNullOrEmpty(credential.Password)) // if password not empty, change password
                    {
                        var matchedCred = server.DiscoveryCredentials.FirstOrDefault(e => e.Id == credential.Id.Value);

                        // An id that is not among this server's credentials stops the whole
                        // request before anything is saved.
                        if (matchedCred == null)
                            return await ReturnValidationError(nameof(credential.Id), new ValidationResult($"Failed to find credential with id {credential.Id}"));

                        matchedCred.Username = credential.Name;
                        matchedCred.Password = credential.Password;
                    }
                }
            }

            // Get the serial numbers of all cameras that are bound to this recording server
            var cameraIds = await db.LocalCameras.FilterSoftDeleted()
                .Where(e => e.HardDelete && e.CameraIntegratorId == id)
                .Select(e => e.SerialNumber)
                .ToListAsync();

            // Stored credentials (non-zero id) that are missing from the request are deleted,
            // while entries added above still have id 0 and are kept. Example: with stored ids 3
            // and 5 and a request holding id 3 plus one new entry, 5 is removed, 3 is updated and
            // the new one is inserted.
            var toRemove = server.DiscoveryCredentials.Where(e => e.Id != 0 && !request.Credentials.Any(f => e.Id == f.Id)).ToList();

            foreach (var remove in toRemove)
                server.DiscoveryCredentials.Remove(remove);

            // Get the customerId
            var customer = await db.Customers.FirstOrDefaultAsync(e => e.Id == server.Partition.CustomerId);
            // This stays null when the server has no live session, and the response then carries
            // no config id.
            Guid? configId = null;

            // Prepair discovery config if recording server is connected
            if (_recordingSessionStore.TryGetSession(session.TenantId, server.Id, out var rs) && rs is RecordingSession lrs)
            {
                // A fresh id tags this config update. It is recorded on the session against the
                // admin's user name and returned to the caller.
                configId = Guid.NewGuid();
                // The config is built from the edited but not yet saved server, its customer and
                // the serials of the bound cameras that have HardDelete set.
                lrs.Config.Update(configId.Value, server, customer, cameraIds);
                lrs.AddConfigToken(session.UserName, configId.Value);
            }

            // Save the database
            var res = await db.SaveChangesAsync();

            // The response gives the server id and the config id, which is null when nothing was
            // pushed to a session.
            return Ok(new CameraConfigResponse()
            {
                Id = id,
                ConfigId = configId
            });
        }
    }
}
