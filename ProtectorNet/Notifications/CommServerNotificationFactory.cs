/*
 * Builds panel status notifications for the customer that owns a site and the partition that holds
 * a panel. Every builder calls NotificationHelpers.CreateNotification with the tag "PANEL_STATUS",
 * sets a state value that names the event and sometimes a detail, then attaches the panel. Each
 * notification gets a UTC stamp and a local stamp from the injected time provider. The builder
 * context goes back to the caller without being sent here.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;

namespace ProtectorNet.Notifications;

public class CommServerNotificationFactory : NotificationFactoryBase
{
    /// <summary>
    /// This is the only clock used by these builders. UtcNow and Now are read in two separate
    /// calls, so the two stamps come from two reads rather than one instant.
    /// </summary>
    private readonly ITimeProvider _timeProvider;

    public CommServerNotificationFactory(ITimeProvider timeProvider) => this._timeProvider = timeProvider;

    /// <summary>
    /// The failure reason becomes the detail value next to the state "FIRMWARE_UPDATE_FAILED".
    /// </summary>
    public CreateNotificationContext FirmwareUpdateFailedNotification(IPanelSession session, Db.Site site, HardwarePanel hardwarePanel, FirmwareUpdateStatusCode failReason) => NotificationHelpers.CreateNotification(
        site.CustomerId, 
        hardwarePanel.PartitionId, 
        this._timeProvider.UtcNow(), 
        this._timeProvider.Now(), 
        "PANEL_STATUS")
        .WithStateVal("FIRMWARE_UPDATE_FAILED", failReason)
        .AddPanel(hardwarePanel);

    /// <summary>
    /// The state is "ONLINE" with no detail value, unlike the other three builders.
    /// </summary>
    public CreateNotificationContext CreatePanelLoggedInNotification(Db.Site site, HardwarePanel hardwarePanel) => NotificationHelpers.CreateNotification(
        site.CustomerId,
        hardwarePanel.PartitionId,
        this._timeProvider.UtcNow(),
        this._timeProvider.Now(),
        "PANEL_STATUS"
	)
    .WithStateVal("ONLINE")
    .AddPanel(hardwarePanel);

    /// <summary>
    /// Only the refused command's packet type is attached as the detail of "COMMAND_REFUSED".
    /// </summary>
    public CreateNotificationContext CreatePanelCommandRefusedNotification(Db.Site site, HardwarePanel hardwarePanel, ServerPacketType commandType, CommandDeniedReason reason) => NotificationHelpers.CreateNotification(
        site.CustomerId, 
        hardwarePanel.PartitionId, 
        this._timeProvider.UtcNow(), 
        this._timeProvider.Now(), 
        "PANEL_STATUS")
        .WithStateVal("COMMAND_REFUSED", commandType)
        .AddPanel(hardwarePanel);

    /// <summary>
    /// The disconnect reason becomes the detail value next to the state "OFFLINE".
    /// </summary>
    public CreateNotificationContext CreatePanelDisconnectedNotification(Db.Site site, HardwarePanel hardwarePanel, PanelDisconnectionReason disconnectReason) => NotificationHelpers.CreateNotification(
        site.CustomerId, 
        hardwarePanel.PartitionId,
        this._timeProvider.UtcNow(),
        this._timeProvider.Now(),
        "PANEL_STATUS"
	)
    .WithStateVal("OFFLINE", disconnectReason)
    .AddPanel(hardwarePanel);
}
