/*
 * Contract for a single client's update session. Setup binds it to an id, a remote endpoint and a
 * UdpClient, and ProcessRecievedData is then fed each incoming Packet. The session reports its
 * stage, progress, panel id and firmware and bootloader versions, and raises status, login and
 * disconnect events.
 */
using System.Net;
using System.Net.Sockets;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.UDPFirmwareUpdater.Server;


/// <summary>
/// Sessions are IDisposable, so whoever creates one must dispose it.
/// </summary>
internal interface IClientUpdateSession : IDisposable
{
    string Id { get; }

    UDPFirmwareUpdateServer.UpdateStage Stage { get; }

    double PercentComplete { get; }

    bool NeedsBootLoaderUpdate { get; }

    uint PanelId { get; }

    FirmwareVersion FirmwareVersion { get; }

    BootLoaderVersion BootloaderVersion { get; }

    event EventHandler<ClientStatusEventArgs>? ClientStatus;

    event EventHandler<ClientLoggedInEventArgs>? ClientLoggedIn;

    event EventHandler<ClientDisconnectedEventArgs>? ClientDisconnected;


    void Setup(string id, IPEndPoint endPoint, UdpClient client);

    Task<bool> ProcessRecievedData(Packet packet);

    void ResetState(string reason = "");
}
