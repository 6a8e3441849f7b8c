/*
 * Public face of the update server: it is started and stopped asynchronously, reports how many
 * clients are connected, and raises events as clients connect, log in, report status and
 * disconnect.
 */
namespace ProtectorNet.UDPFirmwareUpdater.Server;

public interface IUDPFirmwareUpdateServer
{
    Task Start();

    Task Stop();

    public int ConnectedClients { get; }

    event EventHandler<ClientStatusEventArgs>? ClientStatus;

    event EventHandler<ClientConnectedEventArgs>? ClientConnected;

    event EventHandler<ClientDisconnectedEventArgs>? ClientDisconnected;

    event EventHandler<ClientLoggedInEventArgs>? ClientLoggedIn;
}
