/*
 * Two contracts for the UDP firmware updater. One is a server with Start, Stop, a connected-client
 * count and client lifecycle events. The other is an internal per-client session that takes in
 * packets, tracks stage, progress and reported versions, and raises its own status, login and
 * disconnect events.
 */
using ProtectorNet.UDPFirmwareUpdater.Hex;

namespace ProtectorNet.UDPFirmwareUpdater.Server;

internal interface IClientUpdateSession : IDisposable
{
    string Id { get; }
    UDPFirmwareUpdateServer.UpdateStage Stage { get; }
    double PercentComplete { get; }
    bool NeedsBootLoaderUpdate { get; }
    uint PanelId { get; }
    ProtectorNet.Controllers.Gen1.Abstract.FirmwareVersion FirmwareVersion { get; }
    BootLoaderVersion BootloaderVersion { get; }
    event EventHandler<ClientStatusEventArgs> ClientStatus;
    event EventHandler<ClientLoggedInEventArgs> ClientLoggedIn;
    event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
    /// <summary>
    /// Supplies the id, remote endpoint and UdpClient that the session works with.
    /// </summary>
    void Setup(string id, System.Net.IPEndPoint endPoint, System.Net.Sockets.UdpClient client);
    Task<bool> ProcessRecievedData(Packet packet);
    void ResetState(string reason = "");
}

/// <summary>
/// Used by the UDP Server class.
/// </summary>
public interface IUDPFirmwareUpdateServer
{
    Task Start();
    Task Stop();
    int ConnectedClients { get; }
    event EventHandler<ClientStatusEventArgs> ClientStatus;
    event EventHandler<ClientConnectedEventArgs> ClientConnected;
    event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
    event EventHandler<ClientLoggedInEventArgs> ClientLoggedIn;
}
