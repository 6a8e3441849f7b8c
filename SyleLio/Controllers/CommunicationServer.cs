/*
 * Runs the TCP side of the panel link. A listening socket accepts connections, and each accepted
 * socket gets a PanelSession with its own receive and send SocketAsyncEventArgs, each backed by a
 * 1040-byte buffer. Accepts, receives and sends are chained: each completion, whether it finishes
 * inline or is raised through AcceptEventArgs_Completed or IO_Completed, ends by posting the next
 * operation, and sends wait on the session's Reset event until ProcessSend sets it. Received bytes
 * are parsed into headers and passed to IPanelDirector. Events raised on LocalCommServerLink
 * become panel commands sent to sessions that IPanelStateManager finds by tenant and MAC. Failure
 * paths go through CloseClientSocket, whose Disconnecting flag makes repeat closes return early.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.AD;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using PanelDisconnectionReason = ProtectorNet.Controllers.Gen1.Abstract.PanelDisconnectionReason;
using Task = System.Threading.Tasks.Task;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Accepts and manages the TCP connections of the panels and relays commands to them
    /// </summary>
    public partial class CommunicationServer : ICommunicationServer
    {
        /// <summary>
        /// Scoped services such as directors, data managers and notifiers are not kept in fields;
        /// each operation resolves them from a fresh scope, and that scope is disposed when the
        /// method ends.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<CommunicationServer> _log;
        private readonly LocalCommServerLink _commLink;
        /// <summary>
        /// Holds the connected sessions. The CommLink handlers look panels up here by tenant and
        /// MAC address, Stop sweeps every entry, and CloseClientSocket removes a session with its
        /// disconnect reason.
        /// </summary>
        private readonly IPanelStateManager _panelStateManager;
        /// <summary>
        /// Passed to ActivatorUtilities in ProcessAccept so each PanelSession gets its remaining
        /// constructor arguments from the container.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Supplies the listen port used by Bind and the backlog passed to Listen in Start.
        /// </summary>
        private readonly TCPServerConfiguration _config;
        /// <summary>
        /// Null until Start and again after Stop. StartAccept checks for null, so the accept chain
        /// ends once Stop has run.
        /// </summary>
        private Socket listenSocket;

        /// <summary>
        /// Creates an instance of the communication server
        /// </summary>
        public CommunicationServer(TCPServerConfiguration config, IServiceScopeFactory serviceScopeFactory, IPanelStateManager panelStateManager, LocalCommServerLink commLink, IServiceProvider serviceProvider, ILogger<CommunicationServer> log)
        {
            // Each handler subscribed below runs when LocalCommServerLink raises the matching
            // event. They are async void, so their exceptions reach no caller, and most of them
            // catch and log inside their own body.
            _log = log;
            _serviceScopeFactory = serviceScopeFactory;
            _serviceProvider = serviceProvider;
            _config = config;
            _commLink = commLink;
            //Link Call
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

            _panelStateManager = panelStateManager;
            _panelStateManager.Disconnected += PanelStateManager_Disconnected;
        }

        
        /// <inheritdoc />
        public async Task Start()
        {

            // The IADManager comes from a scope that is disposed when Start returns, but the
            // subscription stays on that instance. Stop can only detach it if its own scope
            // resolves the same instance.
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            //Register for user disabled events to notify panel
            adManager.UserDisabled += ADDataManager_UserDisabled;

            //Setup the listen socket
            listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Linger is off with a zero timeout, so Close returns at once instead of blocking on
            // unsent data.
            listenSocket.LingerState = new LingerOption(false, 0);
            // IPAddress.Any binds the port on every IPv4 interface. Bind throws if the port is
            // already taken, and Start then fails before any accept is posted.
            listenSocket.Bind(new IPEndPoint(IPAddress.Any, _config.ListenPort));
            // The backlog caps how many connections the operating system queues before they are
            // accepted.
            listenSocket.Listen(_config.MaxWaitingTCPClients);

            //Start listening for connections
            await StartAccept();
        }

        /// <inheritdoc />
        public async Task Stop()
        {
            // Resolves IADManager again to remove the handler that Start added.
            using var scope = _serviceScopeFactory.CreateScope();
            var adManager = scope.ServiceProvider.GetRequiredService<IADManager>();
            adManager.UserDisabled -= ADDataManager_UserDisabled;

            // Shutdown on a listening socket may throw. The error is swallowed so that Close still
            // runs and the field is still cleared.
            try
            {
                listenSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }

            try
            {
                listenSocket.Close();
            }
            catch (Exception)
            {
            }

            // Closing the listener makes the pending accept complete with an error. ProcessAccept
            // then calls StartAccept, which sees this null and stops instead of posting another
            // accept.
            listenSocket = null;

            // Sessions are closed only after the listener is gone, so no new panel joins while the
            // loop runs. Each session is closed with the ServerDown reason.
            var toKick = await _panelStateManager.AllConnected();
            foreach (var client in toKick)
            {
                await CloseClientSocket(client.ReceiveArgs, PanelDisconnectionReason.ServerDown);
            }
        }

        /// <inheritdoc />
        public async Task CloseClientSocket(IGen1PanelSession e, PanelDisconnectionReason disconnectReason)
        {
            // Gen1 callers hold the session as IGen1PanelSession. The cast reaches the receive
            // args that the private overload works from.
            await CloseClientSocket((e as IPanelSession)!.ReceiveArgs, disconnectReason);
        }


        /// <summary>
        /// Closes a clients socket if they are not already disconnecting
        /// </summary>
        private async Task CloseClientSocket(SocketAsyncEventArgs e, PanelDisconnectionReason disconnectReason)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var byteTableDirector = scope.ServiceProvider.GetRequiredService<IByteTableDirector>();


            // ProcessAccept stores the same PanelSession as UserToken on both the receive and the
            // send args, so closing through either args reaches the same session.
            var panel = e.UserToken as PanelSession;

            //If the panel is already disconnecting, do not close the session again
            if (panel!.Disconnecting)
                return;

            // The flag is set before the first await. A second close arriving after that point,
            // such as a timeout racing a receive failure, returns at the check above and does not
            // tear the session down twice.
            panel.Disconnecting = true;

            //Remove From Processing Panels List
            await byteTableDirector.ClearUpdatingState(panel.TenantId, panel.PanelId);

            // The steps run in this order: the updating state is cleared, the warning is logged,
            // the session is removed with its reason, the socket is shut down and closed, and the
            // session is disposed.
            _log.LogWarning("Panel {0} is being disconnected due to {1}", panel.GlobalIdentifier, disconnectReason);

            await _panelStateManager.RemoveConnection(panel, disconnectReason);

            if (e.AcceptSocket != null)
            {
                try
                {
                    //Shutdown throws if the other side has already shut down/already shutting down, so it's for cleanup only
                    e.AcceptSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                    // ignored
                }

                try
                {
                    //Close throws if shutdown throws
                    e.AcceptSocket.Close();
                }
                catch
                {
                    // ignored
                }

                // Nulling AcceptSocket ends the receive chain. StartReceive only posts a receive
                // while AcceptSocket is set, so the StartReceive call that follows a processed
                // receive posts nothing.
                e.AcceptSocket = null;
            }

            // The send args hold the same socket object, so their reference is cleared too.
            // StartSend then skips any later send for this session instead of sending on a closed
            // socket.
            if (panel.SendArgs != null)
                panel.SendArgs.AcceptSocket = null;


            try
            {
                // Dispose failures are swallowed so that a failing session cannot break the close
                // path, which has already removed the session by this point.
                panel.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Starts the client accept
        /// </summary>
        private async Task StartAccept()
        {
            // Stop clears listenSocket. Returning here ends the accept chain instead of calling
            // AcceptAsync on a closed socket.
            if (listenSocket == null)
            {
                _log.LogError("Start called but stop has already been called. Ignoring");
                return; //Stop has alrady been called, ignore
            }

           
            _log.LogDebug("Starting Accept on Server");

            //Setup an accept event handle. It will get called on each accept
            var acceptEventArg = new SocketAsyncEventArgs();
            acceptEventArg.Completed += AcceptEventArgs_Completed;

            // AcceptAsync returns false when it completed synchronously. In that case no Completed
            // event fires, so ProcessAccept must run here; when it returns true,
            // AcceptEventArgs_Completed calls ProcessAccept later.
            var willRaiseEvent = listenSocket.AcceptAsync(acceptEventArg);
            if (!willRaiseEvent)
                await ProcessAccept(acceptEventArg, false);
        }

        /// <summary>
        /// Processes an accept event, setting up buffer and send semaphore, then starts receive for the client
        /// </summary>
        private async Task ProcessAccept(SocketAsyncEventArgs acceptEventArgs, bool @async)
        {
            // A failed accept, including the aborted one after Stop closes the listener, only
            // closes any socket it produced. Control still falls through to StartAccept below,
            // which ends the chain once listenSocket is null.
            if (acceptEventArgs.SocketError != SocketError.Success)
            {
                acceptEventArgs.AcceptSocket?.Close();
            }
            else
            {
                _log.LogDebug("Processing {0} Accept on Server", async ? "async" : "sync");

                //Create our Receive and Send Event Args
                var receiveArgs = new SocketAsyncEventArgs();
                receiveArgs.Completed += IO_Completed;
                // Each session gets two separate 1040-byte buffers, so a receive and a send can be
                // in flight at the same time without sharing memory.
                receiveArgs.SetBuffer(new byte[1040], 0, 1040);

                var sendArgs = new SocketAsyncEventArgs();
                sendArgs.Completed += IO_Completed;
                sendArgs.SetBuffer(new byte[1040],0,1040);

                //Create a new Client Session
                var token = ActivatorUtilities.CreateInstance<PanelSession>(_serviceProvider, this, receiveArgs, sendArgs);
                receiveArgs.UserToken = token;
                // Both args reference the same accepted socket. CloseClientSocket later clears
                // both references.
                receiveArgs.AcceptSocket = acceptEventArgs.AcceptSocket;

                sendArgs.UserToken = token;
                sendArgs.AcceptSocket = acceptEventArgs.AcceptSocket;

                // The three session events route back into this class. A timeout or an invalid
                // connection closes the socket, and a completed command updates APB state or
                // reports the table update status.
                token.ActivityTimeout += Panel_TimedOut;
                token.CommandCompleted += Panel_CommandCompleted;
                token.ConnectionInvalid += Token_ConnectionInvalid;

                // The session is marked active with the next session id before its first receive
                // is posted. The receive then starts on the thread pool without being awaited, so
                // this panel's traffic does not hold up the accept chain that follows.
                token.MarkAsActive(await _panelStateManager.GetNextSessionId());

                //Start the socket recieveing from the client
                _ = Task.Run(() => StartReceive(receiveArgs));
            }


            //Accept the next client
            await StartAccept();
        }

        /// <summary>
        /// Listens to all began receives and completed receives, logging the bytes for each
        /// </summary>
        private async Task StartReceive(SocketAsyncEventArgs receiveSendEventArgs)
        {
            // Runs for the first receive after an accept and again after each processed receive. A
            // missing token, or one that is not a PanelSession, ends the chain silently.
            var userToken = receiveSendEventArgs?.UserToken;

            if (!(userToken is PanelSession panelSession))
                return;

            _log.LogDebug("Panel {0} called start receive", panelSession.GlobalIdentifier);

            try
            {
                // No receive is posted once CloseClientSocket has nulled AcceptSocket, which ends
                // this session's receive chain.
                if (receiveSendEventArgs?.AcceptSocket != null && receiveSendEventArgs.Buffer != null)
                {
                    // Restores the receive window to 1040 bytes from Offset before each receive.
                    // With the buffer created at offset 0 in ProcessAccept, this covers the whole
                    // buffer.
                    receiveSendEventArgs.SetBuffer(receiveSendEventArgs.Offset, 1040);
                    // A false result means the data is already in the buffer and IO_Completed will
                    // not fire, so ProcessReceive is called inline.
                    var willRaiseEvent = receiveSendEventArgs.AcceptSocket.ReceiveAsync(receiveSendEventArgs);
                    if (!willRaiseEvent)
                        await ProcessReceive(receiveSendEventArgs, false);
                }
            }
            catch (Exception e)
            {
                // Any exception while posting the receive, for example on a socket closed in the
                // meantime, closes the session with ReceiveFailure.
                _log.LogError(e, "Panel {0} Error Starting Receive", panelSession.GlobalIdentifier);
                await CloseClientSocket(receiveSendEventArgs, PanelDisconnectionReason.ReceiveFailure);
            }
        }

        

        /// <summary>
        /// Attempts to process any head received from our client
        /// </summary>
        private async Task ProcessReceive(SocketAsyncEventArgs receiveEventArgs, bool async)
        {


            // One scope serves every header parsed from this receive, so they all share the same
            // IPanelDirector instance.
            using var scope = _serviceScopeFactory.CreateScope();
            var panelDirector = scope.ServiceProvider.GetRequiredService<IPanelDirector>();

            try
            {
                var panel = receiveEventArgs.UserToken as PanelSession;
                _log.LogDebug("Panel {0} called process receive {1}", panel.GlobalIdentifier,
                    async ? "asynchronously" : "synchronously");
                // A socket error closes the session and returns without posting another receive.
                if (receiveEventArgs.SocketError != SocketError.Success)
                {
                    _log.LogWarning("Panel {0} failed to receive due to {1}", panel.GlobalIdentifier,
                        receiveEventArgs.SocketError);
                    await CloseClientSocket(receiveEventArgs, PanelDisconnectionReason.ReceiveFailure);
                    return;
                }

                //Close the connection if we received 0 bytes
                if (receiveEventArgs.BytesTransferred == 0)
                {
                    await CloseClientSocket(receiveEventArgs, PanelDisconnectionReason.Disconnected);
                    return;
                }

                // The loop walks the received bytes header by header. Example: 100 bytes arrive at
                // offset 0 and the first header uses 60, so offset becomes 60, bytesRemaining
                // becomes 40, and the next FromBytes call parses from there.
                var bytesRemaining = receiveEventArgs.BytesTransferred;
                var bytesProcessed = 0;
                var offset = receiveEventArgs.Offset;
                bool moreData = true;

                do
                {
                    try
                    {
                        // FromBytes reports how many bytes it consumed and whether more data may
                        // follow. Offset only advances when a header came back, and the loop ends
                        // when FromBytes returns false or no bytes are left.
                        moreData = PanelHeader.FromBytes(panel, receiveEventArgs.Buffer, offset, bytesRemaining,
                            out var header, out bytesProcessed);
                        if (header != null)
                        {
                            _log.LogDebug("Panel {0} received command of type {1} with {2} Content Bytes",
                                panel.GlobalIdentifier, header.PacketType, header.Content.Length);
                            offset += bytesProcessed;
                            bytesRemaining -= bytesProcessed;

                            // Headers are handled in order, and each one is awaited before the
                            // next is parsed.
                            await panelDirector.HandleCommand(panel, header);
                        }
                    }
                    catch (Exception e)
                    {
                        // A decryption failure, raised directly or wrapped as the inner exception,
                        // closes the session. The break then reaches StartReceive, which posts
                        // nothing because the close cleared AcceptSocket.
                        if (e is DecryptionFailedException || e.InnerException is DecryptionFailedException)
                        {
                            _log.LogError(e, "Error Decrypting packet from panel " + panel.MacAddress);
                            await CloseClientSocket(panel.ReceiveArgs, PanelDisconnectionReason.DecryptionFailure);
                            break;
                        }

                        // Any other exception leaves the loop and is caught by the outer handler,
                        // which logs it and closes the session with ReceiveFailure.
                        throw;
                    }
                } while (moreData && bytesRemaining > 0);

                //We're done dealing with the panel. Start the process all over by calling receive. The peer will resend what it has not recieved an ack for
                await StartReceive(receiveEventArgs);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Error Parsing Header");
                await CloseClientSocket(receiveEventArgs, PanelDisconnectionReason.ReceiveFailure);
            }
        }

        /// <summary>
        /// Copies toSend into the session's own send buffer and posts it. Each send waits on the
        /// session's Reset event, which ProcessSend sets when the previous send completes, so the
        /// shared buffer is not overwritten while a send is in flight. toSend must fit the
        /// 1040-byte buffer from Offset, or SetBuffer throws. Nothing is sent when the send args no
        /// longer have a socket.
        /// </summary>
        public async Task StartSend(SocketAsyncEventArgs sendEventArgs, byte[] toSend)
        {

            var panel = sendEventArgs.UserToken as PanelSession;
            _log.LogDebug("Panel {0} called start send", panel.GlobalIdentifier);

            if (sendEventArgs.AcceptSocket != null)
            {
                // WaitOne blocks the calling thread, not only the task, until ProcessSend sets
                // Reset.
                panel.Reset.WaitOne();

                // SetBuffer sets the count to the message length, so only those bytes go out. For
                // example, a 24-byte message sends bytes Offset through Offset plus 23.
                sendEventArgs.SetBuffer(sendEventArgs.Offset, toSend.Length);
                Buffer.BlockCopy(toSend, 0, sendEventArgs.Buffer, sendEventArgs.Offset, toSend.Length);

                // The same synchronous-completion rule as for receive applies: false means no
                // Completed event will fire, so ProcessSend runs inline.
                var willRaiseEvent = sendEventArgs.AcceptSocket.SendAsync(sendEventArgs);
                if (!willRaiseEvent)
                    await ProcessSend(sendEventArgs, false);

            }
        }

        
        
        /// <summary>
        /// Completes a send, releasing the send lock and closing the client if the send failed
        /// </summary>
        private async Task ProcessSend(SocketAsyncEventArgs e, bool async)
        {
            
            var panel = e.UserToken as PanelSession;
            // Reset is set before the error check, so a waiting StartSend is released even when
            // this send failed.
            panel.Reset.Set();

            _log.LogDebug("Panel {0} called process send {1}", panel.GlobalIdentifier, async ? "asynchronously" : "synchronously");

            // A failed send closes the session with SendFailure. A successful send needs no
            // further step, because receives run on their own chain.
            if (e.SocketError != SocketError.Success)
            {
                
                _log.LogWarning("Panel {0} failed to send due to {1}", panel.GlobalIdentifier, e.SocketError);
                await CloseClientSocket(e, PanelDisconnectionReason.SendFailure);
            }
        }

        /// <summary>
        /// Called after an accept async. Actually processes the accecpt by calling ProcessAccept
        /// </summary>
        private async void AcceptEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Runs when an accept completes asynchronously. ProcessAccept then sets up the session
            // and posts the next accept.
            await ProcessAccept(e, true);
        }

        /// <summary>
        /// Handles send/receive asyncs completions. Executes the associated Process command after.
        /// </summary>
        private async void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            // The receive and send args share this handler, so the operation kind decides which
            // Process method runs.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    await ProcessReceive(e, true);
                    break;
                case SocketAsyncOperation.Send:
                    await ProcessSend(e, true);
                    break;
                default:
                    // This is thrown from an async void handler, so it reaches no awaiting caller.
                    throw new ArgumentException(@"The last operation completed on the socket was not a receive");
            }
        }

        private async void Panel_TimedOut(object sender, EventArgs e)
        {
            // The sender is the PanelSession that raised ActivityTimeout. The close goes through
            // its receive args, like every other close path.
            var panel = sender as PanelSession;

            _log.LogInformation("Panel {0} has timed out", panel!.GlobalIdentifier);
            await CloseClientSocket(panel.ReceiveArgs, PanelDisconnectionReason.PanelTimedOut); //Close the panel's connection
        }

        /// <summary>
        /// Closes the session's socket directly. Unlike CloseClientSocket, it neither checks nor
        /// sets Disconnecting, does not clear the updating state, and does not remove the session
        /// from the state manager. It also nulls the session's whole SendArgs reference instead of
        /// only the socket on it.
        /// </summary>
        private void Token_ConnectionInvalid(object sender, EventArgs e)
        {
            var token = sender as PanelSession;
            if (token == null)
            {
                _log.LogWarning("Connection invalid called but panel session not supplied");
                return;
            }

            if (token.ReceiveArgs.AcceptSocket != null)
            {
                try
                {
                    //Shutdown throws if the other side has already shut down/already shutting down, so it's for cleanup only
                    token.ReceiveArgs.AcceptSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                    // ignored
                }

                try
                {
                    //Close throws if shutdown throws
                    token.ReceiveArgs.AcceptSocket.Close();
                }
                catch
                {
                    // ignored
                }

                token.ReceiveArgs.AcceptSocket = null;
            }

            if (token.SendArgs != null)
                token.SendArgs = null;

            try
            {
                token.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        private async void Panel_CommandCompleted(object sender, CommandCompletedEventArgs e)
        {
            // The scoped services are resolved before the try block, so an error while resolving
            // them is not caught by the handler below.
            using var scope = _serviceScopeFactory.CreateScope();
            var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            var linkingManager = scope.ServiceProvider.GetRequiredService<ACE.Server.ILinkingManager>();
            var realtimeNotificationReporter = scope.ServiceProvider.GetRequiredService<IRealtimeNotificationReporter>();
            try
            {
            // The sender is the session that finished the command, and e carries the panel
            // identity, command type and completion time used below.
            var session = sender as PanelSession;
            _log.LogDebug("Panel {0} Completed Command of type {1} was completed at {2}", e.Panel.GlobalIdentifier, e.CommandType, e.CompletedOn.ToLocalTime());
            switch(e.CommandType)
            {
                // After a user table update, sending APB positions is switched off and whether the
                // panel's doors support APB is read again from the data manager.
                case ServerPacketType.UpdateFlashUserTable:
                    _log.LogDebug("Panel {0} User Table Updated. APB Access Prevented during APB Memory Update", session.MacAddress);
                    session.CanSendAPBPositions = false;
                    session.DoorsSupportAPB = await panelDataManager.HasDoorsSupportingAPB(session.TenantId, (int)session.PanelId);
                    break;
                case ServerPacketType.HeresYourNewTableVersions:
                    // After new table versions, the Connected linking trigger runs only if the
                    // panel record is found. The completion status below is reported in both
                    // cases.
                    var panel = await panelDataManager.FindPanel(session.TenantId, (int)session.PanelId, false);
                    if (panel != null)
                    {
                        var site = await panelDataManager.FindSite(session.TenantId, panel.SiteId, false);
                        await linkingManager.TriggerPanel(session.TenantId, null, session, site, panel, ProtectorNet.Linking.Triggers.PanelTriggers.Connected);
                    }

                    // Reports the update-complete step for this panel, keyed by its MAC address in
                    // upper case.
                    await realtimeNotificationReporter.TableUpdateStatus(session.TenantId,
                        e.Panel.CustomerId, e.Panel.PartitionId,
                        e.Panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);

                    break;
            }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Command Completed Exception: {0}", ex.Message);
            }
        }

        private async void ADDataManager_UserDisabled(object sender, UserDisabledEventArgs e)
        {
            
            using var scope = _serviceScopeFactory.CreateScope();
            // Sends one UserDisableCommand for each disabled card to each connected panel, so 3
            // panels and 2 cards give 6 sends. A failing send is logged and the remaining sends
            // still go out.
            var connections = await _panelStateManager.AllConnected();
            foreach (var panel in connections)
            {
                foreach (var card in e.ToDisable)
                {
                    try
                    {
                        // Site code and card number are cast to ushort and uint, the types the
                        // command takes. A value out of range wraps under the default unchecked
                        // context.
                        await panel.Send(new UserDisableCommand(panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber));
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "User Disable Exception: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Resets a single panel to reset the immobilized APB users for the panel
        /// </summary>
        private async void CommLink_ResetAllABP(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                // Nothing is sent when the panel is not connected or does not support APB. The
                // null-conditional makes a missing panel compare as false.
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel?.SupportsAPB() == true)
                    await panel.Send(new APBResetAllUsersLocationCommand(panel.PanelId));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "ResetAllAPB Exception:");
            }
        }

        private async void CommLink_DisengageEmergencyAlarm(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                // Only door panels receive the stop-emergency-alarm command, and a panel that is
                // not connected is skipped.
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel?.Is().Door() == true)
                    await panel.Send(new StopEmergencyAlarmModeCommand(panel.PanelId));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Disengage Emergency Alarm Exception:");
            }
        }

        /// <summary>
        /// Regenerates the byte tables for the panel
        /// </summary>
        private async void CommLink_UpdatePanel(object sender, UpdatePanelEventArgs e)
        {
            // Looks the panel record up by MAC and regenerates its byte tables. An unknown MAC
            // does nothing.
            using var scope = _serviceScopeFactory.CreateScope();
            var panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            var byteTableDirector = scope.ServiceProvider.GetRequiredService<IByteTableDirector>();
            var panel = await panelDataManager.FindPanelByMac(e.TenantId, e.MacAddress, true, false, false);
            if (panel != null)
                await byteTableDirector.GenerateTablesForPanel(e.TenantId, true, panel);
        }

        private async void CommLink_ResumeFloors(object sender, FloorsSelectionEventArgs e)
        {
            try
            {
                // Each entry maps a panel MAC to floor indexes. Panels that are not connected are
                // skipped.
                foreach (var panelMac in e.FloorRelayIndexByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        // An empty or null floor list skips this panel only.
                        if (panelMac.Value == null || panelMac.Value.Count == 0)
                            continue;

                        // The indexes are sorted and split into runs of consecutive values, with
                        // one ResumeFloorCommand per run. Each command carries the run's lowest
                        // index minus one as its start and the run length as its count. Example:
                        // floors 3, 4, 5, 8, 9 send (2, 3) and then (7, 2).
                        int floorIndexRef = -1;
                        List<int> currentCommandFloors = new List<int>();

                        foreach (var floorIndex in panelMac.Value.OrderBy(a => a))
                        {
                            // A reference of -1 marks that no floor has been taken into a run yet.
                            if (floorIndexRef == -1)
                            {
                                floorIndexRef = floorIndex;
                                currentCommandFloors.Add(floorIndex - 1);
                            }
                            else
                            {
                                // A gap ends the current run and sends it. A repeated index also
                                // counts as a gap, so 3, 3, 4 sends (2, 1) and then (2, 2).
                                if (floorIndexRef + 1 != floorIndex)
                                {
                                    ResumeFloorCommand command = new ResumeFloorCommand(panel.PanelId, currentCommandFloors.Min(), currentCommandFloors.Count);
                                    _log.LogDebug("Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}", currentCommandFloors.Min(), currentCommandFloors.Count, panel.MacAddress);
                                    await panel.Send(command);
                                    currentCommandFloors = new List<int>();
                                }

                                currentCommandFloors.Add(floorIndex - 1);
                                floorIndexRef = floorIndex;
                                
                            }
                        }

                        // The loop only sends a run when a later gap closes it, so the last run is
                        // sent here.
                        if (currentCommandFloors.Count > 0)
                        {
                            ResumeFloorCommand command = new ResumeFloorCommand(panel.PanelId, currentCommandFloors.Min(), currentCommandFloors.Count);
                            _log.LogDebug("Sending Resume Floor Command to panel {2}, Floor Start Index of {0}, Floor Count of {1}", currentCommandFloors.Min(), currentCommandFloors.Count, panel.MacAddress);
                            await panel.Send(command);
                        }

                        


                    }

                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Resume Floor Exception: {0}", ex.Message);
            }
        }


        private async void CommLink_ResumeDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    // Only door panels are handled. New-format panels get one resume command that
                    // lists every door, and older panels get one OverrideODMDoorCommand per door,
                    // built with just the door index.
                    if (panel?.Is().Door() == true)
                    {
                        if (panel.IsNewFormat)
                            await panel.Send(OverrideDoorCommand.CreateResumeCommand(panel, panelMac.Value.ToArray()));
                        else
                        {
                            foreach (var doorIndex in panelMac.Value)
                            {
                                OverrideODMDoorCommand command = new OverrideODMDoorCommand(panel.PanelId, doorIndex);
                                await panel.Send(command);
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

        private async void CommLink_ResumeUnmanagedDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    // Only panels that support unmanaged doors, and among them only new-format
                    // ones, receive the resume. Other panels get nothing.
                    if (panel?.Has().SupportForUnmanagedDoors() == true)
                    {
                        if (panel.IsNewFormat)
                            await panel.Send(OverrideDoorCommand.CreateUnmanagedResumeCommand(panel, panelMac.Value.ToArray()));
                    }
                        
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Resume Unmanaged Doors Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_ResetAperioDevice(object sender, DoorSelectionEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // Only Aperio panels receive the reset, which targets the single door index given.
                if (panel?.Is().Aperio() == true)
                {
                    await panel.Send(new AperioCommand(panel.PanelId, AperioCommand.AperioCommandType.Reset, e.DoorIndex));
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Reset Aperio Device Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_PulseDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    // Each connected door panel receives one FennoLinCommand per listed door
                    // index, sent one after another.
                    if (panel?.Is().Door() == true)
                    {
                        foreach (var doorIndex in panelMac.Value)
                        {
                            FennoLinCommand command = new FennoLinCommand(panel.PanelId, doorIndex);
                            await panel.Send(command);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Doors Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_SendMobileCredential(object sender, SendMobileCredentialArgs e)
        {
            try
            {
                // Sends a card read as if the card were presented at the given reader. The reader
                // index goes out plus one, so reader 0 is sent as 1. If the panel is not
                // connected, the exception that follows is caught and logged.
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                SendCardReadFromServer command = new SendCardReadFromServer(panel.PanelId, e.SiteCode, e.CardNumber, e.ReaderIndex + 1);
                await panel.Send(command);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Doors Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_PulseUnmanagedDoors(object sender, DoorsSelectionEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.DoorIdByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Has().SupportForUnmanagedDoors() == true)
                    {
                        foreach (var doorIndex in panelMac.Value)
                        {
                            // Unmanaged door indexes are sent shifted by 8, so index 0 goes out as
                            // 8 and index 2 as 10.
                            FennoLinCommand command = new FennoLinCommand(panel.PanelId, doorIndex + 8);
                            await panel.Send(command);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Pulse Unmanaged Doors: {0}", ex.Message);
            }
        }

        private async void CommLink_PanelFirmwareUpdateMode(object sender, TargetPanelByEventArgs e)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();

            // All four services come from one scope that stays open for the whole handler,
            // including the awaited update.
            IFirmwareUpdateNotifier notifier = scope.ServiceProvider.GetRequiredService<IFirmwareUpdateNotifier>();
            NotificationFactory notificationFactory = scope.ServiceProvider.GetRequiredService<NotificationFactory>();
            IPanelDataManager panelDataManager = scope.ServiceProvider.GetRequiredService<IPanelDataManager>();
            INotificationManager notificationManager = scope.ServiceProvider.GetRequiredService<INotificationManager>();

            try
            {
                var panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);

                // A panel that is not connected gets no command and no notification.
                if (panel == null)
                    return;

                // PRS panels are updated live through their FirmwareUpdateManager. Any result
                // other than Success sends a failure notification that carries that result, but
                // only if the panel record is found.
                if (panel?.Is().PRS() == true)
                {
                    notifier.NotifyLiveUpdate(panel);

                    var result = await panel.FirmwareUpdateManager.Start();

                    if (result != FirmwareUpdateStatusCode.Success)
                    {
                        var hwPanel = await panelDataManager.FindPanel(panel.TenantId, (int)panel.PanelId, false);

                        if (hwPanel != null)
                        {
                            var site = await panelDataManager.FindSite(panel.TenantId, hwPanel.SiteId, false);
                            await notificationManager.SendNotifications(panel, hwPanel, notificationFactory.CommServerNotifications.FirmwareUpdateFailedNotification(panel, site, hwPanel, result).Finalize());
                        }
                    }
                }
                else
                {
                    // Other panels are told to enter firmware update mode, which needs both the
                    // site and the panel record. If either is missing, no command is sent and a
                    // failure notification with GenericError goes out instead.
                    var site = await panelDataManager.FindSite(panel.TenantId, panel.SiteId, false);
                    var hwPanel = await panelDataManager.FindPanel(panel.TenantId, (int)panel.PanelId, false);

                    if (site != null && hwPanel != null)
                    {
                        await panel.Send(new UpdateFirmwareCommand(panel.PanelId));

                        IPEndPoint ipEndPoint = panel.SendArgs.AcceptSocket.RemoteEndPoint as IPEndPoint;
                        // The notifier is called after the command has been passed to Send, and
                        // the firmware-update-mode notification follows.
                        notifier.NotifyFirmwareUpdate(panel);

                        await notificationManager.SendNotifications(panel, hwPanel, notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(panel.TenantId, site, hwPanel, hwPanel.Name, false).Finalize());
                    }
                    else
                        await notificationManager.SendNotifications(panel, hwPanel, notificationFactory.CommServerNotifications.FirmwareUpdateFailedNotification(panel, site, hwPanel, FirmwareUpdateStatusCode.GenericError).Finalize());
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Firmware Update Mode Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_OverrideRelays(object sender, OverrideRelaysEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.RelaysByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        // All relays of one panel go into a single chained send that CommandHelper
                        // builds from the override type.
                        await panel.ChainedSend(CommandHelper.OverrideOutput(panel, e.OverrideType, panelMac.Value.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Relays Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_OverrideInputs(object sender, OverrideInputsEventArgs e)
        {
            try
            {
                foreach (var panelMac in e.InputsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        // The panel-type test runs once per input inside the loop. Only IO or PRS
                        // panels receive commands.
                        foreach (var inputIndex in panelMac.Value)
                            if (panel.Is().IO() || panel.Is().PRS())
                            {
                                // On panels that are also door panels, the index is offset by 64
                                // before the byte cast, so input 3 goes out as 67. On other panels
                                // it is sent unchanged, and a value above 255 wraps in the cast.
                                if (panel.Is().Door())
                                {
                                    OverrideIOInputCommand command = new OverrideIOInputCommand(panel, e.OverrideType, (byte)(inputIndex + 64));
                                    await panel.Send(command);
                                }
                                else
                                {
                                    OverrideIOInputCommand command = new OverrideIOInputCommand(panel, e.OverrideType, (byte)inputIndex);
                                    await panel.Send(command);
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

        private async void CommLink_OverrideFloors(object sender, OverrideFloorsEventArgs e)
        {
            
            try
            {
                
                foreach (var panelMac in e.FloorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel != null)
                    {
                        // As with resume, an empty floor list skips this panel only.
                        if (panelMac.Value == null || panelMac.Value.Count == 0)
                            continue;

                        // Floors are grouped into runs as in CommLink_ResumeFloors: the indexes
                        // are sorted, one is subtracted, each consecutive run gets one command,
                        // and duplicates split a run.
                        int floorIndexRef = -1;
                        List<int> currentCommandFloors = new List<int>();

                        foreach (var floorIndex in panelMac.Value.OrderBy(a => a))
                        {
                            if (floorIndexRef == -1)
                            {
                                floorIndexRef = floorIndex;
                                currentCommandFloors.Add(floorIndex - 1);
                            }
                            else
                            {
                                if(floorIndexRef + 1 != floorIndex)
                                {
                                    // Each command also carries the requested time zone mode, a
                                    // flag that is true only for the TimeZoneMode override type,
                                    // and the minutes, with null sent as 0.
                                    OverrideFloorCommand command = new OverrideFloorCommand(panel.PanelId, currentCommandFloors.Min(), currentCommandFloors.Count,
                                                                                                                e.TimeZoneMode, e.OverrideType == OverrideTypes.TimeZoneMode, e.Minutes ?? 0);
                                    _log.LogDebug("Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}", currentCommandFloors.Min(),
                                                    currentCommandFloors.Count, e.TimeZoneMode, e.OverrideType == OverrideTypes.TimeZoneMode, panel.MacAddress);
                                    await panel.Send(command);
                                    currentCommandFloors = new List<int>();
                                }

                                currentCommandFloors.Add(floorIndex - 1);
                                floorIndexRef = floorIndex;
                                
                            }
                        }

                        if(currentCommandFloors.Count > 0)
                        {
                            OverrideFloorCommand command = new OverrideFloorCommand(panel.PanelId, currentCommandFloors.Min(), currentCommandFloors.Count,
                                                                                                                e.TimeZoneMode, e.OverrideType == OverrideTypes.TimeZoneMode, e.Minutes ?? 0);
                            _log.LogDebug("Sending Override Floor Command to panel {4}, Floor Start Index of {0}, Floor Count of {1}, Time Zone Mode {2} and Override Type {3}", currentCommandFloors.Min(),
                                            currentCommandFloors.Count, e.TimeZoneMode, e.OverrideType == OverrideTypes.TimeZoneMode, panel.MacAddress);
                            await panel.Send(command);
                        }

                        

                    }
                      
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Override Floor Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_OverrideDoors(object sender, OverrideDoorsEventArgs e)
        {
            
            try
            {
                foreach (var panelMac in e.DoorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Is().Door() == true)
                    {
                        // New-format panels get one command for all listed doors, chosen by
                        // override type. Any type not in the switch sends nothing.
                        if (panel.IsNewFormat)
                        {
                            switch (e.OverrideType)
                            {
                                case OverrideTypes.Endless:
                                    await panel.Send(OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.TimeZoneMode, panelMac.Value.ToArray()));
                                    break;
                                case OverrideTypes.TimeZoneMode:
                                    await panel.Send(OverrideDoorCommand.CreateAutoResumeOverrideCommand(panel, e.TimeZoneMode, panelMac.Value.ToArray()));
                                    break;
                                case OverrideTypes.Timed:
                                    // A timed override without minutes returns from the whole
                                    // handler, so panels later in the dictionary are not handled
                                    // either.
                                    if (e.Minutes == null)
                                        return;
                                    await panel.Send(OverrideDoorCommand.CreateTimedOverrideCommand(panel, e.TimeZoneMode, e.Minutes.Value, panelMac.Value.ToArray()));
                                    break;
                            }
                        }
                        else
                        {
                            foreach (var doorIndex in panelMac.Value)
                            {
                                // Older panels get one command per door. The last argument is
                                // false only for Endless and true for every other override type.
                                OverrideODMDoorCommand command = new OverrideODMDoorCommand(panel.PanelId, doorIndex, e.TimeZoneMode, e.OverrideType == OverrideTypes.Endless ? false : true);
                                await panel.Send(command);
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

        private async void CommLink_OverrideUnmanagedDoors(object sender, OverrideUnmanagedDoorsEventArgs e)
        {
            
            try
            {
                foreach (var panelMac in e.DoorsByPanelMac)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac.Key);
                    if (panel?.Has().SupportForUnmanagedDoors() == true)
                    {

                        // Sends the same commands as the new-format branch of
                        // CommLink_OverrideDoors, without a format check, and returns early in the
                        // same way when a timed override has no minutes.
                        switch (e.OverrideType)
                        {
                            case OverrideTypes.Endless:
                                await panel.Send(OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.TimeZoneMode, panelMac.Value.ToArray()));
                                break;
                            case OverrideTypes.TimeZoneMode:
                                await panel.Send(OverrideDoorCommand.CreateAutoResumeOverrideCommand(panel, e.TimeZoneMode, panelMac.Value.ToArray()));
                                break;
                            case OverrideTypes.Timed:
                                if (e.Minutes == null)
                                    return;
                                await panel.Send(OverrideDoorCommand.CreateTimedOverrideCommand(panel, e.TimeZoneMode, e.Minutes.Value, panelMac.Value.ToArray()));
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

        private async void CommLink_GetPanelTime(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // Only sends the time query to a connected panel; this handler does not wait for a
                // reply.
                if (panel != null)
                    await panel.Send(new WhatsYourTimeCommand(panel.PanelId));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get Panel Time Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_GetAperioFirmwareVersion(object sender, DoorSelectionEventArgs e)
        {
            try
            {
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                // Unlike the reset handler, this sends to any connected panel without checking for
                // Aperio support.
                if (panel != null)
                    await panel.Send(new AperioCommand(panel.PanelId, AperioCommand.AperioCommandType.FirmwareVersion, e.DoorIndex));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get Aperio Firmware Version Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_DoorCrisisMode(object sender, DoorsCrisisLevelEventArgs e)
        {
            try
            {
                // Each door panel first receives its security levels and then the door override or
                // resume built from the same door list.
                foreach (var panelMac in e.DoorsByPanel.Keys)
                {
                    IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, panelMac);

                    if (panel?.Is().Door() == true)
                    {
                        
                        //max value indicates ignored/no action to take (and are default)
                        uint[] securityValues = new uint[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }; 
                        // Each listed door index gets the crisis level, and indexes past the
                        // eighth entry are skipped. Example: doors 1 and 3 at level 2 give 0xFF,
                        // 2, 0xFF, 2, and 0xFF for every remaining entry.
                        foreach (var i in e.DoorsByPanel[panelMac])
                            if (securityValues.Length > i)
                                securityValues[i] = (uint)e.CrisisLevel.Level;

                        await panel.Send(new HeresYourNewDoorSecurityLevelsCommand(panel.PanelId, securityValues));

                        // A level above zero holds the doors in the level's door state with an
                        // endless override, and a level of zero or below resumes them. New-format
                        // panels get one command for all doors, and older panels get one command
                        // per door.
                        if (panel.IsNewFormat)
                        {
                            if (e.CrisisLevel.Level > 0)
                                await panel.Send(OverrideDoorCommand.CreateEndlessOverrideCommand(panel, e.CrisisLevel.DoorState, e.DoorsByPanel[panelMac].ToArray()));
                            else
                                await panel.Send(OverrideDoorCommand.CreateResumeCommand(panel, e.DoorsByPanel[panelMac].ToArray()));
                        }
                        else 
                        {
                            foreach (var doorIndex in e.DoorsByPanel[panelMac])
                                if (e.CrisisLevel.Level > 0)
                                    await panel.Send(new OverrideODMDoorCommand(panel.PanelId, doorIndex, e.CrisisLevel.DoorState, false));
                                else
                                    await panel.Send(new OverrideODMDoorCommand(panel.PanelId, doorIndex));
                        }

                        

                    }
                }
                    

               

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Crisis Lockdown Exception: {0}", ex.Message);
            }
        }

        private async void CommLink_DisconnectPanel(object sender, TargetPanelByEventArgs e)
        {
            try
            {
                // Asks the panel to log out with a ForcedLogoutCommand (argument 1) instead of
                // closing the socket from this side.
                IGen1PanelSession panel = await _panelStateManager.FindPanel<IGen1PanelSession>(e.TenantId, e.MacAddress);
                if (panel != null)
                    await panel.Send(new ForcedLogoutCommand(panel.PanelId, 1));
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Disconnect Panel Exception: {0}", ex.Message);
            }
        }

        

        private void CommLink_ConnectedPanelStatus(object sender, TargetCustomerOrPartitionEventArgs e)
        {
            
        }
    }
}
