/*
 * Hosts the alarm panel UDP listener on a shared UDP server base and creates a session for each id
 * that the base asks for. Each session comes from its own DI scope and receives the SDK and the
 * shared listening socket. Start must run before any session is created, because it stores the SDK
 * that CreateSession passes on. Sessions report their own teardown through RemoveSession, which
 * drops them from the client table and queues a disconnect event. Lookup helpers search the same
 * table by integration id or by tenant and panel.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.UDPServer;
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using System.Net.Sockets;
using App.RENBELIXServer.EventBuffer;
using Microsoft.Extensions.Options;

namespace App.RENBELIXServer.Server;

public class RENBELIXAlarmUDPServer : AbstractUDPServer
{
    private readonly RENBELIXDbBufferHelper _renbelixDbBufferHelper;
    private InteractiveSDK _sdk;
    /// <summary>
    /// Entries are keyed by session Id, the key RemoveSession uses to delete them.
    /// </summary>
    public ConcurrentDictionary<string, IUDPSession> Clients { get => _clients; }

    public RENBELIXAlarmUDPServer(
    ILogger<RENBELIXAlarmUDPServer> logger,
    IServiceScopeFactory serviceScopeFactory, RENBELIXDbBufferHelper renbeLixDbBufferHelper)
       : base(logger, serviceScopeFactory)
    {
        _renbelixDbBufferHelper = renbeLixDbBufferHelper;
    }

    /// <summary>
    /// A startup failure is only logged, so the caller's await finishes normally even when nothing
    /// is listening.
    /// </summary>
    public async Task Start(InteractiveSDK sdk, IPAddress address, int port)
    {
        _sdk = sdk;
        try
        {
            _logger.LogInformation("Starting RENBELIX UDP server on {0}:{1}", address, port);
            await base.Start(address, port);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to start RENBELIX server: {0}", e.Message);
        }
    }

    /// <summary>
    /// A separate scope per session keeps scoped dependencies, such as each session's director and
    /// event processor, from being shared between panels.
    /// </summary>
    public override IUDPSession CreateSession(IPEndPoint endpoint, string id)
    {
        _logger.LogInformation("Creating new session for {0}", id);
        // Since RENBELIXAlarmPanelSession is scoped, we need to create a scope to resolve it
        IServiceScope scope = _serviceScopeFactory.CreateScope();
        var session = scope.ServiceProvider.GetRequiredService<RENBELIXAlarmPanelSession>();

        session.Setup(_sdk, id, endpoint, listener);
        session.RemoveSession += RemoveSession;
        session.RemoveSession += (s, e) => scope.Dispose();
        return session;
    }

    /// <summary>
    /// Casts every entry, so the table must hold only RENBELIXAlarmPanelSession. SingleOrDefault throws
    /// if two sessions share an integration id, and a null argument matches sessions not yet
    /// identified.
    /// </summary>
    public RENBELIXAlarmPanelSession? GetSession(string IntegrationId)
        => _clients.Values.Where(ss => ((RENBELIXAlarmPanelSession)ss).IntegrationId == IntegrationId).SingleOrDefault() as RENBELIXAlarmPanelSession;

    public void RemoveAllSessionsOnTenantDelete(object sender, Guid tenantId)
    {
        // The list is built before disposing because each Dispose removes its own entry from the
        // table through RemoveSession.
        var sessions = _clients.Values.Where(ss => ((RENBELIXAlarmPanelSession)ss).TenantId == tenantId).Select(e => e as RENBELIXAlarmPanelSession).ToList();
        foreach (var s in sessions)
        {
            s?.Dispose();
        }
    }

    /// <summary>
    /// Returns the first match. Sessions not yet identified have panel id zero, so a zero panelId
    /// can match them.
    /// </summary>
    public bool TryGetSession(Guid tenantId, int panelId, out RENBELIXAlarmPanelSession session)
    {
        session = _clients.Values.Select(e => (RENBELIXAlarmPanelSession)e).Where(e => e.TenantId == tenantId && e.AlarmPanelId == panelId).FirstOrDefault();

        return session != null;
    }

    /// <summary>
    /// An async void handler, so all errors are caught and logged here. Only a session that is
    /// actually removed queues PanelDisconnected; a repeated raise for the same Id logs a failure
    /// and queues no second event.
    /// </summary>
    public async void RemoveSession(object sender, EventArgs args)
    {
        try
        {
            if (_clients.Remove((sender as RENBELIXAlarmPanelSession).Id, out IUDPSession session))
            {
                if(sender is RENBELIXAlarmPanelSession devSession)
                await _renbelixDbBufferHelper.AddEventAsync<string>(new BufferEvent<object>()
                {
                    EventId = Guid.NewGuid(),
                    TenantId = devSession.TenantId,
                    AlarmPanelId = devSession.AlarmPanelId,
                    CustomerId = devSession.CustomerId,
                    HCPartitionId = devSession.HCPartitionId,
                    IntegrationId = devSession.IntegrationId,
                    MessageType = BufferEventType.PanelDisconnected,
                    EventTime = DateTime.Now,
                    Message = "Panel Disconnected"
                }); ;

                _logger.LogInformation("session {0} is removed.", session.Id);
            }
            else
                _logger.LogInformation("Failed to remove the session");
        }
        catch (Exception ex)
        {
            _logger.LogError("RemoveSession threw exception: " + ex.Message);
        }
    }
}
