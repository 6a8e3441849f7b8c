/*
 * The contract of the UDP firmware updater: a server with Start, Stop, a connected-client count
 * and client lifecycle events. Its per-client session contract is IClientUpdateSession.
 */
using ProtectorNet.UDPFirmwareUpdater.Hex;

namespace ProtectorNet.UDPFirmwareUpdater.Server;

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
