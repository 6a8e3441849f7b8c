/*
 * Runs the TCP listener for first-generation access-control panels and connects panel traffic with
 * operator requests. An accept loop turns each incoming connection into a PanelSession that owns a
 * pair of receive and send SocketAsyncEventArgs with fixed buffers. Each receive completion is
 * split into packet headers that are handed to the panel director, and then the next receive is
 * posted. Outbound commands go through StartSend, which allows one send at a time per panel
 * through the session's send lock. Events from the local comm link, the directory manager and the
 * tenant configuration manager find live sessions through the panel state manager and send them
 * panel commands. Every teardown path clears the sockets from the session's event args so that
 * later sends and receives stop.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.AD;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.Linking;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using __Interfaces__ = ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.BiDirectionalLink;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using SocketAsyncEventArgs = System.Net.Sockets.SocketAsyncEventArgs;
using ProtectorNet.ByteTable;
using ProtectorNet.CacheTools;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace ProtectorNet.Controllers
{
    public partial class CommunicationServer : ICommunicationServer
    {
        /// <summary>
        /// Creates a short-lived DI scope for each operation, so per-request services such as the
        /// panel director and data managers are resolved fresh for each event and disposed when it
        /// ends.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<CommunicationServer> _log;
        /// <summary>
        /// Source of operator commands. Each event raised on it is handled by one of the CommLink_
        /// handlers wired up in the constructor.
        /// </summary>
        private readonly LocalCommServerLink _commLink;

        /// <summary>
        /// Registry of live panel sessions. It is used to find panels by tenant and MAC, to hand
        /// out session ids and to record disconnections; its Disconnected event is also observed.
        /// </summary>
        private readonly __Interfaces__.IPanelStateManager _panelStateManager;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Supplies the listen port, the accept backlog and the send-lock wait in milliseconds
        /// (TimeBeforeAutoDisconnect).
        /// </summary>
        private readonly TCPServerConfiguration _config;
        /// <summary>
        /// Set in Start and cleared in Stop; StartAccept reads a null here as the signal that the
        /// server is stopping and no further accepts are posted.
        /// </summary>
        private Socket listenSocket;

        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantCacheClient _tenantCacheClient;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleMetadataManager _ruleMetadataManager;

        /// <summary>
        /// Stores the dependencies and subscribes every comm-link, panel-state and tenant-removal
        /// handler at construction, so events can arrive before Start is called; handlers that need
        /// a panel look it up and do nothing when none is connected.
        /// </summary>
        public CommunicationServer(
            TCPServerConfiguration config,
            IServiceScopeFactory serviceScopeFactory,
            __Interfaces__.IPanelStateManager panelStateManager,
            LocalCommServerLink commLink,
            IServiceProvider serviceProvider,
            ILogger<CommunicationServer> log,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantCacheClient tenantCacheClient,
            IRuleManager ruleManager,
            IRuleMetadataManager ruleMetadataManager)
        {
            _log = log;
            _serviceScopeFactory = serviceScopeFactory;
            _serviceProvider = serviceProvider;
            _config = config;
            _commLink = commLink;

            // Each subscription maps one operator command to a handler below that resolves the
            // target sessions and builds the panel-specific command packets.
            _commLink.ConnectedPanelStatus += CommLink_ConnectedPanelStatus;
            _commLink.DisconnectPanel += CommLink_DisconnectPanel;
            _commLink.DoorCrisisMode += CommLink_DoorCrisisMode;
            _commLink.GetAperioFirmwareVersion += CommLink_GetAperioFirmwareVersion;
            _commLink.GetPanelTime += CommLink_GetPanelTime;
            _commLink.OverrideDoors += CommLink_OverrideDoors;
            _commLink.OverrideUnmanagedDoors += CommLink_OverrideUnmanagedDoors;
            _commLink.OverrideFloors += CommLink_OverrideFloors;
            _commLink.OverrideRelays += CommLink_OverrideRelays;
            _commLink.OverrideInputs += CommLink_OverrideInputs;
            _commLink.PanelFirmwareUpdateMode += CommLink_PanelFirmwareUpdateMode;
            _commLink.PulseDoors += CommLink_PulseDoors;
            _commLink.SendMobileCredential += CommLink_SendMobileCredential;
            _commLink.PulseUnmanagedDoors += CommLink_PulseUnmanagedDoors;
            _commLink.ResetAperioDevice += CommLink_ResetAperioDevice;
            _commLink.ResumeDoors += CommLink_ResumeDoors;
            _commLink.ResumeUnmanagedDoors += CommLink_ResumeUnmanagedDoors;
            _commLink.ResumeFloors += CommLink_ResumeFloors;
            _commLink.UpdatePanel += CommLink_UpdatePanel;
            _commLink.ResetAllABP += CommLink_ResetAllABP;
            _commLink.DisengageEmergencyAlarm += CommLink_DisengageEmergencyAlarm;
            _commLink.SetSoftwareInputs += CommLink_SetSoftwareInputs;

            _panelStateManager = panelStateManager;
            // The state manager reports disconnections through this handler, in addition to the
            // RemoveConnection calls made here when this class closes a socket.
            _panelStateManager.Disconnected += PanelStateManager_Disconnected;

            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            // When a tenant is removed, its caches and rules are dropped and all its live panels
            // are cut off.
            _multiTenantConfigurationManager.OnTenantRemove += DisconnectPanelsOnTenantRemove;

            _tenantCacheClient = tenantCacheClient;
            _ruleManager = ruleManager;
            _ruleMetadataManager = ruleMetadataManager;
        }

        /// <summary>
        /// Subscribes to user-disabled events and then opens the IPv4 listener on every local
        /// address. It ends by posting the first accept, and each accept then posts the next one.
        /// </summary>
        public async Task Start()
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            // The directory manager comes from a scope that is disposed when Start returns; only
            // the event subscription is kept.
            adManager.UserDisabled += ADDataManager_UserDisabled;



            // Step 1: Create a new socket object.
            listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Linger is turned off, so Close returns without waiting for unsent data to be
            // delivered.
            listenSocket.LingerState = new LingerOption(false, 0);

            // Step 2: Bind this socket to an endpoint.
            listenSocket.Bind(new IPEndPoint(IPAddress.Any, _config.ListenPort));

            // Step 3: Start listening to this socket to queue clients up to the maximum backlog.
            listenSocket.Listen(_config.MaxWaitingTCPClients);

            // Step 4: Start a asynchronous socket to accept a connection.
            await StartAccept();
        }

        /// <summary>
        /// Reverses Start: removes the user-disabled subscription and closes the listener. It then
        /// closes every connected panel with reason ServerShuttingDown, using the same path as any
        /// other disconnect.
        /// </summary>
        public async Task Stop()
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            adManager.UserDisabled -= ADDataManager_UserDisabled;

            // Shutdown on a listening socket can throw because it is not connected; errors are
            // swallowed so that Stop always goes on to release the panels.
            try
            {
                listenSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception _)
            {
            }

            try
            {
                listenSocket.Close();
            }
            catch (Exception _)
            {
            }

            // Clearing the field makes any pending StartAccept call log and return instead of
            // posting another accept on a closed socket.
            listenSocket = null;

            // The connected list is read after the listener is closed, so no new session can be
            // added while the kick loop runs.
            var toKick = await _panelStateManager.AllConnected();
            foreach (var client in toKick)
            {
                await CloseClientSocket(client.ReceiveArgs, __Interfaces__.PanelDisconnectionReason.ServerShuttingDown);
            }
        }

        /// <summary>
        /// Public entry for other components that hold only the session interface; it forwards to
        /// the receive args, which carry the session as their UserToken.
        /// </summary>
        public async Task CloseClientSocket(IGen1PanelSession e, PanelDisconnectionReason disconnectReason)
        {
            await CloseClientSocket(e.ReceiveArgs, disconnectReason);
        }

        /// <summary>
        /// Single teardown path used for errors, timeouts, zero-byte reads and shutdown. Order:
        /// mark the session as disconnecting, clear its table-update state, remove it from the
        /// state manager, close the socket, clear the socket on both args, then dispose the
        /// session.
        /// </summary>
        private async Task CloseClientSocket(SocketAsyncEventArgs e, PanelDisconnectionReason disconnectReason)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var byteTableDirector = scope.ServiceProvider.GetRequiredService<ByteTable.IByteTableDirector>();

            // The receive args' UserToken is always the PanelSession created in ProcessAccept, so
            // the session can be reached from either args object.
            var panel = e.UserToken as PanelSession;
            if (panel.Disconnecting)
                return;
            // Several paths can reach this method for the same panel, for example a failed send
            // while a receive error is also being handled. The flag makes only the first call do
            // the teardown; later calls return here.
            panel.Disconnecting = true;

            // Clears any in-progress table update recorded for this panel, so that a reconnect
            // does not find it marked as updating.
            await byteTableDirector.ClearUpdatingState(panel.TenantId, panel.PanelId);

            _log.LogWarning("Panel {0} is being disconnected due to {1}", panel.GlobalIdentifier, disconnectReason);

            // The session is removed from the state manager before the socket is closed, so
            // command handlers stop finding it while teardown is under way.
            await _panelStateManager.RemoveConnection(panel, disconnectReason);

            CloseAcceptedSocket(e, panel.SendArgs);

            try
            {
                // Errors from Dispose are swallowed because the connection is already gone and
                // nothing further depends on the session.
                panel.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handles a session leaving the state manager (the sender is a copy of it): marks its
        /// status offline, tells the web clients, fires the panel's Disconnected triggers and sends
        /// the "OFFLINE" notification with the reason. Errors are logged only.
        /// </summary>
        private async void PanelStateManager_Disconnected(object sender, PanelDisconnectedEventArgs e)
        {
            try
            {
                var session = sender as IGen1PanelSession;
                if (session == null)
                    return;

                using var scope = _serviceScopeFactory.CreateScope();
                var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
                var realtimeNotificationReporter = scope.ServiceProvider.GetRequiredService<IRealtimeNotificationReporter>();

                if (session.Status != null)
                    session.Status.Connection = ConnectionStatus.Offline;
                await realtimeNotificationReporter.PanelDisconnected(session);

                var panel = await panelDataManager.FindPanel(session.TenantId, (int)session.PanelId);
                if (panel == null)
                    return;
                var site = await panelDataManager.FindSite(session.TenantId, panel.SiteId);

                var linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();
                await linkingManager.TriggerPanel(session.TenantId, null, session, site, panel, Linking.Triggers.PanelTriggers.Disconnected);

                var notificationFactory = scope.ServiceProvider.GetRequiredService<NotificationFactory>();
                var notificationManager = scope.ServiceProvider.GetRequiredService<INotificationManager>();
                var notification = notificationFactory.CommServerNotifications.CreatePanelDisconnectedNotification(site, panel, e.DisconnectionReason).Finalize();
                await notificationManager.SendNotifications(session, panel, notification);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Panel disconnected handler exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Shutdown and Close are wrapped separately so that a failure in one still lets the
        /// other run, and the socket reference is always cleared. Both args share the same
        /// accepted socket; clearing it on the send args makes StartSend return at its null check
        /// instead of sending on a closed socket.
        /// </summary>
        private static void CloseAcceptedSocket(SocketAsyncEventArgs e, SocketAsyncEventArgs sendArgs)
        {
            if (e.AcceptSocket != null)
            {
                try
                {
                    e.AcceptSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }

                try
                {
                    e.AcceptSocket.Close();
                }
                catch { }

                e.AcceptSocket = null;
            }

            if (sendArgs != null)
                sendArgs.AcceptSocket = null;
        }

        /// <summary>
        /// Handles tenant removal. It flushes the tenant cache and removes rules and rule metadata
        /// for the tenant, then closes every live panel of that tenant with reason ServerShuttingDown.
        /// A socket that fails to shut down or close does not stop the loop; any other exception
        /// is logged by message only and ends the rest of the loop.
        /// </summary>
        private async void DisconnectPanelsOnTenantRemove(object sender, Guid tenantId)
        {
            try
            {
                // Cache and rules are dropped before panels are disconnected, so packets still
                // arriving from those panels are handled with no tenant data.
                _tenantCacheClient.FlushAll(tenantId);
                _ruleManager.RemoveRulesByTenant(tenantId);
                _ruleMetadataManager.RemoveRulesByTenant(tenantId);
                // The panel sessions for the tenant are listed once; each one is unregistered, its
                // socket is closed and cleared on both args, and it is then disposed.
                var panels = await _panelStateManager.FindAllPanelsByTenant(tenantId);
                foreach (var panel in panels)
                {
                    await _panelStateManager.RemoveConnection(panel, PanelDisconnectionReason.ServerShuttingDown);
                    // As in CloseClientSocket, a failing socket does not stop the remaining panels
                    // from being processed.
                    CloseAcceptedSocket(panel.ReceiveArgs, panel.SendArgs);

                    ((IDisposable)panel).Dispose();
                }
            }
            catch (Exception e)
            {
                _log.LogError(e.Message);
            }
        }


        /// <summary>
        /// Posts one asynchronous accept with a fresh SocketAsyncEventArgs. When AcceptAsync
        /// finishes synchronously, the result is processed inline; otherwise
        /// AcceptEventArgs_Completed picks it up. ProcessAccept calls back here, which keeps the
        /// accept loop going.
        /// </summary>
        private async Task StartAccept()
        {
            // Guards the loop after Stop: once listenSocket is null, ProcessAccept's trailing call
            // to this method ends here.
            if (listenSocket == null)
            {
                _log.LogError("Start called but stop has already been called. Ignoring");
                return;
            }

            _log.LogDebug("Starting Accept on Server");
            // A new args object is used for every accept, so a pending accept never shares state
            // with the one just completed.
            SocketAsyncEventArgs acceptEventArg = new SocketAsyncEventArgs();
            acceptEventArg.Completed += AcceptEventArgs_Completed;
            // True:  this await is in process and should have IO_Completed fire on completion
            // False: socket operation completed synchronously
            bool willRaiseEvent = listenSocket.AcceptAsync(acceptEventArg);

            // AcceptAsync returning false means the Completed event will not fire, so the result
            // has to be handled here or the connection would be lost.
            if (!willRaiseEvent)
                await ProcessAccept(acceptEventArg, false);
        }

        /// <summary>
        /// Builds the session for a newly accepted socket and starts its receive loop, then posts
        /// the next accept in every case. The async flag is used only in the log text to show which
        /// completion path was taken.
        /// </summary>
        private async Task ProcessAccept(SocketAsyncEventArgs acceptEventArgs, bool async)
        {
            if (acceptEventArgs.SocketError != SocketError.Success)
            {
                acceptEventArgs.AcceptSocket?.Close();
            }
            else
            {
                _log.LogDebug("Processing {0} Accept on Server", async ? "async" : "sync");

                // Each connection gets its own receive and send args with separate 1040-byte
                // buffers, so reads and writes never overwrite each other's data.
                SocketAsyncEventArgs receiveArgs = new SocketAsyncEventArgs();

                // create an object to store the token because the data will need to be accessed across multiple operations
                receiveArgs.Completed += IO_Completed; // have to subscribe to the Completed event, to fire the event handler when an async request completes
                receiveArgs.SetBuffer(new byte[1040], 0, 1040);

                SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
                sendArgs.Completed += IO_Completed; // have to subscribe to the Completed event, to fire the event handler when an async request completes
                sendArgs.SetBuffer(new byte[1040], 0, 1040);


                // The session is built through DI so its own dependencies are injected, and it is
                // given this server and both args so it can send and close through this class.
                var token = ActivatorUtilities.CreateInstance<PanelSession>(_serviceProvider, this, receiveArgs, sendArgs);

                // The same session is stored as UserToken on both args; all completion handlers
                // recover the session from whichever args completed.
                receiveArgs.UserToken = token;
                receiveArgs.AcceptSocket = acceptEventArgs.AcceptSocket;

                sendArgs.UserToken = token;
                sendArgs.AcceptSocket = acceptEventArgs.AcceptSocket;

                token.ActivityTimeout += Panel_TimedOut;
                token.CommandCompleted += Panel_CommandCompleted;
                token.ConnectionInvalid += Token_ConnectionInvalid;


                // The session is marked active with a fresh id from the state manager before the
                // first receive is posted, so packets from the panel arrive on an active session.
                token.MarkAsActive(await _panelStateManager.GetNextSessionId());

                // Receives are chained: this first StartReceive leads to ProcessReceive, which
                // calls StartReceive again after handling each buffer.
                _ = Task.Run(() => StartReceive(receiveArgs));
            }
            // Runs after both the error and success branches, so one failed accept does not stop
            // the server from accepting further panels.
            await StartAccept();
        }


        /// <summary>
        /// Posts the next read for a session. A missing session, socket or buffer makes it a no-op,
        /// and that is how the receive chain ends once CloseClientSocket has cleared the socket.
        /// </summary>
        private async Task StartReceive(SocketAsyncEventArgs receiveSendEventArgs)
        {
            var token = receiveSendEventArgs?.UserToken;

            // A null args object or a token that is not a PanelSession leaves the method with
            // nothing logged.
            if (!(token is PanelSession session))
                return;

            // Adds the tenant and panel as logging scope values, so every log entry written during
            // this call can be traced to one panel.
            using var l = _log.BeginScope(new[]
            {
                new KeyValuePair<string, object>("tenant", session.TenantId),
                new KeyValuePair<string, object>("panel", session.GlobalIdentifier)
            });

            _log.LogTrace("Panel {0} called start receive", session.GlobalIdentifier);
            try
            {
                if (receiveSendEventArgs?.AcceptSocket != null && receiveSendEventArgs.Buffer != null)
                {
                    // Resets the buffer window to a full 1040 bytes starting at the original
                    // offset, because a previous send or receive may have left a shorter count.
                    receiveSendEventArgs.SetBuffer(receiveSendEventArgs.Offset, 1040);
                    bool willRaiseEvent = receiveSendEventArgs.AcceptSocket.ReceiveAsync(receiveSendEventArgs);
                    // A synchronous completion is processed inline, which then calls StartReceive
                    // again; an asynchronous one goes through IO_Completed.
                    if (!willRaiseEvent) await ProcessReceive(receiveSendEventArgs, false);
                }
            }
            catch (Exception e)
            {
                // Any failure while posting the read, such as a socket disposed underneath it,
                // closes the panel with SocketErrorOnReceive instead of leaving the session with no read
                // pending.
                _log.LogError(e, "Panel " + session.GlobalIdentifier + " Error Starting Receive");
                await CloseClientSocket(receiveSendEventArgs, __Interfaces__.PanelDisconnectionReason.SocketErrorOnReceive);
            }
        }

        /// <summary>
        /// Handles one finished read. It uses one DI scope and one panel director for every packet
        /// in the buffer, splits the bytes into headers and sends each header to the director. It
        /// then posts the next read. Socket errors and zero-byte reads close the panel and return
        /// without reposting.
        /// </summary>
        private async Task ProcessReceive(SocketAsyncEventArgs receiveEventArgs, bool async)
        {
            // The scope lasts for the whole buffer, so all headers parsed from one read share the
            // same director instance.
            using var scope = _serviceScopeFactory.CreateScope();
            var panelDirector = scope.ServiceProvider.GetRequiredService<IPanelDirector>();


            try
            {
                var panel = receiveEventArgs.UserToken as PanelSession;

                using var l = _log.BeginScope(new[]
                {
                    new KeyValuePair<string, object>("tenant", panel.TenantId),
                    new KeyValuePair<string, object>("panel", panel.GlobalIdentifier)
                });

                _log.LogTrace("Panel {0} called process receive {1}",
                    panel.GlobalIdentifier, async ? "asynchronously" : "synchronously");

                // Check if broken connection
                if (receiveEventArgs.SocketError != SocketError.Success)
                {
                    _log.LogWarning("Panel {0} failed to receive due to {1}", panel.GlobalIdentifier,
                        receiveEventArgs.SocketError);
                    await CloseClientSocket(receiveEventArgs, __Interfaces__.PanelDisconnectionReason.SocketErrorOnReceive);
                    return;
                }

                // offset and bytesRemaining track the unparsed part of the buffer. Example: a
                // 40-byte read holding two 20-byte packets goes 0/40, then 20/20, then 40/0, and
                // the loop ends.
                int bytesRemaining = receiveEventArgs.BytesTransferred;
                int bytesProcessed = 0;
                int offset = receiveEventArgs.Offset;
                // A successful read of zero bytes means the panel closed its side of the
                // connection, so the session is closed with reason PanelClosedConnection.
                if (bytesRemaining == 0)
                {
                    await CloseClientSocket(receiveEventArgs, __Interfaces__.PanelDisconnectionReason.PanelClosedConnection);
                    return;
                }

                // moreData is set on every pass by PanelHeader.FromBytes; together with
                // bytesRemaining it decides whether another packet is parsed from the same buffer.
                bool moreData = true;

                do
                {
                    var header = default(PanelHeader);
                    try
                    {
                        _log.LogTrace("RECV OFFSET: {0}, REMAIN: {1} DATA: {2}", offset, bytesRemaining, BitConverter.ToString(receiveEventArgs.Buffer.Skip(offset).Take(bytesRemaining).ToArray()));

                        // Parses at most one packet starting at offset. It reports through its
                        // return value whether to keep going, and through bytesProcessed how many
                        // bytes the packet took.
                        moreData = PanelHeader.FromBytes(panel, receiveEventArgs.Buffer, offset, bytesRemaining, out header, out bytesProcessed);
                        // The offset only moves when a header is produced; otherwise it stays the
                        // same, and the loop relies on FromBytes returning false to stop.
                        if (header is { })
                        {
                            _log.LogDebug("Panel {0} received command of type {1} with {2} Content Bytes", panel.GlobalIdentifier, header.PacketType, header.Content.Length);

                            // Adjust offset and remaining Bytes for next iteration
                            offset += bytesProcessed;
                            bytesRemaining -= bytesProcessed;
                            // Headers are awaited one at a time, so the director handles packets
                            // from one buffer in the order they arrived.
                            await panelDirector.HandleCommand(panel, header);
                            header = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // A decryption failure, raised directly or wrapped once, closes the panel
                        // with its own reason code and breaks out of the loop. The StartReceive
                        // call that follows then finds no socket and posts nothing.
                        if (e is DecryptionFailedException || e.InnerException is DecryptionFailedException)
                        {
                            _log.LogError(e, "Error Decrypting packet from panel " + panel.MacAddress);
                            await CloseClientSocket(panel.ReceiveArgs,
                                __Interfaces__.PanelDisconnectionReason.DecryptionError);
                            break;
                        }

                        // Any other error is rethrown to the outer catch, which closes the panel
                        // with UnknownError and skips the next receive.
                        throw;
                    }
                } while (moreData && bytesRemaining > 0);

                // The next read is posted only after every header in this buffer has been handled,
                // so each session has at most one read outstanding.
                await StartReceive(receiveEventArgs);
            }
            catch (Exception ex)
            {
                // Covers errors from the session lookup, the logging scope, parsing and the
                // director; each ends the connection rather than leaving a read unposted.
                _log.LogError(ex, "Error Parsing Header");
                await CloseClientSocket(receiveEventArgs, __Interfaces__.PanelDisconnectionReason.UnknownError);
            }
        }

          /// <summary>
          /// Sends one packet through the session's shared send buffer. The send lock gives one
          /// send at a time per panel. It is taken here and released in ProcessSend, or here when
          /// the send cannot be started. If the lock is not free within the configured time, the
          /// panel is closed with reason TimedOut.
          /// </summary>
          public async Task StartSend(SocketAsyncEventArgs sendEventArgs, byte[] toSend)
        {
            var panel = sendEventArgs.UserToken as PanelSession;

            using var l = _log.BeginScope(new[]
            {
                new KeyValuePair<string, object>("tenant", panel.TenantId),
                new KeyValuePair<string, object>("panel", panel.GlobalIdentifier)
            });

            _log.LogTrace("Panel {0} called start send", panel.GlobalIdentifier);

            // Stops accepting messages due to disconnection
            if (sendEventArgs.AcceptSocket == null)
                return;

            // TimeBeforeAutoDisconnect is read as milliseconds. Example: a value of 30000 gives a
            // 30-second wait for the previous send to finish.
            var sendLockTimeout = TimeSpan.FromMilliseconds(_config.TimeBeforeAutoDisconnect);
            // WaitAsync with a timeout returns false instead of throwing, so a send stuck on a
            // slow or dead panel leads to a disconnect here.
            if (!await panel.SendLock.WaitAsync(sendLockTimeout))
            {
                _log.LogWarning("Panel {0} previous send did not complete within {1}, disconnecting", panel.GlobalIdentifier,
                    sendLockTimeout);
                await CloseClientSocket(sendEventArgs, __Interfaces__.PanelDisconnectionReason.TimedOut);
                return;
            }

            bool willRaiseEvent;
            try
            {
                // The socket is checked again after the lock is taken, because a disconnect may
                // have cleared it while this call was waiting.
                Socket s = sendEventArgs.AcceptSocket;
                if (s == null)
                {
                    panel.ReleaseSendLock();
                    return;
                }

                if (_log.IsEnabled(LogLevel.Trace))
                    _log.LogTrace("SENT {0}", BitConverter.ToString(toSend));

                // The window is resized to the payload length before copying. Example: a 24-byte
                // packet makes SendAsync send exactly bytes offset..offset+23 of the 1040-byte
                // buffer.
                sendEventArgs.SetBuffer(sendEventArgs.Offset, toSend.Length);
                Buffer.BlockCopy(toSend, 0, sendEventArgs.Buffer, sendEventArgs.Offset, toSend.Length);
                // A packet longer than the buffer space after the offset makes SetBuffer throw,
                // and the catch below releases the lock before rethrowing.
                willRaiseEvent = s.SendAsync(sendEventArgs);
            }
            catch
            {
                // Releasing the lock before rethrowing keeps a failed start from blocking later
                // sends until the lock timeout runs out.
                panel.ReleaseSendLock();
                throw;
            }

            // With a synchronous completion no Completed event fires, so ProcessSend must run here
            // to release the lock.
            if (!willRaiseEvent)
                await ProcessSend(sendEventArgs, false);
        }

        /// <summary>
        /// Completes a send. The send lock is released before anything else, so the next queued
        /// send can go ahead even when this one failed. A socket error then closes the panel with
        /// SocketErrorOnSend.
        /// </summary>
        private async Task ProcessSend(SocketAsyncEventArgs e, bool @async)
        {
            var panel = e.UserToken as PanelSession;
            // Releasing before the logging scope and error check means the lock is never held
            // across CloseClientSocket.
            panel.ReleaseSendLock();

            using var l = _log.BeginScope(new[]
            {
                new KeyValuePair<string, object>("tenant", panel.TenantId),
                new KeyValuePair<string, object>("panel", panel.GlobalIdentifier)
            });

            _log.LogTrace("Panel {0} called process send {1}", panel.GlobalIdentifier, async ? "asynchronously" : "synchronously");

            // A send that completes with any error other than Success closes the connection; the
            // bytes that were not sent are not retried.
            if (e.SocketError != SocketError.Success)
            {
                _log.LogWarning("Panel {0} failed to send due to {1}", panel.GlobalIdentifier, e.SocketError);
                await CloseClientSocket(e, __Interfaces__.PanelDisconnectionReason.SocketErrorOnSend);
            }
        }

        /// <summary>
        /// Runs when AcceptAsync completes asynchronously; it continues the same ProcessAccept path
        /// that a synchronous completion uses, with the flag set for logging.
        /// </summary>
        private async void AcceptEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            await ProcessAccept(e, true);
        }

        /// <summary>
        /// Shared completion handler for both args of every session; LastOperation tells whether a
        /// read or a write finished.
        /// </summary>
        private async void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    await ProcessReceive(e, true);
                    break;
                case SocketAsyncOperation.Send:
                    await ProcessSend(e, true);
                    break;
                // Only receives and sends are started on these args, so any other operation raises
                // an exception; it escapes from this async void handler.
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive");
            }
        }

        /// <summary>
        /// Raised by a session whose activity timer expired; the panel is closed with reason
        /// TimedOut through the normal teardown path.
        /// </summary>
        private async void Panel_TimedOut(object sender, EventArgs e)
        {
            PanelSession panel = sender as PanelSession;

            _log.LogInformation("Panel {0} has timed out", panel.GlobalIdentifier);

            await CloseClientSocket(panel.ReceiveArgs, __Interfaces__.PanelDisconnectionReason.TimedOut);
        }

        /// <summary>
        /// Raised by a session that judges its own connection invalid. The socket is closed and
        /// cleared and the session disposed directly, without the Disconnecting flag or the state
        /// manager removal done in CloseClientSocket.
        /// </summary>
        private void Token_ConnectionInvalid(object sender, EventArgs e)
        {
            PanelSession panel = sender as PanelSession;

            if (panel == null)
            {
                _log.LogWarning("Connection invalid called but panel session not supplied");
                return;
            }

            // Shutdown and Close are wrapped separately so that the socket reference is cleared
            // even if one of them throws.
            if (panel.ReceiveArgs.AcceptSocket != null)
            {
                try
                {
                    panel.ReceiveArgs.AcceptSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }

                try
                {
                    panel.ReceiveArgs.AcceptSocket.Close();
                }
                catch { }

                panel.ReceiveArgs.AcceptSocket = null;
            }

            // Here the send args object itself is dropped from the session, whereas
            // CloseClientSocket only clears the socket on it.
            if (panel.SendArgs != null)
                panel.SendArgs = null;

            try
            {
                panel.Dispose();
            }
            catch
            {

            }
        }


        /// <summary>
        /// Handles completion of panel commands
        /// </summary>
        private async void Panel_CommandCompleted(object sender, CommandCompletedEventArgs e)
        {
            // Reacts to a panel confirming that it finished a server command. Only two command
            // types need follow-up here; all others are logged and ignored.
            using var scope = _serviceScopeFactory.CreateScope();
            var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            var linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();
            var realtimeNotificationReporter = scope.ServiceProvider.GetRequiredService<IRealtimeNotificationReporter>();

            try
            {
            var session = sender as PanelSession;

            _log.LogDebug("Panel {0} Completed Command of type {1} was completed at {2}", e.Panel.GlobalIdentifier,
                e.CommandType, e.CompletedOn.ToLocalTime());
            // The sender is the session, while e.Panel describes the panel in the event arguments;
            // both are used below.
            switch (e.CommandType)
            {
                case ServerPacketType.UpdateFlashUserTable:
                    _log.LogDebug("Panel {0} User Table Updated. APB Access Prevented during APB Memory Update",
                        session.MacAddress);
                    // After the user table is rewritten, APB positions are not sent to the panel,
                    // and the panel's APB door support is read again from the database.
                    session.CanSendAPBPositions = false;
                    session.DoorsSupportAPB =
                        await panelDataManager.HasDoorsSupportingAPB(session.TenantId, (int)session.PanelId);
                    break;
                case ServerPacketType.HeresYourNewTableVersions:
                    // On confirmation of the new table versions, the panel-table-details link
                    // trigger is fired only if the panel and its site are found in the database.
                    var panel = await panelDataManager.FindPanel(session.TenantId, (int)session.PanelId);

                    if (panel != null)
                    {
                        var site = await panelDataManager.FindSite(session.TenantId, panel.SiteId);
                        await linkingManager.TriggerPanel(session.TenantId, null, session, site, panel,
                            Linking.Triggers.PanelTriggers.Updated);
                    }

                    // The realtime table-update status is reported as complete whether or not the
                    // database lookup above found the panel.
                    await realtimeNotificationReporter.TableUpdateStatus(
                        session.TenantId,
                        e.Panel.CustomerId,
                        e.Panel.PartitionId,
                        e.Panel.MacAddress.ToUpper(),
                        isError: false,
                        message: ByteTables.TableUpdateProcess_Comm_UpdateComplete,
                        isComplete: true);

                    break;
            }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Command Completed Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// For every panel connected for the tenant, sends one disable command per card in the
        /// event. Example: 3 panels and 2 cards give 6 commands, sent one after another.
        /// </summary>
        private async void ADDataManager_UserDisabled(object sender, UserDisabledEventArgs e)
        {
            using var scope = _serviceScopeFactory.CreateScope();

            // Only panels connected at this moment get the commands; this handler does not queue
            // anything for panels that are offline.
            foreach (var panel in await _panelStateManager.Connected(e.TenantId))
            {
                // Site code and card number are cast to the field widths the command takes, ushort
                // and uint.
                foreach (var card in e.ToDisable)
                {
                    try
                    {
                        await panel.Send(
                            new UserDisableCommand(panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber));
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "User Disable Exception: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the APB location of every user on one panel, but only when the panel is connected
        /// and reports APB support.
        /// </summary>
        private async void CommLink_ResetAllABP(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // The null-conditional chain treats a missing panel the same as one without APB
                // support, and nothing is sent.
                if (panel?.SupportsAPB() ?? false)
                    await panel.Send(new APBResetAllUsersLocationCommand(panel.PanelId), true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "ResetAllAPB Exception:");
            }
        }


        /// <summary>
        /// Ends emergency alarm mode on one panel; only panels that are door controllers are sent
        /// the command.
        /// </summary>
        private async void CommLink_DisengageEmergencyAlarm(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // A missing panel or a non-door panel makes the whole condition false, so nothing
                // is sent and nothing is logged.
                if (panel?.Is().Door() ?? false)
                    await panel.Send(new StopEmergencyAlarmModeCommand(panel.PanelId), true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Disengage Emergency Alarm Exception:");
            }
        }

        /// <summary>
        /// Regenerates the byte tables for one panel found by MAC in the database; the panel does
        /// not need a live session. This handler has no try/catch, so exceptions are not logged
        /// here.
        /// </summary>
        private async void CommLink_UpdatePanel(object sender, UpdatePanelEventArgs e)
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            var byteTableDirector = scope.ServiceProvider.GetRequiredService<IByteTableDirector>();

            // If no panel with that MAC exists for the tenant, nothing is generated.
            var panel = await panelDataManager.FindPanelByMac(e.TenantId, e.MacAddress, true, false, false);
            if (panel != null)
                await byteTableDirector.GenerateTablesForPanel(e.TenantId, true, false, panel);
        }


        /// <summary>
        /// Resumes normal operation for selected floors on each panel. The 1-based floor numbers
        /// are sorted, packed into runs of consecutive numbers, and each run is sent as one command
        /// with a 0-based start and a count.
        /// </summary>
        private async void CommLink_ResumeFloors(object sender, FloorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.FloorRelayIndexByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        if (panelMac.Value == null || panelMac.Value.Count == 0)
                            continue;

                        // floorIndexRef holds the last floor number added; -1 marks that no floor
                        // has been seen yet, which assumes floor numbers are never -1.
                        int floorIndexRef = -1;
                        List<int> currentCommandFloors = new List<int>();
                        // Example: floors {3,4,5,8,9} become 0-based [2,3,4] and [7,8], so two
                        // commands are sent: start 2 count 3, then start 7 count 2.
                        foreach (int floorIndex in panelMac.Value.OrderBy(a => a))
                        {
                            if (floorIndexRef == -1)
                            {
                                floorIndexRef = floorIndex;
                                currentCommandFloors.Add(floorIndex - 1);
                                continue;
                            }

                            // A gap in the numbering ends the current run: its command is sent and
                            // a new list is started for the next run.
                            if (floorIndexRef + 1 != floorIndex)
                            {
                                ResumeFloorCommand command = new ResumeFloorCommand(panel.PanelId,
                                    currentCommandFloors.Min(), currentCommandFloors.Count);
                                _log.LogDebug(
                                    "Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}",
                                    currentCommandFloors.Min(), currentCommandFloors.Count, panel.MacAddress);
                                await panel.Send(command, true);
                                currentCommandFloors = new List<int>();
                            }

                            // Floor numbers are stored shifted down by one, so floor 1 is sent as
                            // index 0.
                            currentCommandFloors.Add(floorIndex - 1);
                            floorIndexRef = floorIndex;
                        }

                        // The last run never meets a gap inside the loop, so it is sent here after
                        // the loop ends.
                        if (currentCommandFloors.Count > 0)
                        {
                            ResumeFloorCommand command = new ResumeFloorCommand(panel.PanelId,
                                currentCommandFloors.Min(), currentCommandFloors.Count);
                            _log.LogDebug(
                                "Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}",
                                currentCommandFloors.Min(), currentCommandFloors.Count, panel.MacAddress);
                            await panel.Send(command, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Resume Floor Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns selected doors on door panels to normal operation. New-format panels get one
        /// command listing all the doors; older panels get one ODM override command per door.
        /// </summary>
        private async void CommLink_ResumeDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Is().Door() ?? false)
                    {
                        // IsNewFormat picks the packet layout; the same choice is made in the door
                        // override and crisis handlers.
                        if (panel.IsNewFormat)
                            await panel.Send(OverrideDoorCommand.CreateResumeCommand(panel,
                                panelMac.Value.ToArray()), true);
                        else
                        {
                            // This two-argument OverrideODMDoorCommand is the resume form; the
                            // override handlers use the longer constructor that takes a mode and a
                            // flag.
                            foreach (int doorIndex in panelMac.Value)
                            {
                                OverrideODMDoorCommand command =
                                    new OverrideODMDoorCommand(panel.PanelId, doorIndex);
                                await panel.Send(command, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Resume Doors Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Resumes unmanaged doors, but only on panels that support them and use the new format;
        /// older-format panels receive nothing.
        /// </summary>
        private async void CommLink_ResumeUnmanagedDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Has().SupportForUnmanagedDoors() ?? false)
                    {
                        // There is no else branch, so an older-format panel with unmanaged door
                        // support is skipped without anything being logged.
                        if (panel.IsNewFormat)
                            await panel.Send(OverrideDoorCommand.CreateUnmanagedResumeCommand(panel,
                                panelMac.Value.ToArray()), true);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Resume Unmanaged Doors Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sends a reset to one Aperio lock, given by its door index, on a panel that is
        /// Aperio-capable.
        /// </summary>
        private async void CommLink_ResetAperioDevice(object sender, DoorSelectionEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel?.Is().Aperio() ?? false)
                    await panel.Send(
                        new AperioCommand(panel.PanelId, AperioCommand.AperioCommandType.Reset, e.DoorIndex), true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Reset Aperio Device Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sends a single open pulse to each selected door on each door panel, one command per
        /// door, in the order the doors are listed.
        /// </summary>
        private async void CommLink_PulseDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Is().Door() ?? false)
                    {
                        foreach (int doorIndex in panelMac.Value)
                        {
                            FennoLinCommand command = new FennoLinCommand(panel.PanelId, doorIndex);
                            await panel.Send(command, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Doors Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Passes a card read to one panel as if it came from one of its readers, using the event's
        /// site code and card number.
        /// </summary>
        private async void CommLink_SendMobileCredential(object sender, SendMobileCredentialArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // The reader index is increased by one for the command. Example: reader 0 is sent
                // as 1.
                SendCardReadFromServer command = new SendCardReadFromServer(panel.PanelId, e.SiteCode, e.CardNumber,
                    e.ReaderIndex + 1);
                await panel.Send(command, true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Doors Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Pulses unmanaged doors on panels that support them; each index is shifted by 8 before it
        /// is sent.
        /// </summary>
        private async void CommLink_PulseUnmanagedDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Has().SupportForUnmanagedDoors() ?? false)
                    {
                        foreach (int doorIndex in panelMac.Value)
                        {
                            // Example: unmanaged door 0 is sent as door 8 and door 2 as door 10,
                            // through the same FennoLinCommand used for managed doors.
                            FennoLinCommand command = new FennoLinCommand(panel.PanelId, doorIndex + 8);
                            await panel.Send(command, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Unmanaged Doors: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Overrides output relays on each listed panel. CommandHelper.OverrideOutput builds the
        /// commands from the override type and relay list, and ChainedSend sends them.
        /// </summary>
        private async void CommLink_OverrideRelays(object sender, OverrideRelaysEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.RelaysByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    // Unlike the door handlers, no panel-type check is made here; any connected
                    // panel receives the chained command set.
                    if (panel != null)
                        await panel.ChainedSend(true,
                            CommandHelper.OverrideOutput(panel, e.OverrideType, panelMac.Value.ToArray()));
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Relays Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Overrides inputs on IO or PRS panels, one command per input. Door panels shift the index
        /// by 64 first, and the result is cast to a byte.
        /// </summary>
        private async void CommLink_OverrideInputs(object sender, OverrideInputsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.InputsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        // The type test runs once per input, so a panel that is neither IO nor PRS
                        // loops through its inputs and sends nothing.
                        foreach (int inputIndex in panelMac.Value)
                            if (panel.Is().IO() || panel.Is().PRS())
                            {
                                // Example: input 3 on a door panel is sent as 67; on a non-door IO
                                // panel it is sent as 3.
                                if (panel.Is().Door())
                                {
                                    OverrideIOInputCommand command = new OverrideIOInputCommand(panel, e.OverrideType,
                                        (byte)(inputIndex + 64));
                                    await panel.Send(command, true);
                                }
                                else
                                {
                                    OverrideIOInputCommand command = new OverrideIOInputCommand(panel, e.OverrideType,
                                        (byte)inputIndex);
                                    await panel.Send(command, true);
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Inputs Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Overrides selected floors on each panel by packing them into runs of consecutive floors,
        /// like the resume handler. Each run is sent with the time-zone mode, an auto-reset flag
        /// and the minutes value.
        /// </summary>
        private async void CommLink_OverrideFloors(object sender, OverrideFloorsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.FloorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        if (panelMac.Value == null || panelMac.Value.Count == 0)
                            continue;

                        // The run packing matches CommLink_ResumeFloors: floors {3,4,5,8,9} are
                        // sent as start 2 count 3 and start 7 count 2.
                        int floorIndexRef = -1;
                        List<int> currentCommandFloors = new List<int>();
                        foreach (int floorIndex in panelMac.Value.OrderBy(a => a))
                        {
                            if (floorIndexRef == -1)
                            {
                                floorIndexRef = floorIndex;
                                currentCommandFloors.Add(floorIndex - 1);
                                continue;
                            }

                            if (floorIndexRef + 1 != floorIndex)
                            {
                                // Minutes defaults to 0 when the event has none; the auto-reset
                                // flag is true only for the AutoReset override type.
                                OverrideFloorCommand command = new OverrideFloorCommand(panel.PanelId,
                                    currentCommandFloors.Min(), currentCommandFloors.Count, e.TimeZoneMode,
                                    e.OverrideType == OverrideTypes.Schedule, e.Minutes ?? 0);
                                _log.LogDebug(
                                    "Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}",
                                    currentCommandFloors.Min(), currentCommandFloors.Count, e.TimeZoneMode,
                                    e.OverrideType == OverrideTypes.Schedule, panel.MacAddress);
                                await panel.Send(command, true);
                                currentCommandFloors = new List<int>();
                            }

                            currentCommandFloors.Add(floorIndex - 1);
                            floorIndexRef = floorIndex;
                        }

                        if (currentCommandFloors.Count > 0)
                        {
                            OverrideFloorCommand command = new OverrideFloorCommand(panel.PanelId,
                                currentCommandFloors.Min(), currentCommandFloors.Count, e.TimeZoneMode,
                                e.OverrideType == OverrideTypes.Schedule, e.Minutes ?? 0);
                            _log.LogDebug(
                                "Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}",
                                currentCommandFloors.Min(), currentCommandFloors.Count, e.TimeZoneMode,
                                e.OverrideType == OverrideTypes.Schedule, panel.MacAddress);
                            await panel.Send(command, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Floor Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Overrides doors on door panels. New-format panels get one command built by override type
        /// (endless, auto-resume or timed); older panels get one ODM command per door.
        /// </summary>
        private async void CommLink_OverrideDoors(object sender, OverrideDoorsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if ((panel?.Is().Door() ?? false))
                    {
                        // In the new-format switch, override types other than the three handled
                        // send nothing.
                        if (panel.IsNewFormat)
                            switch (e.OverrideType)
                            {
                                case OverrideTypes.Resume:
                                    await panel.Send(
                                        OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.TimeZoneMode,
                                            panelMac.Value.ToArray()), true);
                                    break;
                                case OverrideTypes.Schedule:
                                    await panel.Send(
                                        OverrideDoorCommand.CreateAutoResumeOverrideCommand(panel, e.TimeZoneMode,
                                            panelMac.Value.ToArray()), true);
                                    break;
                                case OverrideTypes.Time:
                                    if (!e.Minutes.HasValue)
                                        return;
                                    await panel.Send(
                                        OverrideDoorCommand.CreateTimedOverrideCommand(panel, e.TimeZoneMode,
                                            e.Minutes.Value, panelMac.Value.ToArray()), true);
                                    break;
                            }
                        else
                        {
                            // For older-format panels the last argument is false only for Endless,
                            // so both AutoReset and Timed give true, and Minutes is not used.
                            foreach (int doorIndex in panelMac.Value)
                            {
                                OverrideODMDoorCommand command = new OverrideODMDoorCommand(panel.PanelId,
                                    doorIndex, e.TimeZoneMode, e.OverrideType == OverrideTypes.Resume ? false : true);
                                await panel.Send(command, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Door Exception: {0}", ex.Message);
            }
        }


        /// <summary>
        /// Overrides unmanaged doors using the same new-format builders as managed doors. Panel
        /// support is checked first, but the format is not.
        /// </summary>
        private async void CommLink_OverrideUnmanagedDoors(object sender, OverrideUnmanagedDoorsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if ((panel?.Has().SupportForUnmanagedDoors() ?? false))
                    {
                        // Override types outside Endless, AutoReset and Timed fall through the
                        // switch and nothing is sent.
                        switch (e.OverrideType)
                        {
                            case OverrideTypes.Resume:
                                await panel.Send(
                                    OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.TimeZoneMode,
                                        panelMac.Value.ToArray()), true);
                                break;
                            case OverrideTypes.Schedule:
                                await panel.Send(
                                    OverrideDoorCommand.CreateAutoResumeOverrideCommand(panel, e.TimeZoneMode,
                                        panelMac.Value.ToArray()), true);
                                break;
                            case OverrideTypes.Time:
                                if (!e.Minutes.HasValue)
                                    return;
                                await panel.Send(
                                    OverrideDoorCommand.CreateTimedOverrideCommand(panel, e.TimeZoneMode,
                                        e.Minutes.Value, panelMac.Value.ToArray()), true);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Unmanaged Doors Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Asks one panel for its current time. The reply arrives later as a packet on the receive
        /// path; this handler only sends the request.
        /// </summary>
        private async void CommLink_GetPanelTime(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // This is sent with false as the second argument to Send, while most commands here
                // pass true.
                if (panel != null)
                    await panel.Send(new WhatsYourTimeCommand(panel.PanelId), false);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get Panel Time Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Asks one panel for the firmware version of the Aperio lock at the given door index.
        /// Unlike the reset handler, no Aperio check is made.
        /// </summary>
        private async void CommLink_GetAperioFirmwareVersion(object sender, DoorSelectionEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel != null)
                    await panel.Send(
                        new AperioCommand(panel.PanelId, AperioCommand.AperioCommandType.FirmwareVersion, e.DoorIndex),
                        false);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get Aperio Firmware Version Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Applies a crisis level to selected doors on each door panel. It first sends a
        /// security-level table for the panel's eight door slots, then overrides the doors when the
        /// level is above zero or resumes them when it is zero.
        /// </summary>
        private async void CommLink_DoorCrisisMode(object sender, DoorsCrisisLevelEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorsByPanel.Keys)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac);
                    if (panel?.Is().Door() ?? false)
                    {
                        // Eight slots, all set to 255 at the start; slots for doors not in the
                        // event keep that value.
                        uint[] securityValues = new uint[] { 255, 255, 255, 255, 255, 255, 255, 255 };
                        // Example: doors [0,2] at level 3 give [3,255,3,255,255,255,255,255]. A
                        // door index of 8 or more is skipped for the table but still included in
                        // the override commands below.
                        foreach (var idx in e.DoorsByPanel[panelMac])
                            if (securityValues.Length > idx)
                                securityValues[idx] = (uint)e.CrisisLevel.Level;

                        // The security levels are sent before the override, so the panel has the
                        // levels in place when the doors change state.
                        await panel.Send(
                            new HeresYourNewDoorSecurityLevelsCommand(panel.PanelId, securityValues),
                            true);
                        // The level decides the action: above zero locks the doors in the crisis
                        // door state with no end time, and zero resumes them.
                        if (panel.IsNewFormat)
                        {
                            if (e.CrisisLevel.Level > 0)
                                await panel.Send(
                                    OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.CrisisLevel.DoorState,
                                        e.DoorsByPanel[panelMac].ToArray()), true);
                            else
                                await panel.Send(
                                    OverrideDoorCommand.CreateResumeCommand(panel, e.DoorsByPanel[panelMac].ToArray()),
                                    true);
                        }
                        else
                        {
                            // Older panels get one ODM command per door: with the crisis door
                            // state and false when the level is above zero, or the resume form
                            // when it is zero.
                            foreach (int doorIndex in e.DoorsByPanel[panelMac])
                                if (e.CrisisLevel.Level > 0)
                                    await panel.Send(
                                        new OverrideODMDoorCommand(panel.PanelId, doorIndex, e.CrisisLevel.DoorState,
                                            false), true);
                                else
                                    await panel.Send(new OverrideODMDoorCommand(panel.PanelId, doorIndex), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Crisis Lockdown Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Asks one panel to log itself out by sending a forced logout command. The socket is not
        /// closed here; teardown follows through the normal receive path when the panel drops the
        /// link.
        /// </summary>
        private async void CommLink_DisconnectPanel(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // 0x01 is passed through to the command as given.
                if (panel != null)
                    await panel.Send(new ForcedLogoutCommand(panel.PanelId, 0x01), true);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Disconnect Panel Exception: {0}", ex.Message);
            }
        }

        private void CommLink_ConnectedPanelStatus(object sender, TargetCustomerOrPartitionEventArgs e)
        {
        }

        /// <summary>
        /// Sets software inputs to a given state on each listed panel, adjusting each index to the
        /// panel type before it is cast to a byte.
        /// </summary>
        private async void CommLink_SetSoftwareInputs(object sender, SetSoftwareInputsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.InputsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        foreach (var input in panelMac.Value)
                        {
                            // The adjustments below add up. Example: input 5 on a panel that is
                            // PRS and door becomes 69, and an ODM-series panel then takes one off,
                            // giving 68 if it is all three.
                            int index = input;
                            // The shift by 64 needs the panel to be both PRS and a door panel;
                            // CommLink_OverrideInputs shifts for any door panel.
                            if (panel.Is().PRS() && panel.Is().Door())
                                index = index + 64;
                            // ODM-series panels take a 1-based input number here and are sent the
                            // 0-based index, so input 1 is sent as 0.
                            if (panel.Is().ODMSeries())
                                index--;
                            // Any index outside 0 to 255 after adjustment is wrapped by the byte
                            // cast.
                            await panel.Send(new SetSoftwareInputCommand(panel, (byte)index, e.State), true);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Set Software Inputs Exception: {0}", ex.Message);
            }

        }
        /// <summary>
        /// Starts a firmware update on one panel. PRS panels are updated live through the session's
        /// firmware manager, and a failure raises a notification. Other panels are told to enter
        /// update mode, other services are told of it, and a notification is raised; if the site or
        /// panel record is missing, a failure notification is sent instead.
        /// </summary>
        private async void CommLink_PanelFirmwareUpdateMode(object sender, TargetPanelByEventArgs e)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var firmwareUpdateNotifier = scope.ServiceProvider.GetRequiredService<IFirmwareUpdateNotifier>();
            var notificationFactory = scope.ServiceProvider.GetRequiredService<NotificationFactory>();
            var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            var notificationManager = scope.ServiceProvider.GetRequiredService<INotificationManager>();
            try
            {
                var panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel != null)
                {
                    // The update path depends on the panel type: PRS panels are updated over the
                    // live connection, others are switched into firmware update mode.
                    if (panel.Is().PRS())
                    {
                        firmwareUpdateNotifier.NotifyLiveUpdate(panel);

                        // The live update is awaited here, so this handler runs until the firmware
                        // manager returns a status code.
                        var fwStatus = await panel.FirmwareUpdateManager.Start();

                        // Any status other than Success is reported as a failure notification, but
                        // only when the panel's database record can be found.
                        if (fwStatus != LiveFirmwareUpdate.FirmwareUpdateStatusCode.Started)
                        {
                            var hwPanel = await panelDataManager.FindPanel(panel.TenantId,
                                (int)panel.PanelId);
                            if (hwPanel != null)
                            {
                                var panelSite = await panelDataManager.FindSite(panel.TenantId, hwPanel.SiteId);
                                await notificationManager.SendNotifications(panel, hwPanel,
                                    notificationFactory.CommServerNotifications
                                        .FirmwareUpdateFailedNotification(panel, panelSite, hwPanel, fwStatus)
                                        .Finalize());
                            }
                        }
                    }
                    else
                    {
                        // The site and panel records are both needed to build the update-mode
                        // notification, so they are loaded before the command is sent.
                        var site = await panelDataManager.FindSite(panel.TenantId, panel.SiteId);
                        var hwPanel = await panelDataManager.FindPanel(panel.TenantId, (int)panel.PanelId);

                        // The command is sent only when both records exist; otherwise the failure
                        // notification below uses GenericError, and hwPanel may be null there.
                        if (site != null && hwPanel != null)
                        {
                            // The update command is sent before other services and users are
                            // notified, so the notices follow a command that has already been
                            // sent.
                            await panel.Send(new UpdateFirmwareCommand(panel.PanelId), true);
                            var syncAddress = panel.SendArgs.AcceptSocket.RemoteEndPoint as IPEndPoint;
                            {
                                // Notify other services
                                firmwareUpdateNotifier.NotifyFirmwareUpdate(panel);

                                await notificationManager.SendNotifications(panel, hwPanel,
                                    notificationFactory.PanelEventNotifications
                                        .CreatePanelFirmwareUpdateModeNotification(panel.TenantId, site, hwPanel,
                                            hwPanel.Name)
                                        .Finalize());
                            }
                        }
                        else
                        {
                            // This branch sends no command to the panel; it only reports the
                            // failure with a GenericError status.
                            await notificationManager.SendNotifications(panel, hwPanel,
                                notificationFactory.CommServerNotifications
                                    .FirmwareUpdateFailedNotification(panel, site, hwPanel,
                                        LiveFirmwareUpdate.FirmwareUpdateStatusCode.GenericError)
                                    .Finalize());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Firmware Update Mode Exception: {0}", ex.Message);
            }
        }
    }
}
