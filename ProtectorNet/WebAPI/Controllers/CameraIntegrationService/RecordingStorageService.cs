/*
 * Serves HTTP endpoints that read and change a recording server's storage locations for the
 * caller's tenant. Each action opens the tenant database and loads the admin session. It then
 * narrows RecordingServers to non-deleted servers the session may manage under ManageVMS before it
 * reaches storage rows, so every lookup is scoped the same way. Live disk and usage data comes
 * from the server's open recording session, looked up by tenant id and server id; when there is
 * none, the server is treated as offline. Writes are saved to the database first, then queued on
 * that session's Config under a new config id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.Email;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebServices;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Controllers.Gen1;
using System.Security.Claims;
using ProtectorNet.CacheTools;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    /// <summary>
    /// All actions accept cookie or either key scheme, and the feature gate removes the whole
    /// controller when the ManageVMS vendor flag is off.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.RecordingServer)]
    public class RecordingStorageService : SydeRo
    {
        /// <summary>
        /// Holds the open recording sessions, keyed by tenant and server id. Every live call and
        /// config push in this class depends on finding an entry here.
        /// </summary>
        private readonly IRecordingSessionStore _recordingSessionStore;
        /// <summary>
        /// Used for CreatedOn and LastUpdated, so stamps come from the provider rather than
        /// directly from the system clock.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        public RecordingStorageService(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator dbLocator,
           ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
           IRecordingSessionStore recordingSessionStore, ITimeProvider timeProvider)
           : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
            _timeProvider = timeProvider;
        }
        
        [HttpGet("/api/RecordingServers/{RecordingServerId}/Storage")]
        public async Task<ActionResult<GenericListResponse<RecordingStorage>>> QueryRecordingStorage([FromRoute] int recordingServerId, CancellationToken ct = default)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            // The permission filter runs before SelectMany, so storage of a server the session
            // cannot manage yields an empty list, not an error. Soft-deleted storage rows are
            // filtered out after the flattening.
            var query = await db.RecordingServers
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                        .Where(e => e.Id == recordingServerId)
                        .SelectMany(e => e.Storage)
                        .FilterSoftDeleted()
                        .ToListAsync();
            
            return Ok(new GenericListResponse<RecordingStorage>(query));
        }
        
        [HttpGet("/api/RecordingServers/{RecordingServerId}/LocalStorage")]
        public async Task<ActionResult<GenericListResponse<DiskInformation>>> QueryAvailableLocalStorage([FromRoute] int recordingServerId, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            await using var db = await GetDb();
            
            // The server is loaded only to prove that it exists and that the caller may manage it;
            // the disk list itself comes from the live session.
            var server = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .Where(e => e.Id == recordingServerId)
                .FirstOrDefaultAsync();

            if (server == null)
                return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

            // With no session for this tenant and server, no disk data can be obtained, so an
            // offline validation error is returned instead.
            if (_recordingSessionStore.TryGetSession(session.TenantId, server.Id, out var recSession))
            {
                var storageInformationList = await recSession.Connection.GetStorageDrives();
                return Ok(new GenericListResponse<DiskInformation>(storageInformationList));
            }
            
            return await this.ReturnValidationError(Validation.RecordingServerOffline);
        }
        
        [HttpGet("/api/RecordingServers/{RecordingServerId}/StorageStats")]
        public async Task<ActionResult<GenericListResponse<StorageStats>>> QueryRecordingStorageStats([FromRoute] int recordingServerId, 
            CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            await using var db = await GetDb();
            
            // Cameras are included so that the camera ids in the stats can be matched and named
            // below without another query.
            var server = await db.RecordingServers
                .FilterSoftDeleted()
                .Include(e => e.Cameras)
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .Where(e => e.Id == recordingServerId)
                .FirstOrDefaultAsync();

            if (server == null)
                return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

            if (_recordingSessionStore.TryGetSession(session.TenantId, server.Id, out var recSession))
            {
                var stats = await recSession.Connection.GetStorageStats();

                // A null stats result from the connection is reported the same way as a missing
                // session.
                if (stats == null)
                    return await this.ReturnValidationError(Validation.RecordingServerOffline);

                foreach (var storage in stats)
                {
                    // Keeps only recordings whose camera belongs to this server and is not
                    // deleted, and writes that camera's name into each kept entry. Example:
                    // entries for cameras 3 and 7, where camera 7 has DeletedOn set, leave only
                    // camera 3's entry, which is named.
                    storage.Recordings = storage.Recordings.Where(e =>
                   {
                       var cam = server.Cameras.FirstOrDefault(f => !f.DeletedOn.HasValue && f.Id == e.CameraId);

                       if (cam == null)
                           return false;

                       e.CameraName = cam.Name;
                       return true;
                   }).ToList();
                }

                return Ok(new GenericListResponse<StorageStats>(stats));
            }

            return await this.ReturnValidationError(Validation.RecordingServerOffline);
        }
        
        [HttpGet("/api/RecordingStorage/{id}")]
        public async Task<ActionResult<GenericFindResponse<RecordingStorage>>> FindRecordingStorage([FromRoute] int id, CancellationToken ct = default)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            // The same scoped search as the other lookups. When nothing matches, the response
            // still returns Ok and wraps whatever FirstOrDefaultAsync returned.
            var query = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Storage)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id);
            
            return Ok(new GenericFindResponse<RecordingStorage>(query));
        }

        [HttpPost("/api/RecordingServers/{recordingServerId}/Storage")]
        public async Task<ActionResult<CameraConfigResponse>> AddRecordingStorage([FromRoute] int recordingServerId, AddRecordingStorage request)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            if (!ValidateModelState(out var result))
                return result;

            var server = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .Where(e => e.Id == recordingServerId)
                .FirstOrDefaultAsync();

            if (server == null)
                return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

            // A path is accepted only if normalising it leaves it unchanged. A relative path, or
            // one with "..", resolves differently from the input and is rejected.
            var path = Path.GetFullPath(request.Path);

            if (path != request.Path)
                return await ReturnValidationError("Invalid Path. Please Provide Full Path");

            // Compares against the normalised path among this server's non-deleted rows, so a
            // soft-deleted location's path can be added again.
            var pathExists = await db.RecordingStorage
                .Where(a => a.RecordingServerId == recordingServerId && a.Path == path && a.DeletedOn == null)
                .AnyAsync();
            
            if (pathExists)
            {
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(RecordingStorage.Path) }));
            }

            RecordingSession recSession = null;
            
            // Adding needs a live RecordingSession, both to read the partitions and to push the
            // new config, so an offline server stops the request here.
            if (_recordingSessionStore.TryGetSession(session.TenantId, recordingServerId, out var iSession)
                && iSession is RecordingSession r)
                recSession = r;
            else
            {
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.RecordingServerOffline));
            }
                

            //get local storage

            var storageInformationList = await recSession.Connection.GetStorageDrives();
            // The first partition whose path is a prefix of the requested path is taken as the
            // drive that holds it.
            var driveInformation = storageInformationList.SelectMany(e => e.Partitions).Where(e => request.Path.StartsWith(e.Path)).FirstOrDefault();

            if (driveInformation == null)
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.RecordingStoragePathNotFound, new[] { nameof(RecordingStorage.Path) }));

            // Reserved space must be at least 5% of the partition size. Example: TotalSize 2000
            // requires ReservedSpace of at least 100, so 99 is rejected.
            if (request.ReservedSpace < driveInformation.TotalSize * 0.05)
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.RecordingStorageMinReservedSpace, new[] { nameof(RecordingStorage.ReservedSpace) }));

            var newStorage = new RecordingStorage
            {
                Name = request.Name,
                Type = request.Type,
                Path = request.Path,
                ReservedSpace = request.ReservedSpace,
                CreatedOn = _timeProvider.UtcNow(),
                LastUpdated = _timeProvider.UtcNow(),
                RecordingServerId = recordingServerId,
                MaxAge = request.MaxAge
            };
            
            db.RecordingStorage.Add(newStorage);
            // The activity record is created on the same context, so it is written by the same
            // SaveChangesAsync as the new row.
            _adminActivityFactory.Create(db, newStorage, ActivityType.Added);
            
            // Saving before the push gives newStorage its database Id, which the config and the
            // response both carry.
            await db.SaveChangesAsync();

            
            Guid? configId = null;
            configId = Guid.NewGuid();
            // The token ties the new config id to the user, and the id is returned as ConfigId so
            // the client can match it to the pushed change.
            recSession.AddConfigToken(session.UserName, configId.Value);
            recSession.Config.Add(configId.Value, newStorage);
            
            return Ok(new CameraConfigResponse { Id = newStorage.Id, ConfigId = configId });
        }
        
        [HttpDelete("/api/RecordingStorage/{id}")]
        public async Task<ActionResult<DeleteStorageResponse>> DeleteRecordingStorage([FromRoute] int id)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            if (!ValidateModelState(out var result))
                return result;

            // Same scoped lookup as FindRecordingStorage; a missing, deleted or unpermitted row
            // returns not found.
            var storage = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Storage)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id);

            if (storage == null)
                return ReturnNotFoundError(nameof(id), id);

            // Removal works in two stages. While the directory exists, the first call only
            // disables the storage, and a later call on a disabled storage is refused. Once the
            // directory is gone, the row is soft deleted.
            if (Directory.Exists(storage.Path))
            {
                if (storage.Disabled)
                {
                    return await ReturnValidationError("Storage path must be deleted before storage can be fully removed.");
                }

                storage.Disabled = true;
                _adminActivityFactory.Create(db, storage,ActivityType.Modified);
                
            }
            else
            {
                storage.DoSoftDelete();
                _adminActivityFactory.Create(db, storage,ActivityType.Deleted);
            }

            // LastUpdated is stamped in both branches before the single save.
            storage.LastUpdated = _timeProvider.UtcNow();
            var result2 = await db.SaveChangesAsync();
            
            Guid? configId = null;
            if (_recordingSessionStore.TryGetSession(session.TenantId, storage.RecordingServerId, out var iSession)
            && iSession is RecordingSession recSession)
            {
                configId = Guid.NewGuid();
                recSession.AddConfigToken(session.UserName, configId.Value);
                
                // A soft-deleted row is sent to the server as a storage deletion. A disabled row
                // is sent as an update so the server sees the Disabled flag.
                if (storage.Deleted)
                    recSession.Config.DeleteStorage(configId.Value, storage.Id);
                else
                    recSession.Config.Update(configId.Value, storage);
            }

            // Disabled is true exactly when the row was only disabled and not deleted. ConfigId
            // stays null if the server had no session.
            return Ok(new DeleteStorageResponse { Id = id, ConfigId = configId, Disabled = !storage.Deleted });
        }

        [HttpPut("/api/RecordingStorage/{id}")]
        public async Task<ActionResult<CameraConfigResponse>> UpdateRecordingStorage([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            if (!ValidateModelState(out var result))
                return result;

            var storage = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Storage)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id);

            if (storage == null)
                return ReturnNotFoundError(nameof(id), id);

            // A Path change is checked only for being a full path here; no partition lookup is
            // done for it.
            var pathUpdate = request.Properties.Where(e => e.Name == nameof(RecordingStorage.Path)).FirstOrDefault();
            if (pathUpdate is not null)
            {
                var path = Path.GetFullPath(pathUpdate.Value.ToString());

                if (path != pathUpdate.Value.ToString())
                    return await ReturnValidationError("Invalid Path. Please Provide Full Path");
            }
            
            // The ReservedSpace property is found by case-insensitive name, and only its presence
            // triggers the live partition check below.
            var reservedSpaceUpdate = request.Properties.Where(e => e.Name.ToLower() == nameof(RecordingStorage.ReservedSpace).ToLower()).FirstOrDefault();
            if (reservedSpaceUpdate is not null)
            {
                RecordingSession recSession = null;

                if (_recordingSessionStore.TryGetSession(session.TenantId, storage.RecordingServerId, out var iSession)
                    && iSession is RecordingSession r)
                    recSession = r;
                else
                {
                    return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.RecordingServerOffline));
                }


                //get local storage

                var storageInformationList = await recSession.Connection.GetStorageDrives();
                // The partition is found from the storage's current Path, because the request
                // properties are not bound to the entity until after this block.
                var driveInformation = storageInformationList.SelectMany(e => e.Partitions).Where(e => storage.Path.StartsWith(e.Path)).FirstOrDefault();

                if (driveInformation == null)
                    return await BaseController.ReturnValidationError(request, new ValidationResult("Unable to find partition that matches the path.", new[] { nameof(RecordingStorage.Path) }));

                // The value is parsed as a whole number, so a value that is not an integer makes
                // Int64.Parse throw. The minimum is the same 5% rule as when adding.
                var newReservedSpace = Int64.Parse(reservedSpaceUpdate.Value.ToString());

                if (newReservedSpace < driveInformation.TotalSize * 0.05)
                    return await BaseController.ReturnValidationError(request, new ValidationResult("Reserved Space must be at least 5% of the partition's total space.", new[] { nameof(RecordingStorage.ReservedSpace) }));
            }

            // Binding happens only after every check has passed, so a rejected request leaves the
            // tracked entity unchanged and nothing is saved.
            await ModelBinder.ModelBinder.Bind(storage, request.Properties, db);

            storage.LastUpdated = _timeProvider.UtcNow();
            
            _adminActivityFactory.Create(db, storage, ActivityType.Modified);
            
            var result2 = await db.SaveChangesAsync();

            Guid? configId = null;
            
            // Unlike the check above, a missing session here does not fail the request: the change
            // stays saved and ConfigId is returned as null.
            if (_recordingSessionStore.TryGetSession(session.TenantId, storage.RecordingServerId, out var iSession2)
             && iSession2 is RecordingSession recSession2)
            {
                configId = Guid.NewGuid();
                recSession2.AddConfigToken(session.UserName, configId.Value);
                recSession2.Config.Update(configId.Value, storage);
            }

            return Ok(new CameraConfigResponse { Id = id, ConfigId = configId });
        }

        [HttpPost("/api/RecordingStorage/{storageId}/Resync")]
        public async Task<ActionResult<GenericAddResponse>> ResyncRecordingDatabase(
            [FromRoute] int storageId)
        {
            await using var db = await GetDb();
            var session = await GetAdminSession();

            // The storage must exist, not be deleted and belong to a manageable server before any
            // resync is sent.
            var storage = await db.RecordingServers
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Camera_Systems)
                .SelectMany(e => e.Storage)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == storageId);

            if (storage == null)
                return ReturnNotFoundError(nameof(storageId), storageId);

            RecordingSession recordingSession = null;

            if (_recordingSessionStore.TryGetSession(session.TenantId, storage.RecordingServerId, out var iSession)
                && iSession is RecordingSession r)
            {
                recordingSession = r;
            }
            
            // When the server has no session, no resync is sent, yet the action still returns Ok
            // with the storage id.
            if (recordingSession != null)
            {
                await recordingSession.Connection.ResyncStorage(storageId);                
            }

            return Ok(new GenericAddResponse{ Id = storageId });
        }
    }
}
