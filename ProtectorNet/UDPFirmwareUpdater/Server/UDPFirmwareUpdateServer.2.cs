/*
 * Runs a UDP listener that receives firmware-update packets, keeps one session per remote address
 * and port, and re-raises session events as its own. Start binds the socket and loops on
 * ReceiveAsync until Stop clears IsRunning; each datagram is framed by DoInitialPacketValidation,
 * unescaped and CRC-checked by ParseData, then handed to the sender's session by DistributePacket
 * without being awaited. Sessions are resolved from a service scope opened in Start and disposed
 * in Stop. RemoveClient is the shared exit path for finished, failed and self-disconnected
 * sessions, and it detaches the handlers CreateClient attached.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    public class UDPFirmwareUpdateServer : IUDPFirmwareUpdateServer
    {
        private readonly ILogger<UDPFirmwareUpdateServer> _log;
        private readonly UDPFirmwareServerSettings _udpConfig;
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Created in Start and disposed in Stop or after a failed bind; CreateClient resolves
        /// sessions from it, so it must exist before the first packet arrives.
        /// </summary>
        private IServiceScope _serviceScope;
        /// <summary>
        /// One socket for the whole server: bound in Start, handed to every session in
        /// CreateClient, closed and set to null in Stop.
        /// </summary>
        private UdpClient listener;
        private const int MAX_BYTES_OF_ANY_INCOMING_PACKET = 256; // Arbitrary value but it should be way more than enough


        /// <summary>
        /// Keyed by the sender's "address:port", so a device that changes source port gets a
        /// separate session.
        /// </summary>
        private readonly ConcurrentDictionary<string, IClientUpdateSession> clients = new ConcurrentDictionary<string, IClientUpdateSession>();

        public UDPFirmwareUpdateServer(ILogger<UDPFirmwareUpdateServer> log, UDPFirmwareServerSettings udpConfig, IServiceScopeFactory serviceScopeFactory)
        {
            _udpConfig = udpConfig;
            _log = log;
            _serviceScopeFactory = serviceScopeFactory;
        }

        public bool IsRunning { get; private set; } = false;

        /// <summary>
        /// Counts sessions currently in the dictionary; entries leave through RemoveClient or Stop.
        /// </summary>
        public int ConnectedClients => this.clients.Values.Count;

        public event EventHandler<ClientStatusEventArgs>? ClientStatus;

        public event EventHandler<ClientConnectedEventArgs>? ClientConnected;

        public event EventHandler<ClientDisconnectedEventArgs>? ClientDisconnected;

        public event EventHandler<ClientLoggedInEventArgs>? ClientLoggedIn;

        /// <summary>
        /// The returned task completes only when the receive loop exits, which happens after Stop,
        /// so awaiting Start waits for the whole server lifetime. Calling it while already running
        /// throws.
        /// </summary>
        public async Task Start()
        {
            if (IsRunning) throw new InvalidOperationException("Already Running");
            this._log.LogInformation("Starting Firmware Update Server on port {0}", this._udpConfig.ListenPort);
            // Set before binding so a second Start call throws; the catch below resets it so Start
            // can be tried again after a bind failure.
            this.IsRunning = true;

            this._serviceScope = this._serviceScopeFactory.CreateScope();
            this.listener = new UdpClient();
            this.listener.AllowNatTraversal(true);
            // Lets other sockets bind the same port as this listener.
            this.listener.ExclusiveAddressUse = false;
            try
            {
                this.listener.Client.Bind(new IPEndPoint(IPAddress.Any, this._udpConfig.ListenPort));
            }
            catch
            {
                // Undoes everything set up above before rethrowing, leaving the server stopped
                // with no socket and no scope.
                this.IsRunning = false;
                this.listener.Close();
                this.listener = null;
                this._serviceScope.Dispose();
                throw;
            }

            // Stop clears IsRunning and closes the socket; the pending ReceiveAsync then faults,
            // the catch at the bottom logs it, and this condition ends the loop.
            while (this.IsRunning && this.listener != null)
            {
                try
                {
                    var receivedResult = await this.listener.ReceiveAsync().ConfigureAwait(false);
                    var endpoint = receivedResult.RemoteEndPoint;
                    var id = $"{endpoint.Address}:{endpoint.Port.ToString()}";

                    // The packets will be either command packets, which don't need a response or
                    // data transfers, which need to return an ACK after each packet
                    // Any response packets should be sent using data.RemoteEndPoint
                    _log.LogDebug("Received {0} bytes from {1}", receivedResult.Buffer.Length, id);

                    // The first datagram from a new endpoint creates its session even when that
                    // datagram fails validation below.
                    var client = this.clients.GetOrAdd(id, id =>
                    {
                        this._log.LogInformation("Client Connected. {0} as a new client from {1}", id, endpoint.Address.ToString());
                        return CreateClient(endpoint, id);
                    });

                    var checkResult = DoInitialPacketValidation(receivedResult.Buffer);
                    if (checkResult.ValidationResult == PacketValidationErrorType.Success)
                    {
                        // Example: with Position 2 and Length 5, toProcess holds 3 bytes copied
                        // from indexes 3 to 5, everything strictly between the start byte at 2 and
                        // the end byte at 6.
                        byte[] toProcess = new byte[checkResult.Length - 2]; // Removes the Start_of_header and End_of_transmission
                        Array.Copy(receivedResult.Buffer, checkResult.Position + 1, toProcess, 0, toProcess.Length); // Copy out the packet without the start of heading and end of transmission bytes

                        var packet = ParseData(toProcess, out var packetError);
                        if (packet != null && packetError == PacketValidationErrorType.Success)
                        {
                            try
                            {
                                // Not awaited, so the loop goes back to receiving at once; errors
                                // inside the session are handled within DistributePacket itself.
                                _ = DistributePacket(id, packet);
                            }
                            catch (ObjectDisposedException)
                            {
                                // Means the client was disconnected while we were processing the packet
                                this.clients.TryRemove(id, out var removed);
                            }
                            catch (Exception ex)
                            {
                                this._log.LogError(ex, "Error Processing Packet");
                            }
                        }
                        else
                        {
                            this._log.LogWarning("Ignoring Packet From {0} due to {1}", id, packetError);
                        }
                    }
                    else
                    {
                        this._log.LogDebug("Received Packet From {0} but was rejected due to {1} ({2}:{3})", id, checkResult.ValidationResult, checkResult.Position, checkResult.Length);
                    }
                }
                catch (Exception ex)
                {
                    // A failed receive is logged and the loop carries on while IsRunning holds.
                    this._log.LogError(ex, "Error Receiving data");
                }
            }
        }

        /// <summary>
        /// Order here is scope first, then socket, then dictionary entries. Entries removed by this
        /// method do not raise ClientDisconnected and keep their event handlers, unlike those
        /// removed through RemoveClient.
        /// </summary>
        public async Task Stop()
        {
            if (!IsRunning) throw new InvalidOperationException("Not Running");
            this.IsRunning = false;
            this._log.LogInformation("Stopping Firmware Update Server on port {0}", this._udpConfig.ListenPort);

            // Disposing of this scope disposes the existing IClientUpdateSession
            _serviceScope.Dispose();

            try
            {
                this._log.LogInformation("Tearing down UDP listener");
                if (this.listener != null)
                    this.listener.Close();
            }
            catch { }

            try
            {
                // Iterates a snapshot list so entries can be removed while looping; cleanup errors
                // are swallowed so the listener is still set to null afterwards.
                foreach (var client in this.clients.Select(x => x).ToList())
                {
                    this._log.LogDebug("Client {0} is being cleaned up", client.Key);
                    client.Value.ResetState("");
                    this.clients.TryRemove(client.Key, out var removed);
                }
            }
            catch { }
            this.listener = null;
        }

        /// <summary>
        /// Runs inside the GetOrAdd factory, so ClientConnected fires before the session is stored
        /// in the dictionary. Setup receives the id, the endpoint and the shared listener socket.
        /// </summary>
        private IClientUpdateSession CreateClient(IPEndPoint endpoint, string id)
        {
            var client = _serviceScope.ServiceProvider.GetRequiredService<IClientUpdateSession>();

            client.Setup(id, endpoint, this.listener);

            // These subscriptions are removed again in RemoveClient when the session leaves
            // through that path.
            client.ClientLoggedIn += Session_ClientLoggedIn;
            client.ClientDisconnected += Session_ClientDisconnected;
            client.ClientStatus += Session_ClientStatus;

            this.ClientConnected?.Invoke(this, new ClientConnectedEventArgs 
            { 
                Id = id
            });

            return client;
        }


        /// <summary>
        /// Looks the session up again by id; if it has already gone, for example removed by Stop,
        /// the packet is dropped without logging.
        /// </summary>
        private async Task DistributePacket(string id, Packet packet)
        {
            IClientUpdateSession? clientSession = null;
            if (this.clients.TryGetValue(id, out clientSession))
            {
                try
                {
                    var done = await clientSession.ProcessRecievedData(packet);
                    // A true result means the session has finished its update, so it is removed as
                    // a success with no reason.
                    if (done)
                        RemoveClient(clientSession, true, null);
                }
                catch (Exception ex)
                {
                    this._log.LogError(ex, "Exception thrown receiving data for panel {0}", id);
                    try
                    {
                        // The disconnect reason prefers the inner exception's full text and falls
                        // back to the outer message.
                        RemoveClient(clientSession, false, $"Exception: {ex.InnerException?.ToString() ?? ex.Message}");
                    }
                    catch (Exception ex2)
                    {
                        this._log.LogError(ex2, "Error removing client");
                    }
                }
            }
        }

        /// <summary>
        /// ResetState runs on every call, but only the call whose TryRemove succeeds unsubscribes,
        /// raises ClientDisconnected and disposes, so a session removed twice is announced and
        /// disposed only once.
        /// </summary>
        private void RemoveClient(IClientUpdateSession client, bool wasSuccess, string? reason)
        {
            // This may cause data to be returned but who cares, the client is dead for all purposes
            // anyway

            client.ResetState("");
            if (this.clients.TryRemove(client.Id, out var removed))
            {
                // Clear low-level events
                client.ClientLoggedIn -= Session_ClientLoggedIn;
                client.ClientDisconnected -= Session_ClientDisconnected;
                client.ClientStatus -= Session_ClientStatus;

                this.ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs
                {
                    Id = client.Id,
                    PanelId = client.PanelId,
                    WasSuccessful = wasSuccess,
                    DisconnectReason = reason
                });

                try
                {
                    // Dispose failures are ignored because the session is already out of the
                    // dictionary.
                    client.Dispose();
                } catch { }
            }
        }


        /// <summary>
        /// Re-raises the session's status with this server as sender, copying each field into a new
        /// args object.
        /// </summary>
        private void Session_ClientStatus(object? sender, ClientStatusEventArgs e)
        {
            var session = sender as IClientUpdateSession;
            
            // Bubble up event
            this.ClientStatus?.Invoke(this, new ClientStatusEventArgs
            { 
                Id = e.Id,
                PanelId = e.PanelId,
                OverallProgress = e.OverallProgress,
                Stage = e.Stage
            });
        }

        /// <summary>
        /// A session reporting its own disconnect goes through the same RemoveClient path as
        /// finished or failed sessions.
        /// </summary>
        private void Session_ClientDisconnected(object? sender, ClientDisconnectedEventArgs e)
        {
            var session = sender as IClientUpdateSession;
            RemoveClient(session, e.WasSuccessful, e.DisconnectReason);
        }

        /// <summary>
        /// Copies the login details into new args raised with this server as sender.
        /// </summary>
        private void Session_ClientLoggedIn(object? sender, ClientLoggedInEventArgs e)
        {
            var session = sender as IClientUpdateSession;

            // Bubble up event
            this.ClientLoggedIn?.Invoke(this, new ClientLoggedInEventArgs
            {
                Id = e.Id,
                PanelId = e.PanelId,
                BootloaderVersion = e.BootloaderVersion,
                FirmwareVersion = e.FirmwareVersion
            });
        }

        /// <summary>
        /// Unescapes the frame body and checks its trailing CRC. The escape byte 0x10 makes the
        /// next byte literal: 10 10 gives 10, 10 01 gives 01, 10 41 gives 41, while a bare 01 or 04
        /// fails as MalformedEscapeCharacters. A lone trailing 10 adds nothing. The returned Packet
        /// holds the unescaped bytes including both CRC bytes.
        /// </summary>
        private Packet? ParseData(byte[] data, out PacketValidationErrorType valResult)
        {
            var parsedData = new List<byte>();
            var escapeCharFound = false;
            foreach (var b in data)
            {
                switch (b)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        if (escapeCharFound)
                        {
                            parsedData.Add(b);
                            escapeCharFound = false;
                        }
                        else
                        {
                            escapeCharFound = true;
                        }
                        break;
                    case (byte)ReceivedCharType.StartOfHeader:
                    case (byte)ReceivedCharType.EndOfTransmission:
                        if (escapeCharFound)
                        {
                            parsedData.Add(b);
                            escapeCharFound = false;
                        }
                        else
                        {
                            _log.LogWarning("Encountered non escaped start of end bytes. Something has gone wrong");
                            valResult = PacketValidationErrorType.MalformedEscapeCharacters;
                            return null;
                        }
                        break;
                    default:
                        parsedData.Add(b);
                        escapeCharFound = false;
                        break;
                }
            }


            // Packet should have 2 bytes of CRC16 at the end
            // Incoming is converted to 16 bit ushort
            if (parsedData.Count < 2)
            {
                valResult = PacketValidationErrorType.PartialPacket;
                return null;
            }
            // The CRC is stored low byte first: final bytes 34 12 give 0x1234, which is compared
            // with Helpers.CalculateCrc over every byte before those two.
            var crcLow = parsedData[parsedData.Count - 2] & 0xFF;
            var crcHigh = (parsedData[parsedData.Count - 1] << 8) & 0xFF00;

            var crc = crcLow | crcHigh;

            var calcCRC = Helpers.CalculateCrc(parsedData.ToArray(), parsedData.Count - 2);
            if (calcCRC == crc)
            {
                valResult = PacketValidationErrorType.Success;
                return new Packet(parsedData.ToArray(), calcCRC);
            }
            else
            {
                valResult = PacketValidationErrorType.FailedCRC;
            }
            return null;
        }

        /// <summary>
        /// A frame runs from an unescaped StartOfHeader to an unescaped EndOfTransmission, and an
        /// EscapeChar before any of these three bytes makes it plain data.
        /// </summary>
        internal enum ReceivedCharType : byte
        {
            StartOfHeader = 0x01,
            EndOfTransmission = 0x04,
            EscapeChar = 0x10
        }

        /// <summary>
        /// Position and Length stay -1 unless the result is Success, where they give the index of
        /// the start byte and the frame size including both framing bytes.
        /// </summary>
        private class PacketValidationResult
        {
            public PacketValidationResult(PacketValidationErrorType valResult, int position = -1, int length = -1)
            {
                ValidationResult = valResult;
                Position = position;
                Length = length;
            }
            public PacketValidationErrorType ValidationResult { get; }
            public int Position { get; }
            public int Length { get; }
        }

        /// <summary>
        /// Finds the frame in a datagram from the last unescaped start byte and the last unescaped
        /// end byte. Example: 01 58 01 41 04 gives starts [0,2] and ends [4], so Position 2 and
        /// Length 3. An end byte before the first start, or a last start after the last end, is
        /// rejected as MalformedEscapeCharacters, and a frame longer than
        /// MAX_BYTES_OF_ANY_INCOMING_PACKET is TooLong.
        /// </summary>
        private PacketValidationResult DoInitialPacketValidation(byte[] buffer)
        {
            if (buffer.Length == 0)
                return new PacketValidationResult(PacketValidationErrorType.NoData);

            var startHeaders = FindStartHeaderIndexes(buffer);
            var endHeaders = FindEndOfPacketIndexes(buffer);

            if (startHeaders.Count == 0)
                return new PacketValidationResult(PacketValidationErrorType.IncorrectHeader);
            else if (endHeaders.Count == 0)
                return new PacketValidationResult(PacketValidationErrorType.PartialPacket);

            else if (startHeaders[0] > endHeaders[0])
                return new PacketValidationResult(PacketValidationErrorType.MalformedEscapeCharacters);

            // We want the last known start of header and end of header, not the first ones we get
            // if there are other non heading items

            var lastEndHeader = endHeaders[endHeaders.Count - 1];
            var lastStartHeader = startHeaders[startHeaders.Count - 1];
            if (lastStartHeader > lastEndHeader)
                return new PacketValidationResult(PacketValidationErrorType.MalformedEscapeCharacters);

            var length = (lastEndHeader - lastStartHeader) + 1;
            if (length > MAX_BYTES_OF_ANY_INCOMING_PACKET)
                return new PacketValidationResult(PacketValidationErrorType.TooLong);

            return new PacketValidationResult(PacketValidationErrorType.Success, lastStartHeader, length);
        }

        /// <summary>
        /// Each escape byte flips the flag, so an even run of escapes leaves the next start byte
        /// unescaped: 10 10 01 records the 01, while 10 01 does not. Any other byte clears the
        /// flag.
        /// </summary>
        private IList<int> FindStartHeaderIndexes(byte[] data)
        {
            var toReturn = new List<int>();
            bool escapeCharFound = false;
            int i = 0;
            foreach (var b in data)
            {
                switch (b)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        escapeCharFound = !escapeCharFound;
                        break;
                    case (byte)ReceivedCharType.StartOfHeader:
                        if (!escapeCharFound)
                        {
                            toReturn.Add(i);
                        }
                        else
                        {
                            escapeCharFound = false;
                        }
                        break;
                    case (byte)ReceivedCharType.EndOfTransmission:
                        // If the EOT is ever found, set escape char found to false
                        escapeCharFound = false;
                        break;
                    default:
                        escapeCharFound = false;
                        break;
                }
                i++;
            }
            return toReturn;
        }

        /// <summary>
        /// Mirrors FindStartHeaderIndexes for the end byte, using the same flag rules with the two
        /// framing bytes swapped.
        /// </summary>
        private IList<int> FindEndOfPacketIndexes(byte[] data)
        {
            var toReturn = new List<int>();
            bool escapeCharFound = false;
            int i = 0;
            foreach (var b in data)
            {
                switch (b)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        escapeCharFound = !escapeCharFound;
                        break;
                    case (byte)ReceivedCharType.StartOfHeader:
                        // If this is ever found, set escape char found to false
                        escapeCharFound = false;
                        break;
                    case (byte)ReceivedCharType.EndOfTransmission:
                        if (!escapeCharFound)
                        {
                            toReturn.Add(i);
                        }
                        else
                        {
                            escapeCharFound = false;
                        }
                        break;
                    default:
                        escapeCharFound = false;
                        break;
                }
                i++;
            }
            return toReturn;
        }

        /// <summary>
        /// Description holds the display label for each stage, which differs from the member name;
        /// LoggedIn, for instance, shows as Erasing.
        /// </summary>
        public enum UpdateStage
        {
            [Description("Error")]
            Unknown = 0,

            [Description("Erasing")]
            LoggedIn = 1,

            [Description("Erased")]
            Erased = 2,

            [Description("Upload")]
            UpdatingFirmware = 3,

            [Description("Verify")]
            VerifyCRC = 4,

            [Description("Restart")]
            Restart = 5
        }

        static readonly ushort[] crc_table = {
            0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
            0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef
        };

        /// <summary>
        /// Only Success lets a packet through; for every other value Start logs the reason and
        /// drops the datagram.
        /// </summary>
        private enum PacketValidationErrorType
        {
            Success,
            IncorrectHeader,
            FailedCRC,
            TooLong,
            PartialPacket,
            MalformedEscapeCharacters,
            NoData
        }
    }
}
