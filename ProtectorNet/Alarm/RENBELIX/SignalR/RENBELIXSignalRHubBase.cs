/*
 * Accepts SignalR connections from on-site bridge servers and turns each one into a tracked
 * session. On connect it resolves the tenant from the request's subdomain, wraps the caller in a
 * SignalRDSCConnection, and builds a RENBELIXSession for that tenant. It then joins the connection to a
 * per-server group and registers the session in the shared store. On disconnect it finds the
 * session by connection id, closes it, tells web clients on the notification hub that the server
 * dropped, and only then removes it from the store.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using IHttpContextAccessor = Microsoft.AspNetCore.Http.IHttpContextAccessor;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    public class RENBELIXSignalRHubBase : Hub
    {
        protected readonly ILogger<RENBELIXSignalRHub> _logger;
        protected readonly IDSCSessionStore _sessionStore;
        protected readonly IServiceScopeFactory _serviceScopeFactory;
        protected readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        protected readonly IMultiTenantConfigurationManager _mtfConfig;
        protected readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Context of a separate hub, used to push events to web clients, which are not connected
        /// to this hub.
        /// </summary>
        protected readonly IHubContext<NotificationHub> _notificationHub;
        protected readonly INotificationProcessor _notificationProcessor;

        public RENBELIXSignalRHubBase(ILogger<RENBELIXSignalRHub> logger, IDSCSessionStore sessionStore,
            IServiceScopeFactory serviceScopeFactory, ITenantDatabaseLocator tenantDatabaseLocator,
            IHttpContextAccessor httpContextAccessor, IMultiTenantConfigurationManager mtfConfig,
            IHubContext<NotificationHub> notificationHub, INotificationProcessor notificationProcessor
            )
        {
            _logger = logger;
            _sessionStore = sessionStore;
            _serviceScopeFactory = serviceScopeFactory;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _httpContextAccessor = httpContextAccessor;
            _mtfConfig = mtfConfig;
            _notificationHub = notificationHub;
            _notificationProcessor = notificationProcessor;
        }

        /// <summary>
        /// In single-tenant mode returns Guid.Empty; otherwise takes the host label before the
        /// first dot as the subdomain and looks up its tenant, e.g. host "tenant1.server.local"
        /// gives "tenant1".
        /// </summary>
        public Guid GetTenantId()
        {
            if (!_mtfConfig.MultiTenantMode)
                return Guid.Empty;
            else
            {
                var host = new Uri(_httpContextAccessor.HttpContext.Request.GetDisplayUrl());
                var separatorIndex = host.Host.IndexOf(".", System.StringComparison.CurrentCultureIgnoreCase);
                // A host with no dot, or one starting with a dot, yields no subdomain, so
                // "localhost" ends in the exception below.
                var subdomain = separatorIndex > 0 ? host.Host.Substring(0, separatorIndex) : null;

                if (string.IsNullOrEmpty(subdomain)) throw new MultiTenant.Abstract.InvalidTenantException("Multi tenant mode enabled, you must provide subdomain.", null);

                TenantConfig tenantInfo = _mtfConfig.GetTenantConfigByEndpoint(subdomain);

                if (tenantInfo == null) throw new MultiTenant.Abstract.InvalidTenantException("Subdomain provided is not associated to a tenant.", null);

                return tenantInfo.Id;
            }
        }

        /// <summary>
        /// Resolves the tenant again on every call, so it throws the same tenant exceptions as
        /// GetTenantId.
        /// </summary>
        public async Task<MainDatabaseContext> GetDb()
        {
            return await _tenantDatabaseLocator.LocateDatabase(this.GetTenantId());
        }

        public override async Task OnConnectedAsync()
        {
            await base.OnConnectedAsync();
            using var scope = _serviceScopeFactory.CreateScope();
            // The connection wraps Clients.Caller, so anything it sends reaches only this bridge,
            // and it keeps the caller context to watch for and force connection abort.
            var connection = ActivatorUtilities.CreateInstance<SignalRDSCConnection>(scope.ServiceProvider, Context.ConnectionId, Clients.Caller, Context);
            // The tenant is resolved here, so in multi-tenant mode a bad subdomain throws before
            // the group join and before the session is stored.
            var renbelixSession = ActivatorUtilities.CreateInstance<RENBELIXSession>(scope.ServiceProvider, connection, this.GetTenantId());
            _logger.LogDebug("New connection from a RENBELIX server with Connection Id {0}", Context.ConnectionId);
            
            await Groups.AddToGroupAsync(Context.ConnectionId, "RENBELIXServer::" + renbelixSession.RENBELIXServerId);
            // The session is stored last, after the group join; the disconnect handler finds it by
            // this connection id.
            _sessionStore.TryAddSession(renbelixSession);
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            await base.OnDisconnectedAsync(exception);

            // A connection whose setup failed before its session was stored has nothing to clean
            // up.
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session))
                return;

            _logger.LogDebug("RENBELIX server with Connection Id {0} has disconnected", Context.ConnectionId);

            //when the connection drops the dscsession dies also, we pass connection here
            // so any subscriptions the renbelix session had can be disposed also
            session.Close();

            //close modal in real time for this server if it is being configured for someone
            await _notificationHub
                .Clients.Groups(
                    $"tenant::{session.TenantId}",
                    $"tenant::{session.TenantId}::customer::{session.CustomerId}")
                .SendAsync("renbelix-server-disconnected", session.RENBELIXServerId);

            // Removal comes after the notification, so the session stays in the store until
            // clients have been told.
            _sessionStore.TryRemoveSession(session);
        }
    }
}
