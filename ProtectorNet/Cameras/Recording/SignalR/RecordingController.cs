/*
 * Defines the reply and status shapes used with recording servers, plus an abstract SignalR hub
 * base that tracks recording-server connections. On connect it builds a connection wrapper and a
 * session tied to the caller's tenant, then adds the session to the shared session store. On
 * disconnect it looks the session up by connection id, closes it, tells that tenant's partition
 * and customer notification groups, and then removes it from the store. The tenant is found
 * through the multi-tenant configuration, first from the HTTP context items and otherwise from the
 * request's host subdomain.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;

namespace ProtectorNet.Cameras.Recording.SignalR
{
    public class NewCameraResponse
    {
        public int Id { get; set; }
        public Dictionary<string, int> Profiles { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    public class RecordingEvent
    {
        public DateTime Timestamp { get; set; }
        public int? CameraId { get; set; }
        public int? ProfileId { get; set; }
        public int? StorageId { get; set; }
        public string StateId { get; set; }
        public string StateVal { get; set; }
        public string Message { get; set; }
    }

    public class RecordingStatus
    {
        public StatusManager.Abstract.StatusEntityCategory Category { get; set; }
        public int ParentId { get; set; }
        public int Id { get; set; }
        public DateTime LastUpdated { get; set; }
        public Dictionary<string, string> State { get; set; }
    }

    public abstract class RecordingHubBase : Hub
    {
        protected readonly ILogger<RecordingHub> _logger;
        protected readonly IRecordingSessionStore _sessionStore;
        protected readonly IServiceScopeFactory _serviceScopeFactory;
        protected readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        protected readonly IMultiTenantConfigurationManager _mtfConfig;
        protected readonly IHttpContextAccessor _httpContextAccessor;
        protected readonly IHubContext<NotificationHub> _notificationHub;

        public RecordingHubBase(
            ILogger<RecordingHub> logger,
            IRecordingSessionStore sessionStore,
            IServiceScopeFactory serviceScopeFactory,
            ITenantDatabaseLocator tenantDatabaseLocator,
            IHttpContextAccessor httpContextAccessor,
            IMultiTenantConfigurationManager mtfConfig,
            IHubContext<NotificationHub> notificationHub)
        {
            _logger = logger;
            _sessionStore = sessionStore;
            _serviceScopeFactory = serviceScopeFactory;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _httpContextAccessor = httpContextAccessor;
            _mtfConfig = mtfConfig;
            _notificationHub = notificationHub;
        }
        /// <summary>
        /// Returns Guid.Empty when multi-tenant mode is off. Otherwise it uses a Guid already
        /// stored under "TenantId" in the HTTP context items, or else takes the host up to the
        /// first dot, so "acme.example.com" gives dot index 4 and subdomain "acme". A host with no
        /// dot (index -1) or a leading dot (index 0) gives no subdomain and throws, as does a
        /// subdomain with no tenant config.
        /// </summary>
        public Guid GetTenantId()
        {
            if (!_mtfConfig.MultiTenantMode) return Guid.Empty;

            // Inside a hub call the caller's HTTP context is used, and the accessor is the
            // fallback when there is none.
            var httpContext = Context?.GetHttpContext() ?? _httpContextAccessor.HttpContext;

            // Only a boxed Guid counts, and any other stored value falls through to the subdomain
            // lookup.
            if (httpContext.Items.TryGetValue("TenantId", out var tenantObj)
                && tenantObj is Guid)
                return (Guid)tenantObj;

            var currentUri = new Uri(httpContext.Request.GetDisplayUrl());
            var dotIndex = currentUri.Host.IndexOf(".", StringComparison.CurrentCultureIgnoreCase);

            var subdomain = dotIndex > 0 ? currentUri.Host.Substring(0, dotIndex) : null;
            if (string.IsNullOrEmpty(subdomain))
                throw new MultiTenant.Abstract.InvalidTenantException("Multi tenant mode enabled, you must provide subdomain.", null);

            var tenantConfig = _mtfConfig.GetTenantConfigByEndpoint(subdomain);
            if (tenantConfig == null)
                throw new MultiTenant.Abstract.InvalidTenantException("Subdomain provided is not associated to a tenant.", null);

            return tenantConfig.Id;
        }
        /// <summary>
        /// The tenant is resolved again on every call, so the tenant errors from GetTenantId
        /// surface here too.
        /// </summary>
        public async Task<MainDatabaseContext> GetDb()
        {
            return await _tenantDatabaseLocator.LocateDatabase(GetTenantId());
        }
        public override async Task OnConnectedAsync()
        {
            await base.OnConnectedAsync();
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // Create connection class
                var connection = ActivatorUtilities.CreateInstance<SignalRRecordingConnection>(scope.ServiceProvider, Context.ConnectionId, Clients.Caller, Context);
                // GetTenantId can throw here in multi-tenant mode, which happens after the base
                // connect, so no session is stored for that connection.
                var recordingSession = ActivatorUtilities.CreateInstance<RecordingSession>(scope.ServiceProvider, connection, GetTenantId());
                _logger.LogDebug("New connection from a recording server with Connection Id {0}", Context.ConnectionId);
                // The session created from the scope is kept in the store after the scope is
                // disposed, and the result of TryAddSession is ignored.
                _sessionStore.TryAddSession(recordingSession);
            }
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            await base.OnDisconnectedAsync(exception);
            // Connections that never got a session are dropped silently, and no notification is
            // sent for them.
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out IRecordingSession session))
                return;
            _logger.LogDebug("Recording server with Connection Id {0} has disconnected", Context.ConnectionId);
            // The session is closed before the notification is sent and before it is removed, so
            // it can still be found in the store while listeners are told.
            session.Close();

            // Both group names follow the same pattern, for example tenant 7, partition 3 and
            // customer 9 give "tenant::7::partition::3" and "tenant::7::customer::9". The payload
            // is the session's Id.
            await _notificationHub.Clients.Groups(new List<string> { $"tenant::{session.TenantId}::partition::{session.PartitionId}", $"tenant::{session.TenantId}::customer::{session.CustomerId}" }).SendAsync("nvr-disconnected", session.Id);

            _sessionStore.TryRemoveSession(session);
        }
    }
}
