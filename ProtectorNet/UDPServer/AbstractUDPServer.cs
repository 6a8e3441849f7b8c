/*
 * Declares contracts for a UDP server and for a per-sender session, plus a base server that binds
 * a socket and sends each received datagram to a session. Start binds, logs and then loops on
 * ReceiveAsync. The sender's address and port form a key into _clients, and the subclass's
 * CreateSession supplies the session the first time a key appears. The Task that Start returns
 * completes only when the loop ends, which happens after Stop clears IsRunning and closes the
 * socket.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace ProtectorNet.UDPServer;

public interface IUDPServer
{
    Task Start(IPAddress address, int port, CancellationToken cancellationToken);
    void Stop();
}


public interface IUDPSession
{
    string Id { get; }
    /// <summary>
    /// Receives the raw payload of one datagram. The server awaits this call but ignores the bool
    /// it returns.
    /// </summary>
    Task<bool> ProcessReceivedData(byte[] data);
}

public abstract class AbstractUDPServer : IUDPServer, IDisposable
{
    protected readonly ILogger _logger;
    protected readonly IServiceScopeFactory _serviceScopeFactory;
    protected readonly ConcurrentDictionary<string, IUDPSession> _clients = new();
    protected UdpClient? listener;
    public abstract IUDPSession CreateSession(IPEndPoint endpoint, string id);
    public bool IsRunning { get; private set; }
    public int Port { get; private set; }

    public AbstractUDPServer(ILogger logger, IServiceScopeFactory serviceScopeFactory)
    {
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task Start(IPAddress address, int port, CancellationToken cancellationToken = default)
    {
        if (IsRunning) throw new InvalidOperationException("UDPServer already started");
        // Set before binding so that overlapping Start calls throw. It is cleared again if binding
        // fails.
        IsRunning = true;
        Port = port;

        try
        {
            listener = new UdpClient();
            // The NAT traversal option is only set on Windows.
            if (OperatingSystem.IsWindows())
                listener.AllowNatTraversal(true);
            // This must come before Bind, because the option cannot change once the socket is
            // bound.
            listener.ExclusiveAddressUse = false;
            listener.Client.Bind(new IPEndPoint(address, port));
            _logger.LogInformation("RENBELIX UDP Server Started");   
        }
        catch (Exception exp)
        {

            _logger.LogError("Failed to start RENBELIX server: {0}", exp.Message);
            IsRunning = false;
            // A bind failure completes the returned Task normally instead of faulting it. Callers
            // see the failure only through the log and through IsRunning being false.
            return;
        }
        _logger.LogInformation("RENBELIX UDP Server IsRunning" + IsRunning.ToString() + "listener" + listener?.ToString());
        while (IsRunning && listener != null)
        {
            try
            {
                UdpReceiveResult recievedResult = await listener.ReceiveAsync().ConfigureAwait(false);
                IPEndPoint endpoint = recievedResult.RemoteEndPoint;


                string id = $"{endpoint.Address}:{endpoint.Port}";
                IUDPSession client = _clients.GetOrAdd(id, (newId) => CreateSession(endpoint, newId));

                // The await makes sessions process datagrams one at a time before the next receive
                // starts.
                await client.ProcessReceivedData(recievedResult.Buffer);

            }
            catch (SocketException socketEx)
            {
                // OperationAborted is skipped in the log. Stop closing the socket during a pending
                // receive can produce this code.
                if(socketEx.SocketErrorCode != SocketError.OperationAborted)
                {
                    _logger.LogError(socketEx, "Error Recieving data");
                }
            }
            catch (Exception exp)
            {
                // Logging without rethrowing keeps the loop running after a failed datagram or a
                // failed session call.
                _logger.LogError(exp, "Error Recieving data");
            }
        }
    }

    public void Stop()
    {
        if (!IsRunning) throw new InvalidOperationException("UDP Server not running");
        IsRunning = false;
        _logger.LogInformation("Stopping UDP Server on port {0}", Port);
        try
        {
            listener?.Close();
        }
        catch { }
    }

    public void Dispose()
    {
        _logger.LogInformation($"Dispose is called to stop the RENBELIX UDP Server: {Port}");
        // The check lets Dispose run on a server that is stopped or was never started without Stop
        // throwing.
        if(IsRunning) Stop();
    }
}
