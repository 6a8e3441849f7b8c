/*
 * Exposes HTTP endpoints for managing alarm servers in the tenant database, including the queue of
 * unknown servers that are waiting to be adopted. Each action opens the tenant database with GetDb
 * and reads the caller's admin session. Queries skip soft-deleted rows and are narrowed by the
 * caller's permissions. Adding, re-authorising and replacing all follow the same steps: copy the
 * public key from a queued UnknownAlarmServer row, generate a fresh secret, remove the queue row,
 * save, and then, if a live RENBELIX session holds that key, send it the server id and the encrypted
 * secret. Deleting walks the server's panels, soft-deletes everything under each one, records
 * admin activity, clears status-tracker entries and closes any open RENBELIX connection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.RENBELIX;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    /// <summary>
    /// Every action needs one of the three listed authentication schemes. The whole controller is
    /// switched off when the AlarmPanels vendor feature flag is disabled.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.RENBELIX)]
    public class AlarmServerService : SydeRo
    {
        /// <summary>
        /// Holds the live RENBELIX connections, looked up by tenant and server id or by public key. It
        /// is used to push authorisation to a server and to close its connection on delete.
        /// </summary>
        private readonly IDSCSessionStore _renbelixSessionStore;
        /// <summary>
        /// Provides this service's own encoded public key, and encrypts a server's secret with that
        /// server's public key.
        /// </summary>
        private readonly PKICrypto _pkiCrypto;
        /// <summary>
        /// Holds per-tenant status entries keyed by category and entity id. Deletes remove entries
        /// from it, and the find action reads from it.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Resolves the alarm command for a panel type, so each panel can be disconnected before it
        /// is deleted.
        /// </summary>
        private readonly IAlarmFactory _alarmFactory;

        public AlarmServerService(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
            IDSCSessionStore renbelixSessionStore, PKICrypto pkiCrypto, IStatusTracker statusTracker, IAlarmFactory alarmFactory) :
            base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _renbelixSessionStore = renbelixSessionStore;
            _pkiCrypto = pkiCrypto;
            _statusTracker = statusTracker;
            _alarmFactory = alarmFactory;
        }

        /// <summary>
        /// Add alarm server from the unknown server queue
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [RequiresAccessToAnyPartition(Permissions.Add_AlarmServers)]
        [RequiresSysAdmin]
        [HttpPost("/api/AlarmServers")]
        public async Task<ActionResult<GenericAddResponse>> AddAlarmServer([FromBody] AddAlarmServerRequest request)
        {
            // Opens the tenant database and reads the session before model validation. An invalid
            // request therefore returns before any data is read.
            using var db = await GetDb();
            var session = await GetAdminSession();
            if (!ValidateModelState(out var errorResult)) return errorResult;

            // Finds the queued unknown server that the request wants to adopt. A missing id
            // returns a not-found error for UnknownServerId.
            UnknownAlarmServer? unknown = await db.UnknownAlarmServers.FirstOrDefaultAsync(e => 
                    e.Id == request.UnknownServerId);
            if (unknown == null)
            {
                return ReturnNotFoundError("UnknownServerId", request.UnknownServerId);
            }

            // This removal is only tracked in the context. If the time-zone check below fails, the
            // context is disposed without SaveChangesAsync, so the queue row survives.
            db.UnknownAlarmServers.Remove(unknown);
            // Always builds a RENBELIXAlarmServer and stores the requested panel type in AlarmType. It
            // takes the key, last contact time and IP from the queue row, and its secret is a new
            // GUID string.
            var server = new RENBELIXAlarmServer()
            {
                Name = request.Name,
                TimeZone = request.TimeZone,
                PublicKey = unknown.PublicKey,
                LastConnection = unknown.LastUpdated,
                LastConnectionIP = unknown.IpAddress,
                LastUpdated = DateTime.UtcNow,
                Secret = Guid.NewGuid().ToString(),
                AlarmType = request.AlarmPanelType
            };

            // Looks up the time zone by standard name. An unmatched name gives a validation error
            // on the TimeZone field and adds nothing.
            var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            if (timeZone == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.TimeZoneNotFound,
                    new[] { "TimeZone" }));
            }

            db.RENBELIXAlarmServers.Add(server);
            // Saving first makes the database assign server.Id. Both the linked activity record
            // and the Authorize message need that id.
            await db.SaveChangesAsync();
            await _adminActivityFactory.SaveLinked(db, server, ActivityType.Added);

            // Authorisation is sent only if the adopted server is connected right now. Otherwise
            // the server is still saved and this call sends nothing to it.
            if (_renbelixSessionStore.TryGetSessionByPublicKey(server.PublicKey, out var renbelixSession))
            {
                // Sends the new id, this service's public key, and the secret encrypted with the
                // server's public key.
                await renbelixSession.Connection!.Authorize(server.Id, _pkiCrypto.EncodePublicKey(),
                    _pkiCrypto.Encrypt(server.PublicKey, server.Secret));
            }

            return Ok(new GenericAddResponse() { Id = server.Id });
        }

        /// <summary>
        /// Delete RENBELIXAlarmServer from system
        /// </summary>
        /// <param name="id"></param>
        /// <response code="200">Response: (<see cref="GenericDeleteResponse"/>) </response>
        /// <response code="404">Response: <see cref="GenericNotFoundResponse"/></response>
        /// <returns></returns>
        [HttpDelete("/api/alarmServers/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_AlarmServers)]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [RequiresSysAdmin]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteAlarmServer([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Panels are included so the loop below can walk them. The permission filter makes an
            // inaccessible server return 404, the same as a missing one.
            var server = await db.AlarmServers
                .Where(a => a.Id == id).FilterSoftDeleted()
                .Include(a => a.AlarmPanels)
                .FilterGlobalByPermission(session, Permissions.Delete_AlarmServers)
                .FirstOrDefaultAsync();

            if (server == null) return NotFound(id);

            // Iterates over a separately loaded list of the panels that are not yet deleted, so
            // changes made inside the loop do not affect the iteration.
            foreach (var panel in await db.AlarmServers.Where(a => a.Id == server.Id)
                .SelectMany(a => a.AlarmPanels).FilterSoftDeleted().ToListAsync())
            {
                // Panel types with no registered command skip the disconnect step but are still
                // soft-deleted.
                var ixroViamand = _alarmFactory.GetIxroViamand(panel.Type);
                if (ixroViamand != null)
                {
                    await ixroViamand.DisconnectPanel(panel);
                }

                // For each panel, loads the partitions, zones and access codes that are not yet
                // deleted and marks them soft-deleted. Nothing is written until the single save
                // below.
                var alarmPartitions = await db.AlarmPartitions.FilterSoftDeleted()
                    .Where(e => e.AlarmPanelId == panel.Id)
                    .ToListAsync();
                foreach (var item in alarmPartitions)
                {
                    item.DoSoftDelete();
                }
                var alarmZones = await db.AlarmZones.FilterSoftDeleted()
                    .Where(e => e.AlarmPanelId == panel.Id)
                    .ToListAsync();
                foreach (var item in alarmZones)
                {
                    item.DoSoftDelete();
                }
                var alarmAccessCodes = await db.AlarmAccessCodes.FilterSoftDeleted()
                    .Where(e => e.AlarmPanelId == panel.Id)
                    .ToListAsync();
                foreach (var item in alarmAccessCodes)
                {
                    item.DoSoftDelete();
                }

                panel.DoSoftDelete();
                // The panel's deletion activity is added to the same context, so it commits
                // together with the soft deletes.
                _adminActivityFactory.Create(db, panel, ActivityType.Deleted);
                // Removes the panel's live status entry for this tenant.
                _statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.AlarmPanel, panel.Id);
            }

            // The server itself is soft-deleted last, after all of its panels.
            server.DoSoftDelete();
            _adminActivityFactory.Create(db, server, ActivityType.Deleted);
            // This one SaveChangesAsync commits every soft delete and activity entry from this
            // request.
            await db.SaveChangesAsync();

            // Only RENBELIX servers appear in the session store, looked up by tenant and route id. Once
            // the deletion is committed, the remote link is removed and the connection is closed.
            if (server is RENBELIXAlarmServer &&
                _renbelixSessionStore.TryGetSession(session.TenantId, id, out var openSession) &&
                openSession.Connection != null)
            {
                await openSession.Connection.RemoveWebServerLink(id);
                openSession.Connection.CloseConnection();
            }
            // The server's status entry is removed even when no session was open.
            _statusTracker.RemoveStatusEntity(session.TenantId, StatusEntityCategory.AlarmServer, id);

            return Ok(new GenericDeleteResponse());
        }

        /// <summary>
        /// Query AlarmPanels by Alarmlntegrator
        /// </summary>
        /// <remarks> RENBELIXAlarmPanel </remarks>
        /// <remarks>This API supports generic query parameters <see cref="PagedRequestWithFilter"/></remarks>
        /// <param name="Id"></param>
        /// <param name="request"></param>
        /// <returns>(<see cref="GenericPagedResponse{AlarmPanel}"/>)</returns>
        [HttpGet("/api/AlarmServers/{Id}/alarmpanels")]
        public async Task<ActionResult<IPagedResultSet<RENBELIXAlarmPanel>>> QueryAlarmPanelsByServer([FromRoute] int id,
            [FromQuery] QueryRENBELIXAlarmPanelsByIntegrator request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // SelectMany flattens the panels of the one matching server, and the second
            // FilterSoftDeleted applies to those panels. A missing or inaccessible server gives an
            // empty page, not a 404.
            var query = db.AlarmServers.FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FilterGlobalByPermission(session, Permissions.View_AlarmServers,
                    Permissions.Edit_AlarmServers)
                .SelectMany(a => a.AlarmPanels).FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // When the caller gives no ordering, results are sorted by Name ascending. The same
            // default is also passed to DefaultPagedResponse.
            if (request.OrderByDefintion == null || request.OrderByDefintion.Count == 0)
            {
                request.OrderByDefintion = new List<OrderByDefinition>() { new OrderByDefinition(OrderByDirection.ASC, "Name") };
            }

            var status = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.AlarmPanel);

            var result = await DefaultPagedResponse(query,
                request,
                new OrderByDefinition(OrderByDirection.ASC, "Name"));

            return Ok(result);
        }

        /// <summary>
        /// Get alarm server
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ServiceReturnType(typeof(GenericFindResponse<RENBELIXAlarmServer>))]
        [HttpGet("/api/alarmservers/{Id}")]
        public async Task<ActionResult<GenericFindResponse<RENBELIXAlarmServer>>> GetRENBELIXAlarmServer([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Panels are included so the response can carry them alongside the server.
            var alarmServer = await db.AlarmServers.Where(a => a.Id == id)
                .FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.View_AlarmServers,
                    Permissions.Edit_AlarmServers)
                .Include(e => e.AlarmPanels).FirstOrDefaultAsync();
            if (alarmServer == null) return NotFound(id);

            // The status is read with "as", so it is null when there is no entry or the entry has
            // another type. The response is still built with that null.
            var status = _statusTracker
                .Get(session.TenantId, StatusEntityCategory.AlarmServer, alarmServer.Id) as AlarmServerStatusEntity;

            return Ok(new GetAlarmServerResponse(alarmServer, status));
        }

        /// <summary>
        /// Query alarm servers
        /// </summary>
        /// <remarks> <see cref="RENBELIXAlarmServer"/> </remarks>
        /// <remarks>This API supports generic query parameters <see cref="PagedRequestWithFilter"/></remarks>
        /// <returns>(<see cref="GenericPagedResponse{AlarmServer}"/>)</returns>
        [HttpGet("/api/AlarmServers")]
        public async Task<ActionResult<IPagedResultSet<RENBELIXAlarmServer>>> QueryAlarmServers([FromQuery] QueryAlarmServers request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // The query is cast to the base type and then projected, so list results carry only
            // Id, AlarmType and Name. Keys, secrets and panels are not returned.
            var query = ((IQueryable<AlarmServer>)db.AlarmServers
                .Include(e => e.AlarmPanels).FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.View_AlarmServers,
                    Permissions.Edit_AlarmServers)
                .OptionalFilter(request.Filter))
                .Select(e=> new RENBELIXAlarmServer()
                {
                    Id = e.Id,
                    AlarmType = e.AlarmType,
                    Name = e.Name
                });


            var result = await DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.ASC, "Name"));

            return Ok(result);
        }

        /// <summary>
        /// Edit RENBELIXAlarmServer
        /// </summary>
        /// <param name="id"></param>
        /// <param name="request"></param>
        /// <response code="200">Response: <see cref="GenericUpdateResponse"/></response>
        /// <response code="404">Response: <see cref="GenericNotFoundResponse"/></response>
        /// <returns></returns>
        [HttpPut("/api/alarmServers/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_AlarmServers)]
        [RequiresSysAdmin]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateAlarmServer([FromRoute] int id,
            [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Only servers the caller may edit with EditAlarmIntegrationPanels are found.
            var result = await db.AlarmServers.Where(a => a.Id == id)
                .FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.Edit_AlarmServers)
                .FirstOrDefaultAsync();
            if (result == null)
            {
                // A missing or inaccessible server returns a validation error on Id rather than a
                // 404.
                return await ReturnValidationError(request, new ValidationResult(Validation.CameraIntegratorNotFound,
                    new[] { "Id" }));
            }

            // Copies the request properties onto the tracked entity, skipping any property named
            // Password (compared case-insensitively).
            await ModelBinder.ModelBinder.Bind(result,
                request.Properties.Where(a => !string.Equals(a.Name, "Password", StringComparison.CurrentCultureIgnoreCase)).ToArray(),
                db);

            // The edit activity is added before validation. It is persisted only if validation
            // passes, because the only save is inside the branch.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            // When Validate fails, its results are kept in LastValidationResults and returned
            // below. On success the response body is a RENBELIXAlarmServer that carries only the Id.
            if (Validate(result))
            {
                await db.SaveChangesAsync();

                return Ok(new RENBELIXAlarmServer() { Id = id });
            }

            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
        

        /// <summary>
        /// Reauthenticate remote server
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost("/api/AlarmServers/{Id}/Reauthenticate")]
        public async Task<ActionResult<GenericUpdateResponse>> Reauthenticate([FromRoute] int id)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // There is no attribute here. Access comes only from filtering by
            // EditAlarmIntegrationPanels, and an inaccessible server returns not-found.
            var server = await db.RENBELIXAlarmServers.FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.Edit_AlarmServers)
                .FirstOrDefaultAsync(e=> e.Id == id);

            if (server == null)
            {
                return ReturnNotFoundError("id", id);
            }

            // Needs a queue row whose ExistingId points at this server. Without one,
            // re-authorisation returns a validation error.
            var unknown = await db.UnknownAlarmServers.FirstOrDefaultAsync(e =>
                e.ExistingId == server.Id);

            if (unknown == null)
            {
                return await ReturnValidationError("No UnknownServer record found for server to reauthenticate with");
            }

            // Takes the queued key and a fresh secret, drops the queue row, and commits, all
            // before the connection check.
            server.PublicKey = unknown.PublicKey;
            server.Secret = Guid.NewGuid().ToString();
            server.LastUpdated = DateTime.UtcNow;
            db.UnknownAlarmServers.Remove(unknown);
            await db.SaveChangesAsync();

            // Searches for the session by the new key. The local variable unknown still holds that
            // key after the row is removed. The save above has already committed when this check
            // runs.
            if (!_renbelixSessionStore.TryGetSessionByPublicKey(unknown.PublicKey, out var renbelixSession))
            {
                return await ReturnValidationError("Recording Server must be connected to server to reauthenticate");
            }

            // Sends the same message as in add: the server id, this service's public key, and the
            // secret encrypted with the server's new public key.
            await renbelixSession.Connection!.Authorize(server.Id, _pkiCrypto.EncodePublicKey(),
                _pkiCrypto.Encrypt(server.PublicKey, server.Secret));

            return Ok(new GenericUpdateResponse(id, 1));
        }

        /// <summary>
        /// Replace remote server
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unknownServerId"></param>
        /// <returns></returns>
        [HttpPost("/api/AlarmServers/{Id}/Replace/{UnknownServerId}")]
        public async Task<ActionResult<GenericUpdateResponse>> Replace([FromRoute] int id, [FromRoute] int unknownServerId)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Access is limited by filtering on HardwareManageOBV3AlarmPanel.
            var server = await db.RENBELIXAlarmServers.FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.Edit_AlarmServers)
                .FirstOrDefaultAsync(e => e.Id == id);

            if (server == null)
            {
                return ReturnNotFoundError("id", id);
            }

            // Replacement is refused while the existing server still has a live session in this
            // tenant.
            if (_renbelixSessionStore.TryGetSession(session.TenantId, server.Id, out _))
            {
                return await ReturnValidationError("Existing Recording Server must be not connected to server to replace");
            }

            // Takes any queue row by id. Unlike re-authorisation, it does not require ExistingId
            // to match the server.
            var unknown = await db.UnknownAlarmServers.FirstOrDefaultAsync(e =>
                e.Id == unknownServerId);

            if (unknown == null)
            {
                return await ReturnValidationError("No UnknownServer record found for server to reauthenticate with");
            }

            // The server keeps its id and its panels but takes the new key and a fresh secret. The
            // queue row is removed and the change committed before the new server's connection is
            // checked.
            server.PublicKey = unknown.PublicKey;
            server.Secret = Guid.NewGuid().ToString();
            server.LastUpdated = DateTime.UtcNow;
            db.UnknownAlarmServers.Remove(unknown);
            await db.SaveChangesAsync();

            // If the new server is not connected, a validation error is returned, although the key
            // change is already saved.
            if (!_renbelixSessionStore.TryGetSessionByPublicKey(unknown.PublicKey, out var renbelixSession))
            {
                return await ReturnValidationError("New RENBELIX Server must be connected to server to replace");
            }

            // Sends the existing server's id to the new server with the secret encrypted with the
            // new key.
            await renbelixSession.Connection.Authorize(server.Id, _pkiCrypto.EncodePublicKey(),
                _pkiCrypto.Encrypt(server.PublicKey, server.Secret));

            return Ok(new GenericUpdateResponse(id, 1));
        }

        /// <summary>
        /// Query alarm server queue
        /// </summary>
        /// <remarks>
        /// Displayed here until material changes it is approved
        /// </remarks>
        /// <param name="request">use <see cref="GenericPagedRequest{UnknownAlarmServer}"/></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        [HttpGet("/api/AlarmServers/Unknown")]
        public async Task<IActionResult> QueryUnknownAlarmServers(
            [FromQuery] GenericPagedRequest<UnknownAlarmServer> request,
            CancellationToken ct = default)
        {
            var session = await GetAdminSession();

            using var db = await GetDb();


            // The caller must hold AddAlarmIntegrationPanels on at least one partition that is not
            // deleted. Otherwise a validation error is returned instead of the queue.
            var anyPartition = await db.Partitions.FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Add_AlarmServers).AnyAsync(ct);


            if (!anyPartition)
            {
                return await ReturnValidationError(null, new[]
                {
                    new ValidationResult("No permission to add Alarm Servers")
                });
            }

            // Once that check passes, the whole queue is paged with no further filter. It is
            // ordered by CreatedOn ascending by default, and ct lets a cancelled request stop the
            // query.
            var query = db.UnknownAlarmServers.AsQueryable();

            var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.ASC, "CreatedOn"));

            return Ok(result);
        }

    }
}
