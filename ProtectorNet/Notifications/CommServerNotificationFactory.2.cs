/*
 * Builds PANEL_STATUS notifications for four panel events: firmware update failure, login, refused
 * command and disconnection. Each method starts a notification for the site's customer and the
 * panel's partition, stamped with UTC and local times from the injected time provider. It then
 * sets a state value, with an optional detail, and attaches the panel. The context is returned to
 * the caller without being sent here.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Notifications
{
    public class CommServerNotificationFactory : NotificationFactoryBase
    {
        private readonly ITimeProvider _timeProvider;
        public CommServerNotificationFactory(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        public CreateNotificationContext FirmwareUpdateFailedNotification(IPanelSession session, Db.Site site, Db.HardwarePanel hardwarePanel, FirmwareUpdateStatusCode failReason)
        {
            // UtcNow and Now are read in separate calls, so the two stamps can differ by the time
            // elapsed between them.
            return NotificationHelpers.CreateNotification(site.CustomerId, hardwarePanel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
                .WithStateVal("FIRMWARE_UPDATE_FAILED", failReason)
                .AddPanel(hardwarePanel);
        }

        public CreateNotificationContext CreatePanelLoggedInNotification(Db.Site site, Db.HardwarePanel hardwarePanel)
        {
            // ONLINE is set with no detail value.
            return NotificationHelpers.CreateNotification(site.CustomerId, hardwarePanel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
                .WithStateVal("ONLINE")
                .AddPanel(hardwarePanel);
        }


        public CreateNotificationContext CreatePanelCommandRefusedNotification(Db.Site site, Db.HardwarePanel hardwarePanel, ServerPacketType commandType, CommandDeniedReason reason)
        {
            // The state detail is the packet type of the refused command.
            return NotificationHelpers.CreateNotification(site.CustomerId, hardwarePanel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
                .WithStateVal("COMMAND_REFUSED", commandType)
                .AddPanel(hardwarePanel);
        }


        public CreateNotificationContext CreatePanelDisconnectedNotification(Db.Site site, Db.HardwarePanel hardwarePanel, PanelDisconnectionReason disconnectReason)
        {
            // OFFLINE carries the disconnection reason as its detail.
            return NotificationHelpers.CreateNotification(site.CustomerId, hardwarePanel.PartitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "PANEL_STATUS")
                .WithStateVal("OFFLINE", disconnectReason)
                .AddPanel(hardwarePanel);
        }
    }
}
