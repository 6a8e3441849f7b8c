/*
 * Runs a UDP server for alarm panel sessions on top of a shared base server. Start stores the SDK
 * before starting the listener, so sessions created afterwards are set up with it. CreateSession
 * resolves each session from its own DI scope, subscribes to the session's RemoveSession event and
 * records the scope. RemoveSession drops the client entry, reports the disconnect through the web
 * link, then disposes the scope. Lookups scan the client dictionary by integration id or by tenant
 * and panel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.UDPServer;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Common;

namespace App.RENBELIXServer.Server
{
    /// <summary>
    /// Settings for the server's port and its transmit and receive retry and idle values, with
    /// these defaults when nothing sets them.
    /// </summary>
    public class RENBELIXServerSettings
    {
        public int Port { get; set; } = 3073;

        public UInt16 TxRetryDelay { get; set; } = 5;
        public UInt16 TxRetryCount { get; set; } = 4;
        public UInt16 RxIdleTimeout { get; set; } = 30;
        public UInt16 TxIdleTimeout { get; set; } = 0; //SDK bug don't set txIdleTimeout to something other than 0
    }

    public class RENBELIXAlarmUDPServer : AbstractUDPServer
    {
        private InteractiveSDK _sdk;
        private readonly ConcurrentDictionary<IUDPSession, IServiceScope> _sessionScopes = new ConcurrentDictionary<IUDPSession, IServiceScope>();
        public ConcurrentDictionary<string, IUDPSession> Clients => _clients;

        public RENBELIXAlarmUDPServer(ILogger<RENBELIXAlarmUDPServer> logger, IServiceScopeFactory serviceScopeFactory) : base(logger, serviceScopeFactory) { }

        public void Start(InteractiveSDK sdk, IPAddress address, int port)
        {
            // Assigned before base.Start so sessions created as soon as traffic arrives can use
            // it; it stays assigned even if starting fails.
            _sdk = sdk;
            // Start failures are only logged and not rethrown, so the caller cannot tell from this
            // method whether the server is listening.
            try
            {
                _logger.LogInformation("Starting RENBELIX UDP server on {0}:{1}", address, port);
                base.Start(address, port);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to start RENBELIX server: {0}", ex.Message);
            }
        }
        public override IUDPSession CreateSession(IPEndPoint endpoint, string id)
        {
            _logger.LogInformation("Creating new session for {0}", id);

            // The scope is not disposed here, so the session and its scoped services outlive this
            // call; RemoveSession disposes it.
            var scope = _serviceScopeFactory.CreateScope();
            var session = scope.ServiceProvider.GetRequiredService<RENBELIXAlarmPanelSession>();

            // The session gets the SDK, its id, its endpoint and the server's listener.
            session.Setup(_sdk, id, endpoint, this.listener);
            // Lets the session trigger its own removal from this server.
            session.RemoveSession += RemoveSession;
            // Keyed by the session instance, so RemoveSession can find and dispose the matching
            // scope.
            _sessionScopes[session] = scope;

            return session;
        }

        public RENBELIXAlarmPanelSession GetSession(string IntegrationId)
        {
            // Every stored session is cast to RENBELIXAlarmPanelSession, so this assumes the server
            // only ever holds RENBELIX sessions. SingleOrDefault throws if two sessions share the
            // integration id.
            return _clients.Values.Where(ss => ((RENBELIXAlarmPanelSession)ss).IntegrationId == IntegrationId).SingleOrDefault() as RENBELIXAlarmPanelSession;
        }
        public bool TryGetSession(Guid tenantId, int panelId, out RENBELIXAlarmPanelSession session)
        {
            // Returns the first session matching both tenant and panel; when none match, session
            // is null and the method returns false.
            session = _clients.Values.Select(e => (RENBELIXAlarmPanelSession)e).Where(e => e.TenantId == tenantId && e.AlarmPanelId == panelId).FirstOrDefault();
            return session != null;
        }

        /// <summary>
        /// async void because it handles the session's RemoveSession event, so an exception thrown
        /// by PanelDisconnected is logged here.
        /// </summary>
        public async void RemoveSession(object sender, EventArgs args)
        {
            // Removal is by session id; if the id is already gone, for example after a second
            // event, only the failure is logged.
            if (_clients.Remove((sender as RENBELIXAlarmPanelSession).Id, out var session))
            {
                try
                {
                    var renbelixSession = session as RENBELIXAlarmPanelSession;
                    // The disconnect is reported only when the session has a web link.
                    if (renbelixSession != null && renbelixSession.TryGetWebLink(out IAlarmToWebLink alarmWebLink))
                        await alarmWebLink.PanelDisconnected(renbelixSession.TenantId, renbelixSession.AlarmPanelId, renbelixSession.HCPartitionId, renbelixSession.CustomerId, renbelixSession.IntegrationId);

                    _logger.LogInformation("session {0} is removed.", session.Id);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to notify disconnect of session {0}: {1}", session.Id, ex.Message);
                }
                finally
                {
                    // Runs even if the disconnect notification throws, so the scope is still
                    // disposed.
                    if (_sessionScopes.TryRemove(session, out var scope))
                        scope.Dispose();
                }
            }
            else
                _logger.LogInformation("Failed to remove the session");
        }
    }
}
