/*
 * Describes a panel's connection session. It holds the panel's identity, tenant and site
 * placement, encryption settings, the socket event args used for receiving and sending, and its
 * run mode and time zone. Commands go out through Send or ChainedSend. MarkAsActive,
 * MarkAsInactive and MarkSessionAsInvalid move the session between states.
 */
using ProtectorNet.CommonActors;
using System.Net.Sockets;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelSession : IAmAPanel, IDisposable, ICloneable
{
    FirmwareVersion Version {  get; set; }
    Guid TenantId { get; set; }

    bool Active { get; }
    bool Invalid { get; }
    string GlobalIdentifier { get; }

    SocketAsyncEventArgs ReceiveArgs { get; set; }
    SocketAsyncEventArgs SendArgs { get; set; }

    ushort SessionId { get; }
    uint PanelId { get; set; }
    string MacAddress { get; set; }
    /// <summary>
    /// Redeclares IAmAPanel's get-only PanelModel with a setter.
    /// </summary>
    string PanelModel { get; set; }
    FirmwareDeviceType FirmwareDeviceType { get; set; }
    bool FirmwareCurrent { get; }
    bool UsesDoorGlobalIndexes { get; }
    int CustomerId { get; set; }
    int SiteId { get; set; }
    int PartitionId { get; set; }
    bool IsEncypted { get; set; }
    byte[] EncryptionKey { get; set; }
    string NewKey { get; set; }
    bool IsNewFormat { get; set; }
    string IpAddress { get; set; }
    bool? DoorsSupportAPB { get; set; }
    bool CanSendAPBPositions { get; set; }
    int KeepAliveCount { get; set; }

    bool ShouldSyncTime { get; }

    PanelRunMode RunningMode { get; set; }
    TimeZoneInfo TimeZoneInfo { get; set; }

    void UpdateLastContact();
    /// <summary>
    /// Takes a ushort matching SessionId, the same type IPanelStateManager.GetNextSessionId
    /// returns.
    /// </summary>
    void MarkAsActive(ushort sessionId);
    void MarkAsInactive();

    Task Send(ICommand command);
    /// <summary>
    /// Takes commands as params, so one or several can be passed as separate arguments.
    /// </summary>
    Task ChainedSend(params ICommand[] commands);

    void MarkSessionAsInvalid();

    bool SupportsAPB();
}
