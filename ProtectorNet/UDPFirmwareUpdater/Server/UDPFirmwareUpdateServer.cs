/*
 * Runs a UDP listener that receives framed firmware-update packets from panels and hands each one
 * to a session for that endpoint. Start binds the port and loops. Each datagram's remote
 * "address:port" selects or creates a session, and DoInitialPacketValidation finds the last
 * unescaped start-to-end span. ParseData then unescapes that span and checks its CRC, and
 * DistributePacket passes the packet on. Sessions are resolved from a service scope that Start
 * creates and Stop disposes, and every session is given the same listener socket. Session events
 * are raised again from the server, and a finished or failed session is unsubscribed, reported as
 * disconnected and disposed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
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
        /// <summary>
        /// Measured on the raw datagram from start-of-header to end-of-transmission inclusive, so
        /// escape bytes count toward the limit.
        /// </summary>
        private const int MAX_BYTES_OF_ANY_INCOMING_PACKET = 256;


        /// <summary>
        /// The Description text differs from the member name, for example LoggedIn is described as
        /// "Erasing" and Unknown as "Error". Anything that shows a stage by its Description gets
        /// those words.
        /// </summary>
        public enum UpdateStage
        {
            [Description("Error")]
            Unknown,

            [Description("Erasing")]
            LoggedIn,

            [Description("Erased")]
            Erased,

            [Description("Upload")]
            UpdatingFirmware,

            [Description("Verify")]
            VerifyCRC,

            [Description("Restart")]
            Restart
        }

        /// <summary>
        /// On failure Position and Length stay -1. On success Position is the index of the
        /// start-of-header byte in the datagram, and Length runs from there through the
        /// end-of-transmission byte inclusive.
        /// </summary>
        class PacketValidationResult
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

        enum PacketValidationErrorType
        {
            Success,
            IncorrectHeader,
            FailedCRC,
            TooLong,
            PartialPacket,
            MalformedEscapeCharacters,
            NoData
        }

        /// <summary>
        /// Framing bytes 0x01, 0x04 and 0x10. Any of them inside a frame's body is sent with a 0x10
        /// in front of it.
        /// </summary>
        internal enum ReceivedCharType : byte
        {
            StartOfHeader = (byte)'\x1',
            EndOfTransmission = (byte)'\x4',
            EscapeChar = (byte)'\x10'
        }

        private UdpClient listener;
        private readonly ILogger<UDPFirmwareUpdateServer> _log;
        private readonly UDPFirmwareServerSettings _udpConfig;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Created in Start and disposed in Stop. Every session comes from this one scope.
        /// </summary>
        private IServiceScope _serviceScope;

        private static readonly ushort[] crc_table = new ushort[]
        {
            0,     4129,  8258,  12387, 16516, 20645, 24774, 28903,
            33032, 37161, 41290, 45419, 49548, 53677, 57806, 61935
        };

        /// <summary>
        /// Keyed by "address:port", so a panel that sends from a new port is treated as a new
        /// client with its own session.
        /// </summary>
        private readonly ConcurrentDictionary<string, IClientUpdateSession> clients = new ConcurrentDictionary<string, IClientUpdateSession>();

        public UDPFirmwareUpdateServer(ILogger<UDPFirmwareUpdateServer> log, UDPFirmwareServerSettings udpConfig, IServiceScopeFactory serviceScopeFactory)
        {
            this._udpConfig = udpConfig;
            this._log = log;
            this._serviceScopeFactory = serviceScopeFactory;
        }

        public bool IsRunning { get; private set; }

        // This is a count of panels trying to update not the total number of panels being liste to be updated
        public int ConnectedClients => this.clients.Values.Count;

        public event EventHandler<ClientStatusEventArgs> ClientStatus;

        public event EventHandler<ClientConnectedEventArgs> ClientConnected;

        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        public event EventHandler<ClientLoggedInEventArgs> ClientLoggedIn;

        /// <summary>
        /// The returned task runs until Stop. IsRunning is set before the bind, so a second Start
        /// throws instead of binding the port again.
        /// </summary>
        public async Task Start()
        {
            if (this.IsRunning)
                throw new InvalidOperationException("Already Running");

            this._log.LogInformation("Starting Firmware Update Server on port {0}", this._udpConfig.ListenPort);

            this.IsRunning = true;

            this._serviceScope = this._serviceScopeFactory.CreateScope();

            this.listener = new UdpClient();
            // NAT traversal (an IP protection level) can be set on Windows only; elsewhere it throws and the server never bound.
            if (OperatingSystem.IsWindows())
                this.listener.AllowNatTraversal(true);
            // Turns off exclusive use of the address before the bind, which must come after this
            // setting for it to take effect.
            this.listener.ExclusiveAddressUse = false;

            try
            {
                this.listener.Client.Bind(new IPEndPoint(IPAddress.Any, this._udpConfig.ListenPort));
            }
            catch
            {
                this.IsRunning = false;
                this.listener.Close();
                this.listener = null;
                this._serviceScope.Dispose();
                throw;
            }

            // Stop sets IsRunning to false and closes the socket, which makes the pending
            // ReceiveAsync throw. The outer catch logs that, and this condition then ends the
            // loop.
            while (this.IsRunning && this.listener != null)
            {
                try
                {
                    var receivedResult = await this.listener.ReceiveAsync().ConfigureAwait(false);
                    var endpoint = receivedResult.RemoteEndPoint;
                    var id = $"{endpoint.Address}:{endpoint.Port.ToString()}";
                    _log.LogDebug("Received {0} bytes from {1}", receivedResult.Buffer.Length, id);

                    // The session is created before the datagram is validated. A malformed first
                    // datagram therefore still registers the endpoint and raises ClientConnected.
                    var clientSession = this.clients.GetOrAdd(id, (id2) =>
                    {
                        this._log.LogInformation("Client Connected. {0} as a new client from {1}", id, endpoint.Address.ToString());
                        return CreateClient(endpoint, id);
                    });

                    var validation = DoInitialPacketValidation(receivedResult.Buffer);
                    if(validation.ValidationResult == PacketValidationErrorType.Success)
                    {
                        // Length includes both framing bytes, so subtracting two and starting one
                        // past Position leaves only the escaped body. For example, 01 A B C 04 at
                        // Position 0 has Length 5 and yields A B C.
                        var toProcess = new byte[validation.Length - 2];
                        Array.Copy(receivedResult.Buffer, validation.Position+1, toProcess, 0, toProcess.Length); // Buffer will contain Start of Header and Crc

                        var packet = ParseData(toProcess, out var packetError);
                        if(packet != null && packetError == PacketValidationErrorType.Success)
                        {
                            try
                            {
                                DistributePacket(id, packet);
                            }
                            catch (ObjectDisposedException)
                            {
                                // Dropping a disposed session means the next datagram from that
                                // endpoint builds a new one through GetOrAdd.
                                _ = this.clients.TryRemove(id, out _);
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
                        this._log.LogDebug("Received Packet From {0} but was rejected due to {1} ({2}:{3})", id, validation.ValidationResult, validation.Position, validation.Length);
                    }
                }
                catch (Exception ex)
                {
                    this._log.LogError(ex, "Error Receiving data");
                }
            }
        }

        /// <summary>
        /// Throws if the server is not running.
        /// </summary>
        public async Task Stop()
        {
            if (!this.IsRunning)
                throw new InvalidOperationException("Not Running");

            this.IsRunning = false;

            this._log.LogInformation("Stopping Firmware Update Server on port {0}", this._udpConfig.ListenPort);

            // The scope is disposed before the sessions are reset.
            this._serviceScope.Dispose();

            try
            {
                _log.LogInformation("Tearing down UDP listener");
                listener?.Close();
            }
            catch { }

            try
            {
                // The entries are copied to a list first because RemoveClient, which disconnect
                // handling can reach, removes entries while the loop runs.
                var clientList = this.clients.ToList();
                foreach (var client in clientList) //all of these will get removed in the session_clientdontnect
                {
                    this._log.LogDebug("Client {0} is being cleaned up", client.Key);
                    client.Value.ResetState(""); // This will fire the diconnect event
                    _ = clients.TryRemove(client.Key, out _); // Incase the disconnect fails for some reason
                }
            }
            catch { }

            // Clearing the listener also makes the receive loop's condition false.
            listener = null;
        }

        /// <summary>
        /// Called only from the GetOrAdd factory. The handlers are attached before ClientConnected
        /// is raised, and the session enters the dictionary only after this method returns.
        /// </summary>
        private IClientUpdateSession CreateClient(IPEndPoint endpoint, string id)
        {
            var session = this._serviceScope.ServiceProvider.GetRequiredService<IClientUpdateSession>();
            session.Setup(id, endpoint, this.listener);
            session.ClientLoggedIn += Session_ClientLoggedIn;
            session.ClientDisconnected += Session_ClientDisconnected;
            session.ClientStatus += Session_ClientStatus;

            this.ClientConnected?.Invoke(this, new ClientConnectedEventArgs()
            {
                Id = id
            });

            return session;
        }

        /// <summary>
        /// Gives the packet to the session for that endpoint. When the session reports that it is
        /// done, it is removed as a success. When the session throws, it is removed as a failure,
        /// with the inner exception's message preferred as the reason. An unknown id does nothing.
        /// </summary>
        private async Task DistributePacket(string id, Packet packet)
        {
            IClientUpdateSession clientSession = null;
            if (this.clients.TryGetValue(id, out clientSession))
            {
                try
                {
                    var done = await clientSession.ProcessRecievedData(packet);
                    if (done)
                    {
                        RemoveClient(clientSession, true, null);
                    }
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Exception thrown receiving data for panel {0}", id);
                    try
                    {
                        RemoveClient(clientSession, false, ex.InnerException?.Message ?? ex.Message);
                    }
                    catch(Exception ex2)
                    {
                        _log.LogError(ex2, "Error removing client");
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// The session is reset before its entry is removed. Only the call whose TryRemove succeeds
        /// detaches the handlers, raises ClientDisconnected and disposes the session, so removals
        /// from Stop, from DistributePacket and from the session's own disconnect event report each
        /// session once.
        /// </summary>
        private void RemoveClient(IClientUpdateSession client, bool wasSuccess, string reason)
        {
            client.ResetState(""); // just incase it's hitng the exception having not been logged in yet

            if (this.clients.TryRemove(client.Id, out _))
            {
                client.ClientLoggedIn -= this.Session_ClientLoggedIn;
                client.ClientDisconnected -= this.Session_ClientDisconnected;
                client.ClientStatus -= this.Session_ClientStatus;

                this.ClientDisconnected?.Invoke(
                    this, new ClientDisconnectedEventArgs()
                    {
                        Id = client.Id,
                        PanelId = client.PanelId,
                        WasSuccessful = wasSuccess,
                        DisconnectReason = reason
                    });

                try
                {
                    // Errors from Dispose are swallowed, so the disconnect has already been
                    // reported even if cleanup fails.
                    client.Dispose();
                }catch { }
            }
        }

        /// <summary>
        /// Raised again with the server as the sender, copying the session's fields into new event
        /// args.
        /// </summary>
        private void Session_ClientStatus(object sender, ClientStatusEventArgs e)
        {
            var session = sender as IClientUpdateSession;
            this.ClientStatus?.Invoke(this, new ClientStatusEventArgs()
            {
                Id = e.Id,
                PanelId = e.PanelId,
                OverallProgress = e.OverallProgress,
                Stage = e.Stage
            });
        }

        /// <summary>
        /// A disconnect raised by the session itself goes through the same removal path as a
        /// failure found by the server.
        /// </summary>
        private void Session_ClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            var session = sender as IClientUpdateSession;
            this.RemoveClient(session, e.WasSuccessful, e.DisconnectReason);
        }

        private void Session_ClientLoggedIn(object sender, ClientLoggedInEventArgs e)
        {
            var session = sender as IClientUpdateSession;
            this.ClientLoggedIn?.Invoke(this, new ClientLoggedInEventArgs()
            {
                Id = e.Id,
                PanelId = e.PanelId,
                BootloaderVersion = e.BootloaderVersion,
                FirmwareVersion = e.FirmwareVersion
            });
        }

        /// <summary>
        /// Removes escaping from the frame body with one flag. A 0x10 sets the flag, and a second
        /// 0x10 straight after it is kept as a literal. A flagged 0x01 or 0x04 is kept as data,
        /// while an unflagged one rejects the packet. A flagged ordinary byte is kept and the 0x10
        /// before it is dropped. The last two unescaped bytes are the CRC, low byte first, so 0x34
        /// then 0x12 reads as 0x1234. The CRC is checked against the command and payload bytes.
        /// </summary>
        private Packet ParseData(byte[] data, out PacketValidationErrorType valResult)
        {
            var dataList = new List<byte>();
            var escape = false;

            foreach (var x in data)
            {
                switch (x)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        if (escape)
                        {
                            dataList.Add(x);
                            escape = false;
                        }
                        else
                        {
                            escape = true;
                        }

                        break;

                    case (byte)ReceivedCharType.StartOfHeader:
                    case (byte)ReceivedCharType.EndOfTransmission:
                        if (!escape)
                        {
                            _log.LogWarning("Encountered non escaped start of end bytes. Something has gone wrong");
                            valResult = PacketValidationErrorType.MalformedEscapeCharacters;
                            return null;
                        }

                        dataList.Add(x);
                        escape = false;
                        break;

                    default:
                        dataList.Add(x);
                        escape = false;
                        break;
                }
            }

            // At least a command byte and two CRC bytes are needed. Anything shorter would make
            // the Packet constructor allocate a negative length.
            if (dataList.Count < 1 + sizeof(UInt16)) // command byte and CRC
            {
                valResult = PacketValidationErrorType.NoData;
                return null;
            }

            var crc = (int)dataList[dataList.Count - 2] & 0xFF;

            crc |= (dataList[dataList.Count - 1] << 8) & 0xFF00;

            var computedCrc = Helpers.CalculateCrc(dataList.ToArray(), dataList.Count - 2);

            if (computedCrc == crc)
            {
                valResult = PacketValidationErrorType.Success;
                return new Packet(dataList.ToArray(), (ushort)computedCrc);
            }

            valResult = PacketValidationErrorType.FailedCRC;
            return null;
        }

        /// <summary>
        /// Does some very basic checks to confirm if this is a valid packet, the position details are needed,
        /// as this same server instance will receive communication from the firmware packets. Where those start packets will be at zero index.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private PacketValidationResult DoInitialPacketValidation(byte[] buffer)
        {
            // Uses the last unescaped header and the last unescaped end in the datagram, so when a
            // datagram holds several frames only the final one is kept. For example, in 01 A 04 01
            // B 04 the headers are at {0,3} and the ends at {2,5}, which gives Position 3 and
            // Length 3. The first header must also come before the first end.
            if (buffer.Length == 0)
                return new PacketValidationResult(PacketValidationErrorType.NoData);

            IList<int> headerIndexes = FindStartHeaderIndexes(buffer);
            var endOfPacketIndexes = FindEndOfPacketIndexes(buffer);

            if (headerIndexes.Count == 0)
                return new PacketValidationResult(PacketValidationErrorType.IncorrectHeader);

            if (endOfPacketIndexes.Count == 0)
                return new PacketValidationResult(PacketValidationErrorType.PartialPacket);

            if (headerIndexes[0] > endOfPacketIndexes[0]) //header must come before the end in this data found
                return new PacketValidationResult(PacketValidationErrorType.MalformedEscapeCharacters);

            var latestEndOfPacketIndex = endOfPacketIndexes[endOfPacketIndexes.Count - 1];
            var latestHeaderIndex = headerIndexes[headerIndexes.Count - 1];

            if (latestHeaderIndex > latestEndOfPacketIndex) //header must come before the end in this data found
                return new PacketValidationResult(PacketValidationErrorType.MalformedEscapeCharacters);

            var length = (latestEndOfPacketIndex - latestHeaderIndex) + 1;
            if (length > MAX_BYTES_OF_ANY_INCOMING_PACKET)
                return new PacketValidationResult(PacketValidationErrorType.TooLong);

            return new PacketValidationResult(PacketValidationErrorType.Success, latestHeaderIndex, length);
        }

        /// <summary>
        /// Escape handling here matches ParseData. 10 10 is a literal escape, so the byte after it
        /// is not escaped, and an escaped 0x01 clears the flag without being recorded.
        /// </summary>
        private IList<int> FindStartHeaderIndexes(byte[] data)
        {
            var indexes = new List<int>();
            var escaped = false;
            var index = 0;
            foreach (var x in data)
            {
                switch (x)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        escaped = !escaped;
                        break;
                    case (byte)ReceivedCharType.StartOfHeader:
                        if (!escaped)
                            indexes.Add(index);
                        else
                            escaped = false;
                        break;
                    case (byte)ReceivedCharType.EndOfTransmission:
                        escaped = false;
                        break;
                    default:
                        escaped = false;
                        break;
                }

                index++;
            }

            return indexes;
        }

        /// <summary>
        /// Mirrors FindStartHeaderIndexes, but records unescaped 0x04 bytes instead of 0x01 bytes.
        /// </summary>
        private IList<int> FindEndOfPacketIndexes(byte[] data)
        {
            var indexes = new List<int>();
            var escaped = false;
            var index = 0;
            foreach (var x in data)
            {
                switch (x)
                {
                    case (byte)ReceivedCharType.EscapeChar:
                        escaped = !escaped;
                        break;
                    case (byte)ReceivedCharType.StartOfHeader:
                        escaped = false;
                        break;
                    case (byte)ReceivedCharType.EndOfTransmission:
                        if (!escaped)
                            indexes.Add(index);
                        else
                            escaped = false;
                        break;
                    default:
                        escaped = false;
                        break;
                }

                index++;
            }

            return indexes;
        }
    }
}
