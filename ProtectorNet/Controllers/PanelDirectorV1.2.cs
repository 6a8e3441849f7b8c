/*
 * Turns packets from a first-generation access panel into session state changes, replies and
 * notifications. HandleCommand is the single entry point: it refreshes contact, rejects any packet
 * but Prelogin and Login from a panel the state manager does not list as logged in, then calls one
 * private handler per packet type. Prelogin resolves the tenant and, on success, writes the MAC
 * onto the session. Login requires that MAC, loads the panel record, registers the session,
 * announces the connection, and then either starts an automatic firmware update or builds the
 * panel status entity and starts table sync. The session object is the state shared across calls:
 * it carries tenant, ids, format flag, encryption settings and the status tree that the Changed*
 * handlers fill through the status tracker. Event packets become notifications and are
 * acknowledged only after the whole batch has been sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.ByteTable;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.APB;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Handles every packet from a first-generation panel session. Packets other than Prelogin and
    /// Login are accepted only after the panel has been registered with the state manager. Each
    /// packet type goes to one handler, and many handlers deliberately do nothing.
    /// </summary>
    public class PanelDirectorV1 : IPanelDirector
    {
        /// <summary>
        /// Logger for rejections, login failures, keep-alive problems and per-event debug lines.
        /// Messages name the session's MAC, panel id or global identifier.
        /// </summary>
        private readonly ILogger<PanelDirectorV1> _log;
        /// <summary>
        /// Login registry keyed by MAC. HandleCommand and prelogin query it, login writes to it
        /// through AddConnection, duplicate prelogins remove from it, and the keep-alive handler
        /// looks sessions up in it.
        /// </summary>
        private readonly IPanelStateManager _stateManager;
        /// <summary>
        /// Source of panel, site, elevator and monitored-door records, each queried with the
        /// session's tenant id. It also stores a pending AES key and the connection info written at
        /// login.
        /// </summary>
        private readonly IPanelDataManager _dataManager;
        /// <summary>
        /// Converts each panel event into a notification, and builds the custom time-requested
        /// notification for WhatsYourTime_Ack.
        /// </summary>
        private readonly IEventProcessor _eventProcessor;
        /// <summary>
        /// Delivers finished notification batches for logins, panel events and time replies, always
        /// together with the session and the panel record.
        /// </summary>
        private readonly INotificationManager _notificationManager;
        /// <summary>
        /// Told about each successful login through PanelLoggedIn, after the connection info has
        /// been stored.
        /// </summary>
        private readonly IPanelFirmwareUpdateManager _panelUpdateManager;
        /// <summary>
        /// Clock for the login acknowledgement, the stored connection time and each time resend to
        /// the panel.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Resolves panel models two ways: by the device type reported at prelogin, and by the
        /// model identifier stored on the panel record at login.
        /// </summary>
        private readonly IPanelModelManager _panelModelManager;
        /// <summary>
        /// Pushes unknown-panel counts, uninstalled-panel alerts and the panel-connected
        /// announcement to web clients.
        /// </summary>
        private readonly IRealtimeNotificationReporter _realtimeReporter;
        /// <summary>
        /// Creates the panel-logged-in notification that HandleLogin passes to the notification
        /// manager.
        /// </summary>
        private readonly NotificationFactory _notificationFactory;
        /// <summary>
        /// Receives the connected signal with the firmware-older flag, after the login
        /// acknowledgement has gone out.
        /// </summary>
        private readonly IFirmwareUpdateNotifier _firmwareUpdateNotifier;
        /// <summary>
        /// Sends anti-passback positions to the panel once its table versions are found to be
        /// current.
        /// </summary>
        private readonly IAPBManager _apbManager;
        /// <summary>
        /// Maps a reported MAC to its tenant configuration at prelogin. Its MultiTenantMode flag is
        /// also read there.
        /// </summary>
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Records panels rejected at prelogin and reports how many are tracked per tenant.
        /// </summary>
        private readonly IUnknownPanelTracker _unknownPanelTracker;
        /// <summary>
        /// Sends stored tables to a panel and reports the latest table version to compare against.
        /// </summary>
        private readonly IByteTableDirector _byteTableDirector;
        /// <summary>
        /// Its entry for the remote host and panel id is cleared on every successful login.
        /// </summary>
        private readonly IPanelTypeTracker _panelTypeTracker;
        /// <summary>
        /// Used only to construct PRSHexUpdateManager, with the session passed as an extra
        /// constructor argument.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Fires the OnPanelLoggedIn trigger once the session has been registered.
        /// </summary>
        private readonly ILinkingManager _linkingManager;
        /// <summary>
        /// Supplies the OEM partner value that every new-format prelogin must match exactly.
        /// </summary>
        private readonly IVendorFeatures _vendorFeature;
        /// <summary>
        /// Owns the status entities. The panel entity is fetched by tenant and panel id, and each
        /// door, input, output, elevator and floor child is fetched or created through it.
        /// </summary>
        private readonly IStatusTracker _statusTracker;

        /// <summary>
        /// Stores each injected dependency with no checks and no lookups. Nothing is loaded until
        /// the first packet arrives.
        /// </summary>
        public PanelDirectorV1(
            ITimeProvider timeProvider, NotificationFactory notificationFactory, ILogger<PanelDirectorV1> log,
            ILinkingManager linkingManager,
            IPanelTypeTracker panelTypeTracker, IServiceProvider serviceProvider,
            IByteTableDirector byteTableDirector,
            IPanelStateManager stateManager, IPanelDataManager dataManager,
            IEventProcessor eventProcessor,
            INotificationManager notificationManager, IPanelFirmwareUpdateManager panelUpdateManager,
            IRealtimeNotificationReporter realtimeReporter,
            IFirmwareUpdateNotifier firmwareUpdateNotifier,
            IAPBManager apbManager,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IUnknownPanelTracker unknownPanelTracker,
            IPanelModelManager panelModelManager,
            IVendorFeatures vendorFeatures,
            IStatusTracker statusTracker)
        {
            _timeProvider = timeProvider;
            _byteTableDirector = byteTableDirector;
            _linkingManager = linkingManager;
            _log = log;
            _stateManager = stateManager;
            _dataManager = dataManager;
            _notificationFactory = notificationFactory;
            _eventProcessor = eventProcessor;
            _notificationManager = notificationManager;
            _panelUpdateManager = panelUpdateManager;
            _realtimeReporter = realtimeReporter;
            _firmwareUpdateNotifier = firmwareUpdateNotifier;
            _apbManager = apbManager;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _unknownPanelTracker = unknownPanelTracker;
            _panelTypeTracker = panelTypeTracker;
            _serviceProvider = serviceProvider;
            _panelModelManager = panelModelManager;
            _vendorFeature = vendorFeatures;
            _statusTracker = statusTracker;
        }

        /// <summary>
        /// Runs one handler per packet. The return value tells the caller whether this packet type
        /// expects a reply. Handlers send their own replies, so callers must not build another one
        /// from this flag.
        /// </summary>
        public async Task<bool> HandleCommand(IGen1PanelSession session, IPanelHeader header)
        {
            // Contact is recorded before the login check, so even a packet that gets rejected
            // still counts as contact.
            session.UpdateLastContact();
            // The header's panel id overwrites the session's on every packet, before the login
            // gate. Replies built from session.PanelId therefore echo the id the panel sent most
            // recently.
            session.PanelId = header.PanelId;

            // Only Login and Prelogin may arrive before login. Any other type marks the session
            // invalid and returns false, so no reply goes out and no handler runs.
            if (header.PacketType != PanelPacketType.Login && header.PacketType != PanelPacketType.Prelogin && !await _stateManager.IsLoggedIn(session.MacAddress))
            {
                // The log names both MAC and panel id, so a rejected packet can be matched to its
                // session.
                _log.LogError($"Panel {session.MacAddress}:{session.PanelId} sent a command of type {header.PacketType} but is not logged in. Disconnecting");
                // No logout is sent on this path. The invalid mark is the only signal raised.
                session.MarkSessionAsInvalid();
                return false;
            }

            // Response packets are reported to the session before dispatch, so the session's
            // request tracking sees the reply even when the handler ignores it.
            if (PanelPacketTypeHelpers.IsResponse(header.PacketType))
                await session.ReceivedPacket(header.PacketType);

            // Every case awaits its handler. Exceptions thrown by a handler are not caught here,
            // so they reach the caller before the response flag is computed. HandleEvent and the
            // duplicate-prelogin removal catch their own failures.
            switch (header.PacketType)
            {
                case PanelPacketType.GeneralCommand_Ack: { await HandleGeneralCommand_Ack(session, header); break; }
                case PanelPacketType.OverridReserved2_Ack: { await HandleOverridReserved2_Ack(session, header); break; }
                case PanelPacketType.ApbCommand_Ack: { await HandleApbCommand_Ack(session, header); break; }
                case PanelPacketType.ApbCommand_Nack: { await HandleApbCommand_Nack(session, header); break; }
                case PanelPacketType.AperioCommand_Ack: { await HandleAperioCommandAck(session, header); break; }
                case PanelPacketType.BusyNow_Ack: { await HandleBusyNowAck(session, header); break; }
                case PanelPacketType.ChangedApbInfo: { await HandleChangedApbInfo(session, header); break; }
                case PanelPacketType.ChangedDoorInput: { await HandleChangedDoorInput(session, header); break; }
                case PanelPacketType.ChangedDoorInput2: { await HandleChangedDoorInput2(session, header); break; }
                case PanelPacketType.ChangedDoorOverride: { await HandleChangedDoorOverride(session, header); break; }
                case PanelPacketType.ChangedDoorRelay: { await HandleChangedDoorRelayStatus(session, header); break; }
                case PanelPacketType.ChangedDoorStatus: { await HandleChangedDoorStatusOld(session, header); break; }
                case PanelPacketType.ChangedDoorStatus2: { await HandleChangedDoorStatus2(session, header); break; }
                case PanelPacketType.ChangedFloorTzModeStatus: { await HandleChangedFloorTzModeStatusStatus(session, header); break; }
                case PanelPacketType.ChangedIOBoardInput: { await HandleChangedIOBoardInputStatus(session, header); break; }
                case PanelPacketType.ChangedIOBoardRelay: { await HandleChangedIOBoardRelayStatus(session, header); break; }
                case PanelPacketType.ChangedRelay: { await HandleChangedRelay(session, header); break; }
                case PanelPacketType.ChangedRelayOtherInfo: { await HandleChangedRelayOtherInfo(session, header); break; }
                case PanelPacketType.ChangeEventReportMode_Ack: { await HandleChangeEventModeAck(session, header); break; }
                case PanelPacketType.Command1_Ack: { await HandleCommand1_Ack(session, header); break; }
                case PanelPacketType.Command1_Nack: { await HandleCommand1_Nack(session, header); break; }
                case PanelPacketType.Command2_Ack: { await HandleCommand2_Ack(session, header); break; }
                case PanelPacketType.Command2_Nack: { await HandleCommand2_Nack(session, header); break; }
                case PanelPacketType.Error2_Ack: { await HandleError2_Ack(session, header); break; }
                case PanelPacketType.Event: { await HandleEvent(session, header); break; }
                case PanelPacketType.ForcedFlash2EventErase_Ack: { await HandleForcedFlash2EventEraseAck(session, header); break; }
                case PanelPacketType.ForcedFlashBankErase_Ack: { await HandleForcedFlashBankEraseAck(session, header); break; }
                case PanelPacketType.ForcedFlashChipErase_Ack: { await HandleForcedFlashChipEraseAck(session, header); break; }
                case PanelPacketType.Go_Fire_Alarm_Mode_Ack: { await HandleGo_Fire_Alarm_ModeAck(session, header); break; }
                case PanelPacketType.HeresYourNewDoorSecurityLevels_Ack: { await HandleHeresYourNewDoorSecurityLevelsAck(session, header); break; }
                case PanelPacketType.HeresYourNewID_Ack: { await HandleHeresYourNewIDAck(session, header); break; }
                case PanelPacketType.HeresYourNewTableVersions_Ack: { await HandleHeresYourNewTableVersionsAck(session, header); break; }
                case PanelPacketType.HeresYourNewTime_Ack: { await HandleHeresYourNewTimeAck(session, header); break; }
                case PanelPacketType.IsPanelThere_Ack: { await HandleIsPanelThereAck(session, header); break; }
                case PanelPacketType.IsPanelThere_Ack_WithInfo: { await HandleIsPanelThereAckWithInfo(session, header); break; }
                case PanelPacketType.IsServerThere: { await HandleIsServerThere(session, header); break; }
                case PanelPacketType.Login: { await HandleLogin(session, header); break; }
                case PanelPacketType.Logout: { await HandlePanelLogout(session, header); break; }
                case PanelPacketType.NullPacket: { await HandleNullPacket(session, header); break; }
                case PanelPacketType.FennoLin_Ack: { await HandleFennoLinAck(session, header); break; }
                case PanelPacketType.OverrideDoorTzMode2_Ack: { await HandleOverrideDoorTzMode2_Ack(session, header); break; }
                case PanelPacketType.OverrideDoorTzMode_Ack: { await HandleOverrideDoorTzMode_Ack(session, header); break; }
                case PanelPacketType.OverrideDoorTzMode_Nack: { await HandleOverrideDoorTzMode_Nack(session, header); break; }
                case PanelPacketType.OverrideFloorTzMode_Ack: { await HandleOverrideFloorTzMode_Ack(session, header); break; }
                case PanelPacketType.OverrideInputTzMode2_Ack: { await HandleOverrideInputTzMode2_Ack(session, header); break; }
                case PanelPacketType.OverrideLcd_Ack: { await HandleOverrideLcd_Ack(session, header); break; }
                case PanelPacketType.OverrideLcd_Nack: { await HandleOverrideLcd_Nack(session, header); break; }
                case PanelPacketType.OverrideOneDoorTzMode_Ack: { await HandleOverrideOneDoorTzMode_Ack(session, header); break; }
                case PanelPacketType.OverrideOneRelay_Ack: { await HandleOverrideOneRelay_Ack(session, header); break; }
                case PanelPacketType.OverrideRelay2_Ack: { await HandleOverrideRelay2Ack(session, header); break; }
                case PanelPacketType.OverrideRelay_Ack: { await HandleOverrideRelay_Ack(session, header); break; }
                case PanelPacketType.OverrideRelay_Nack: { await HandleOverrideRelay_Nack(session, header); break; }
                case PanelPacketType.Prelogin: { await HandlePreLogin(session, header); break; }
                case PanelPacketType.RelayCommand_Ack: { await HandleRelayCommand_Ack(session, header); break; }
                case PanelPacketType.SendMeDisplayStatus_Ack: { await HandleSendMeDisplayStatus_Ack(session, header); break; }
                case PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack: { await HandleSendMeDoorTzModeOverrideStatus_Ack(session, header); break; }
                case PanelPacketType.SendMeFlashContents_Ack: { await HandleSendMeFlashContents_Ack(session, header); break; }
                case PanelPacketType.SendMeFlashContents_Nack: { await HandleSendMeFlashContents_Nack(session, header); break; }
                case PanelPacketType.SendMeRelayStatus_Ack: { await HandleSendMeRelayStatus_Ack(session, header); break; }
                case PanelPacketType.SendMeTableValidation_Ack: { await HandleSendMeTableValidation_Ack(session, header); break; }
                case PanelPacketType.SendMeUserTableInfo_Ack: { await HandleSendMeUserTableInfo_Ack(session, header); break; }
                case PanelPacketType.SendMeUserTable_Ack: { await HandleSendMeUserTable_Ack(session, header); break; }
                case PanelPacketType.Stop_Fire_Alarm_Mode_Ack: { await HandleStop_Fire_Alarm_Mode_Ack(session, header); break; }
                case PanelPacketType.TimeDate: { await HandleTimeDate(session, header); break; }
                case PanelPacketType.UpdateBootLoader_Ack: { await HandleUpdateBootLoader_Ack(session, header); break; }
                case PanelPacketType.UpdateBootLoader_Nack: { await HandleUpdateBootLoader_Nack(session, header); break; }
                case PanelPacketType.UpdateFirmware_Ack: { await HandleUpdateFirmware_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack: { await HandleUpdateFlashDeviceCfgBundleTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack: { await HandleUpdateFlashDeviceCfgBundleTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDeviceHgTable_Ack: { await HandleUpdateFlashDeviceHgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDeviceHgTable_Nack: { await HandleUpdateFlashDeviceHgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorCfgTable_Ack: { await HandleUpdateFlashDoorCfgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorCfgTable_Nack: { await HandleUpdateFlashDoorCfgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorHgTable_Ack: { await HandleUpdateFlashDoorHgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorHgTable_Nack: { await HandleUpdateFlashDoorHgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorHtzTable_Ack: { await HandleUpdateFlashDoorHtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorHtzTable_Nack: { await HandleUpdateFlashDoorHtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorOtzTable_Ack: { await HandleUpdateFlashDoorOtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorOtzTable_Nack: { await HandleUpdateFlashDoorOtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorTzTable_Ack: { await HandleUpdateFlashDoorTzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashDoorTzTable_Nack: { await HandleUpdateFlashDoorTzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashElevatorOtzTable_Ack: { await HandleUpdateFlashElevatorOtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashElevatorOtzTable_Nack: { await HandleUpdateFlashElevatorOtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashFloorHtzTable_Ack: { await HandleUpdateFlashFloorHtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashFloorHtzTable_Nack: { await HandleUpdateFlashFloorHtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashFloorTzTable_Ack: { await HandleUpdateFlashFloorTzTable_Ackk(session, header); break; }
                case PanelPacketType.UpdateFlashFloorTzTable_Nack: { await HandleUpdateFlashFloorTzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashInputHtzTable_Ack: { await HandleUpdateFlashInputHtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashInputHtzTable_Nack: { await HandleUpdateFlashInputHtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashInputTzTable_Ack: { await HandleUpdateFlashInputTzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashInputTzTable_Nack: { await Handle_UpdateFlashInputTzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashIOCfgTable_Ack: { await HandleUpdateFlashIOCfgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashIOCfgTable_Nack: { await HandleUpdateFlashIOCfgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashOutputHtzTable_Ack: { await HandleUpdateFlashOutputHtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashOutputHtzTable_Nack: { await HandleUpdateFlashOutputHtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashOutputTzTable_Ack: { await HandleUpdateFlashOutputTzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashOutputTzTable_Nack: { await Handle_UpdateFlashOutputTzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashPanelCfgTable_Ack: { await HandleUpdateFlashPanelCfgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashPanelCfgTable_Nack: { await HandleUpdateFlashPanelCfgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashReaderCfgTable_Ack: { await HandleUpdateFlashReaderCfgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashReaderCfgTable_Nack: { await HandleUpdateFlashReaderCfgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashUserHgTable_Ack: { await HandleUpdateFlashUserHgTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashUserHgTable_Nack: { await HandleUpdateFlashUserHgTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashUserHtzTable_Ack: { await HandleUpdateFlashUserHtzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashUserHtzTable_Nack: { await HandleUpdateFlashUserHtzTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashUserFloorTable_Ack: { await HandleUpdateFlashUserFloorTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashUserFloorTable_Nack: { await HandleUpdateFlashUserFloorTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashUserTable_Ack: { await HandleUpdateFlashUserTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashUserTable_Nack: { await HandleUpdateFlashUserTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashUserTzTable_Ack: { await HandleUpdateFlashUserTzTable_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashUserTzTable_Nack: { await HandleUpdateFlashUserTzTable_Nack(session, header); break; }
                case PanelPacketType.UserControlCommand_Ack: { await HandleUserControlCommandAck(session, header); break; }
                case PanelPacketType.UserControlCommand_Nack: { await HandleUserControlCommandNack(session, header); break; }
                case PanelPacketType.WhatsYourBootloaderVersion_Ack: { await HandleWhatsYourBootloaderVersion_Ack(session, header); break; }
                case PanelPacketType.WhatsYourDoorSecurityLevels_Ack: { await HandleWhatsYourDoorSecurityLevels_Ack(session, header); break; }
                case PanelPacketType.WhatsYourID_Ack: { await HandleWhatsYourID_Ack(session, header); break; }
                case PanelPacketType.WhatsYourTableVersions_Ack: { await HandleWhatsYourTableVersions_Ack(session, header); break; }
                case PanelPacketType.WhatsYourTime_Ack: { await HandleWhatsYourTime_Ack(session, header); break; }
                case PanelPacketType.UpdateFlashActionCfgBundleTable_Nack: { await HandleUpdateFlashActionCfgBundleTable_Nack(session, header); break; }
                case PanelPacketType.UpdateFlashActionCfgBundleTable_Ack: { await HandleUpdateFlashActionCfgBundleTable_Ack(session, header); break; }
                // Both live update cases route to handlers that drive the firmware update manager,
                // which login creates only for PRS sessions.
                case PanelPacketType.LiveUpdateCommand_Ack:
                    {
                        await HandleLiveUpdateCommand_Ack(session, header); break;
                    }
                case PanelPacketType.LiveUpdateCommand_Nack:
                    {
                        await HandleLiveUpdateCommand_Nack(session, header); break;
                    }
                // An unknown packet type throws instead of being ignored. Every new
                // PanelPacketType value needs a case here.
                default: throw new NoHandlerForCommandException(header.PacketType, session.GlobalIdentifier);
            }

            // This depends only on the packet type, not on what the handler did.
            return PanelPacketTypeHelpers.RequiresResponse(header.PacketType);
        }

        #region Large Helper Functions

        /// <summary>
        /// Applies formatted input override bit fields to the session status
        /// </summary>
        private async Task SendFormattedInputOverride(IGen1PanelSession session, IPanelHeader header, 
            IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            // The array is built from numOfEntries / 8 bytes after the subtype byte. Bit i is bit
            // i % 8 of byte i / 8, least significant first. For example, 64 entries read
            // Content[1..8]. With numOfEntries 96 and startIndex 64, only bits 64 to 95 are
            // applied. Bits beyond what the packet supplied are skipped by the length check.
            var inputOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            // The loop counter is used both as the bit position and as the input index. Starting
            // at startIndex therefore skips the low bits rather than shifting them.
            for (var i = startIndex; i < numOfEntries && i < inputOverrideEnableBits.Length; i++)
            {
                // GetOrAddChild creates the input entity on its first report, keyed by category,
                // index and the session's panel model.
                InputStatusEntity input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, i, session.PanelModel) as InputStatusEntity;
                // Only Override changes here. The input's status and mode keep their last reported
                // values.
                input.Override = inputOverrideEnableBits[i];
            }
        }

        /// <summary>
        /// Applies formatted input mode bit fields to the session status
        /// </summary>
        private async Task SendFormattedInputMode(IGen1PanelSession session, IPanelHeader header, 
            IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            // This uses the same bit layout as the override bits. A set bit means ArmedDisarmed
            // and a clear bit means AlwaysDisarmed.
            var inputEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());

            // With numOfEntries 8, only Content[1] is read, and inputs 0 to 7 are set.
            for (var i = startIndex; i < numOfEntries && i < inputEnableBits.Length; i++)
            {
                InputStatusEntity input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, i, session.PanelModel) as InputStatusEntity;
                // The mode is written for every bit in range, so a clear bit actively sets
                // AlwaysDisarmed rather than leaving the input alone.
                input.TimeZone = inputEnableBits[i] ? InputTimeZoneMode.ArmedDisarmed : InputTimeZoneMode.AlwaysDisarmed;
            }
        }

        /// <summary>
        /// Applies formatted input status bytes to the session status
        /// </summary>
        private async Task SendFormattedInputStatus(IGen1PanelSession session, IPanelHeader header, 
            IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            // Unlike the mode and override bit fields, status uses one whole byte per input
            // starting at Content[1]. startIndex shifts only the status index, not the byte read.
            // For example, with startIndex 32, Content[1] updates input 32.
            for (var i = 0; i < numOfEntries && i + 1 < header.Content.Length; i++)
            {
                // With startIndex 32 and i 5, byte Content[6] updates input 37.
                var inputIndex = (i + startIndex);

                // The byte is cast straight to InputStatus with no range check.
                var inputStatus = (InputStatus)header.Content[i + 1];
                // A tampered-hidden report is ignored, so the input or door keeps its previous
                // status.
                if (inputStatus == InputStatus.TamperedHiddenStatus)
                    continue;

                // An input tied to a monitored door updates that door's position instead of the
                // input. The input status child is then left untouched.
                var monitoredDoor = monitoredDoors.Where(a => a.PanelIndex == inputIndex).FirstOrDefault();
                // The monitored-door list is scanned once per byte. Only the first door with a
                // matching panel index is used.
                if (monitoredDoor != null)
                {
                    // Any input status not listed here maps to DoorStatus.Unknown.
                    DoorStatus doorStatus = inputStatus == InputStatus.OpenShort ? DoorStatus.ForcedOpen : inputStatus == InputStatus.NormalWhilePrePreAlarm ? DoorStatus.Closed : inputStatus == InputStatus.OpenWhilePreAlarm ? DoorStatus.Open : inputStatus == InputStatus.Secure ? DoorStatus.Locked : DoorStatus.Unknown;
                    // Monitored doors are keyed by their Id plus 64 with the Monitored type, so
                    // they do not collide with managed or unmanaged doors keyed by panel index.
                    DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, monitoredDoor.Id + 64, DoorEntityType.Monitored.ToString()) as DoorStatusEntity;
                    // Only Position is set on the monitored door. Its lock and mode stay as they
                    // were.
                    door.Position = doorStatus;
                    continue;
                }

                // Inputs not bound to a monitored door are keyed by input index and panel model,
                // the same way the mode and override helpers key them.
                InputStatusEntity input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, inputIndex, session.PanelModel) as InputStatusEntity;
                input.Status = inputStatus;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Acknowledgement with no follow-up. The handler completes at once, and HandleCommand then
        /// returns the response flag for this packet type.
        /// </summary>
        private async Task HandleGeneralCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Dispatch in HandleCommand goes through the switch. This attribute records the same
        /// packet type on the handler.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Prelogin)]
        private async Task HandlePreLogin(IGen1PanelSession session, IPanelHeader header)
        {
            // Parsing comes first because the MAC, firmware version, OEM value and IP used by
            // every later check come from this packet, not from the session.
            var preLoginCommand = PreLoginPanelCommand.PopulateFieldsFromData(header.Content);
            // The panel's new-format flag is trusted only from firmware dated 2016 or later. Older
            // firmware keeps the session's existing flag. That flag decides whether rejections go
            // out as PreLoginNotAcknowledged or ForcedLogout.
            if (preLoginCommand.FirmwareVersion.FirmwareDate.Year >= 2016)
                session.IsNewFormat = preLoginCommand.IsNewFormat;

            _log.LogDebug("Panel {0} requested PreLogin", preLoginCommand.MacAddress);

            // If the model lookup misses, panelModel stays null. The value is used only to label
            // unknown-panel records.
            string panelModel = null;
            var model = await _panelModelManager.FindPanelModel(preLoginCommand.FirmwareVersion.TypeOfDevice);
            if (model != null)
                panelModel = model.Identifier;

            // The tenant is resolved from the reported MAC alone, before anything else about the
            // panel is known.
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(preLoginCommand.MacAddress);
            // Prelogin needs a tenant that exists, is enabled and is activated. Otherwise the
            // panel is rejected and recorded as unknown.
            if (tenant == null || !tenant.Enabled || !tenant.Activated)
            {
                // When a tenant record exists but is disabled or not activated, its name is
                // logged.
                _log.LogWarning("Panel {0} failed Prelogin. Tenant {1} is disabled or does not exist.", preLoginCommand.MacAddress, tenant == null ? "unknown" : tenant.Name);

                // Reason code 1 is shared by the tenant, duplicate, OEM and unregistered
                // rejections, so the panel cannot tell them apart.
                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, reasonCode: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, ForcedLogoutCommandReasonCode: 1));

                // Tracking happens after the reply. No unknown-panel count is pushed on this path,
                // unlike the unregistered-panel path.
                _unknownPanelTracker.Track(preLoginCommand, panelModel);
                return;
            }

            // The tenant is set before the duplicate check, because the lookups below are scoped
            // to it.
            session.TenantId = tenant.Id;
            // The duplicate check asks whether this MAC already has a registered session. A panel
            // that reconnects before its old session was dropped ends up here.
            if (await _stateManager.IsLoggedIn(preLoginCommand.MacAddress))
            {
                _log.LogWarning("Panel {0} failed Prelogin. Panel already logged in", preLoginCommand.MacAddress);
                try
                {
                    // The MAC is set only for the duration of RemoveConnection, so the existing
                    // connection can be found and dropped. It is then cleared so this session
                    // stays unauthenticated. A failure is logged, and the panel is still rejected.
                    session.MacAddress = preLoginCommand.MacAddress;
                    // DuplicateLogin is the reason given when the existing connection is dropped.
                    await _stateManager.RemoveConnection(session, PanelDisconnectionReason.DuplicateLogin);
                    session.MacAddress = null;
                }
                catch (Exception ex)
                {
                    _log.LogError("Panel {0} remove connection failed: {1}", preLoginCommand.MacAddress, ex.Message);
                }

                // The rejection is sent whether or not the removal succeeded, so the panel must
                // send a new prelogin to get in.
                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, reasonCode: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, ForcedLogoutCommandReasonCode: 1));
                return;
            }

            // The OEM check applies only to new-format prelogin packets. Older formats skip it.
            if (preLoginCommand.IsNewFormat)
            {
                // Exact equality against the vendor's OEM partner value. No other partner is
                // accepted.
                var isOemPanel = preLoginCommand.OEMPartner == _vendorFeature.OEMPartner;

                if (!isOemPanel)
                {
                    _log.LogInformation("Panel {0} has an invalid OEM Type and is not supported on this system. {1}, {2}", preLoginCommand.MacAddress, preLoginCommand.OEMPartner, _vendorFeature.OEMPartner);
                    // The panel is tracked as unknown before the rejection reply is sent.
                    _unknownPanelTracker.Track(preLoginCommand, panelModel);

                    if (session.IsNewFormat)
                        await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, reasonCode: 1));
                    else
                    {
                         await session.Send(new ForcedLogoutCommand(header.PanelId, ForcedLogoutCommandReasonCode: 1));
                    }
                    return;
                }
            }

            // The lookup is scoped by the tenant just stored on the session, so the same MAC
            // registered under another tenant is not found.
            var panelFromDb = await _dataManager.FindPanelByMac(session.TenantId, preLoginCommand.MacAddress);

            if (panelFromDb == null)
            {
                _log.LogWarning("Panel {0} failed Prelogin. Panel is not registered", preLoginCommand.MacAddress);
                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, reasonCode: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, ForcedLogoutCommandReasonCode: 1));

                // Unlike the tenant and OEM rejections, this path follows tracking with a realtime
                // count update.
                _unknownPanelTracker.Track(preLoginCommand, panelModel);

                // The unknown-panel count is reported after tracking, so it includes this panel.
                var count = _unknownPanelTracker.GetPanels(session.TenantId).Count;
                // The realtime reporter sends this count to the tenant's All group.
                await _realtimeReporter.UnknownPanelConnected(session.TenantId, count);

                // Both paths return here. The tenant check does not change the outcome.
                if (_multiTenantConfigurationManager.MultiTenantMode)
                    if (session.TenantId == Guid.Empty)
                        return;

                return;
            }

            // Installed is checked before the panel id, so an uninstalled panel with a wrong id
            // gets reason 30 rather than the corrected id.
            if (!panelFromDb.Installed)
            {
                _log.LogInformation("Panel {0} Prelogin failed due to panel being marked as not installed", preLoginCommand.MacAddress);

                // The web alert goes out only when the panel record opts in through
                // UninstalledNotify.
                if (panelFromDb.UninstalledNotify)
                    await _realtimeReporter.UninstalledPanelConnected(session.TenantId, panelFromDb.CustomerId, panelFromDb.PartitionId, panelFromDb.Id);

                // This rejection always uses PreLoginNotAcknowledged with reason 30, whatever the
                // format flag is.
                await session.Send(new PreLoginNotAcknowledgedCommand(session.PanelId, reasonCode: 30));

                return;
            }

            // If the panel's id differs from the stored one, the stored id is sent back. The
            // session's MAC is not set, so a Login on this session will be forced out.
            if (header.PanelId != panelFromDb.Id)
            {
                _log.LogInformation("Panel {0} Prelogin failed due to invalid panel id, fixing now.", preLoginCommand.MacAddress);
                // The header carries the current session id, and the stored id travels as the
                // panelId field of the reply.
                await session.Send(new PreLoginNotAcknowledgedCommand(session.PanelId, panelId: panelFromDb.Id));
            }
            else
            {
                _log.LogInformation("Panel {0} Prelogin success", preLoginCommand.MacAddress);
                // Setting the MAC here is the only path that lets a later Login pass its first
                // check.
                session.MacAddress = preLoginCommand.MacAddress;
                // header.PanelId equals panelFromDb.Id on this path, so the session id now matches
                // the stored record.
                session.PanelId = header.PanelId;
                // The IP from the prelogin packet is kept only when present. HandleLogin falls
                // back to it when the session has no accept socket.
                if (preLoginCommand.PanelActualIP != null)
                    session.IpAddress = preLoginCommand.PanelActualIP.ToString();
                await session.Send(new PreLoginAcknowledgeCommand(session.PanelId));
            }
        }

        [HandlesCommandOfType(PanelPacketType.Login)]
        private async Task HandleLogin(IGen1PanelSession session, IPanelHeader header)
        {
            // A Login without a successful prelogin is forced out.
            if (string.IsNullOrEmpty(session.MacAddress))
            {
                // Uses the panel id from this Login packet's header, because HandleCommand stores
                // it on the session before dispatch.
                await session.Send(new ForcedLogoutCommand(session.PanelId));
                return;
            }

            // Parsing uses the format flag from prelogin. The login packet's own flag then
            // replaces it for the rest of the session.
            var command = LoginPanelCommand.PopulateFieldsFromData(header.Content, session.IsNewFormat);
            session.Version = command.FirmwareVersion;
            session.IsNewFormat = command.NewFormat;
            // Any AES mode other than None marks the session encrypted.
            session.IsEncypted = command.AesMode != AESMode.None;
            session.MRamInstalled = command.BitField.HasFlag(LoginBitField.MRamExists);

            // Looked up by tenant and by the MAC stored at prelogin, with constant properties
            // included.
            var panelFromDb = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress, includeConstantProperties: true);
            if (panelFromDb != null)
            {
                // An encrypted login with no stored key throws. The exception goes to the caller
                // instead of forcing a logout.
                if (command.AesMode != AESMode.None && string.IsNullOrEmpty(panelFromDb.AesKey))
                {
                    throw new DecryptionFailedException();
                }

                // The site is read separately by id. It supplies the session's time zone and is
                // passed to the login trigger and the logged-in notification.
                var site = await _dataManager.FindSite(session.TenantId, panelFromDb.SiteId, false);
                
                // The time zone is resolved by standard name. The panel-config acknowledgement
                // later compares by the same name to detect a change.
                session.TimeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                // Customer, site and partition ids are copied from the record. PanelConnected
                // later builds the realtime group names from these session values.
                session.CustomerId = panelFromDb.CustomerId;
                session.SiteId = panelFromDb.SiteId;
                session.PartitionId = panelFromDb.PartitionId;

                // Login looks the model up by the identifier stored on the record, not by the
                // device type that prelogin used.
                var panelModel = await _panelModelManager.FindPanelModel(panelFromDb.PanelModel);
                if (panelModel == null)
                {
                    // A stored model that no longer resolves forces a logout before the session is
                    // registered, so nothing about this login is announced.
                    _log.LogError($"Panel Model '{panelFromDb.PanelModel}' is not valid, disconnecting panel.");
                    await session.Send(new ForcedLogoutCommand(session.PanelId));
                    return;
                }
                else
                {
                    // The model identifier becomes the panel-model key used to create the status
                    // children.
                    session.PanelModel = panelModel.Identifier;
                    session.FirmwareDeviceType = panelModel.FirmwareDeviceType;
                }


                // The key is copied from the stored record whether or not the login is encrypted.
                session.EncryptionKey = panelFromDb.AesKey.ToByteArray();
                // Running mode is refreshed again each time the panel config table is
                // acknowledged.
                session.RunningMode = panelFromDb.RunningMode;

                // Only PRS panels get a firmware update manager. The live update and auto-update
                // paths call it.
                if (session.Is().PRS())
                    session.FirmwareUpdateManager = ActivatorUtilities.CreateInstance<PRSHexUpdateManager>(_serviceProvider, session);

                // Only sessions that support APB get the per-panel door lookup. Other sessions
                // keep whatever DoorsSupportAPB value they already had.
                if (session.SupportsAPB())
                {
                    IGen1PanelSession apbSession = session;
                    apbSession.DoorsSupportAPB =  await _dataManager.HasDoorsSupportingAPB(session.TenantId,(int) session.PanelId);
                }

                // The panel must be registered before any triggers, notifications or
                // acknowledgement. If registration fails, the panel is forced out with nothing
                // announced.
                var isRegistered = await _stateManager.AddConnection(session);
                if (!isRegistered)
                {
                    _log.LogError("Failed to add panel " + session.MacAddress + " to state manager. Disconnecting panel");
                    await session.Send(new ForcedLogoutCommand(session.PanelId));
                    return;
                }

                // The minimum firmware for the panel's device type is computed once and passed to
                // each FirmwareOlderThanCommServer call below.
                var firmwareSupportCutOff = ProtectorNet.Controllers.Gen1.Abstract.SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(panelModel.FirmwareDeviceType);   
                // Trigger, notification, realtime announcement, login acknowledgement and firmware
                // notifier run in this order, each one awaited before the next.
                await _linkingManager.TriggerPanel(session.TenantId, null, session, site, panelFromDb, PanelTriggers.OnPanelLoggedIn);
                await _notificationManager.SendNotifications(session, panelFromDb, _notificationFactory.CommServerNotifications.CreatePanelLoggedInNotification(site, panelFromDb).Finalize());
                // The connected web event carries whether the panel's firmware is older than the
                // cut-off for its device type.
                await _realtimeReporter.PanelConnected(session, command.FirmwareOlderThanCommServer(firmwareSupportCutOff));
                // The login acknowledgement carries the current UTC time together with the site's
                // time zone.
                await session.Send(new LoginAcknowledgeWithNewTimeCommand(session.PanelId, this._timeProvider.UtcNow(), SystemTimeZoneHelper.FindTimeZoneByStandardName(panelFromDb.Site.TimeZone)));
                // The notifier receives the same older-firmware flag as the web event.
                await _firmwareUpdateNotifier.Connected(session, command.FirmwareOlderThanCommServer(firmwareSupportCutOff));

                var prevFirmware = panelFromDb.LastFirmwareVersion;

                // Connection info is written after the previous firmware string has been captured.
                // The comparison below therefore sees the value from before this login.
                await _dataManager.UpdatePanelConnectionInfo(session, (int)session.PanelId, _timeProvider.UtcNow(), command.FirmwareVersion, command.FirmwareOlderThanCommServer(firmwareSupportCutOff), session.IpAddress);

                // The remote IP is the socket endpoint text before its first colon, which is the
                // host part without the port. When no socket is present, the prelogin IP is used.
                var remoteIp = session.ReceiveArgs.AcceptSocket != null ?
                    session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split(':').First() : session.IpAddress;
                // An endpoint text of host:port yields host. The panel type entry for that host
                // and panel id is then cleared.
                _panelTypeTracker.ClearValue(remoteIp, session.PanelId);
                // Called on every successful login, before the automatic-update decision.
                _panelUpdateManager.PanelLoggedIn(session);

                // When an automatic firmware update starts, status setup and table sync are
                // skipped for this login.
                if (!session.FirmwareCurrent && session.Is().PRS() && panelFromDb.AutoFirmwareUpdate)
                {
                    // The PRS update manager created earlier in this login drives the update. This
                    // path does not assign session.Status.
                    await session.FirmwareUpdateManager.Start();
                }
                else
                {
                    // The status entity comes from the tracker, keyed by tenant and panel id, so
                    // it is reused across reconnects rather than recreated.
                    session.Status = _statusTracker.GetOrAdd(session.TenantId, StatusEntityCategory.Panel, session.PanelId, (id) => new PanelStatusEntity(session.TenantId, session.PanelId, session.MacAddress, panelModel, session.PartitionId, session.SiteId, _timeProvider)) as PanelStatusEntity;
                    // Connection fields are reset on each login, because the tracker may return an
                    // entity left over from an earlier session.
                    session.Status.Connection = ConnectionStatus.Connected;
                    // ConnectionTime reads the system clock directly, while the acknowledgement
                    // and the stored connection info use _timeProvider.
                    session.Status.ConnectionTime = DateTime.UtcNow;
                    // FirmwareCurrent, not the cut-off flag, decides between Latest and Old.
                    session.Status.FirmwareVersion = session.FirmwareCurrent ? FirmwareVersionStatus.Latest : FirmwareVersionStatus.Old;
                    session.Status.FirmwareUpdate = FirmwareUpdateStatus.Inactive;
                    session.Status.FirmwareUpdatePercent = 0;
                    // The status timer starts only after the entity has been populated.
                    session.StatusTimer.Start();

                    // Same firmware: the panel is asked for its table versions. Changed firmware:
                    // the stored tables are resent right away. No previous firmware (first login):
                    // neither happens.
                    if (prevFirmware == command.FirmwareVersion.ToString())
                    {
                        // The panel answers with WhatsYourTableVersions_Ack, and that handler
                        // decides whether to push tables.
                        await session.Send(new WhatsYourTableVersionsCommand(session.PanelId));
                    }
                    else if (prevFirmware != null && prevFirmware != command.FirmwareVersion.ToString())
                    {
                        // Tables are pushed without asking for versions first, and this path does
                        // not mark the table status as Updating.
                        await _byteTableDirector.SendStoredTables(session.TenantId, session);
                    }
                }

            }
            else
            {
                // When no panel record matches the prelogin MAC in this tenant, the panel is
                // forced out.
                await session.Send(new ForcedLogoutCommand(session.PanelId));
            }
        }

        [HandlesCommandOfType(PanelPacketType.IsServerThere)]
        private async Task HandleIsServerThere(IGen1PanelSession session, IPanelHeader header)
        {
            // A keep-alive is refused, and the session invalidated, when the session is inactive,
            // unknown to the state manager, or has no MAC.
            var stateSession = await _stateManager.FindPanel<IPanelSession>(session.TenantId, session.MacAddress);
            // The state-manager result is tested only for null. Its contents are not compared with
            // this session.
            if (!session.Active || stateSession == null || string.IsNullOrEmpty(session.MacAddress))
            {
                _log.LogWarning("Panel {0} has invalid state, disconnecting.", header.PanelId);
                // No acknowledgement is sent on this path.
                session.MarkSessionAsInvalid();
            }
            else
            {
                // The keep-alive is acknowledged before any time resync.
                await session.Send(new AreYouStillThereAcknowledgeCommand(session.PanelId));
                // The time is resent only when a resync is due and the panel record is found. The
                // counter resets only after that send, and otherwise keeps counting up.
                if (session.ShouldSyncTime)
                {
                    // The panel record supplies the site time zone through its Site property.
                    var panel = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress);
                    if (panel != null)
                    {
                        await session.Send(new HeresYourNewTimeCommand(session.PanelId, this._timeProvider.UtcNow(), SystemTimeZoneHelper.FindTimeZoneByStandardName(panel.Site.TimeZone)));
                        session.KeepAliveCount = 0;
                    }
                }
                else
                    session.KeepAliveCount++;
            }
        }

        /// <summary>
        /// The time acknowledgement needs no action, because KeepAliveCount was already reset when
        /// the time was sent.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.HeresYourNewTime_Ack)]
        private async Task HandleHeresYourNewTimeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.HeresYourNewID_Ack)]
        private async Task HandleHeresYourNewIDAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverridReserved2_Ack)]
        private async Task HandleOverridReserved2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.AperioCommand_Ack)]
        private async Task HandleAperioCommandAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.BusyNow_Ack)]
        private async Task HandleBusyNowAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ChangeEventReportMode_Ack)]
        private async Task HandleChangeEventModeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ForcedFlash2EventErase_Ack)]
        private async Task HandleForcedFlash2EventEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// User control replies, Ack and Nack alike, are consumed without logging.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UserControlCommand_Ack)]
        private async Task HandleUserControlCommandAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UserControlCommand_Nack)]
        private async Task HandleUserControlCommandNack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ForcedFlashBankErase_Ack)]
        private async Task HandleForcedFlashBankEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ForcedFlashChipErase_Ack)]
        private async Task HandleForcedFlashChipEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay2_Ack)]
        private async Task HandleOverrideRelay2Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Fire alarm mode start and stop acknowledgements are both consumed with no state change.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Go_Fire_Alarm_Mode_Ack)]
        private async Task HandleGo_Fire_Alarm_ModeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.HeresYourNewDoorSecurityLevels_Ack)]
        private async Task HandleHeresYourNewDoorSecurityLevelsAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Table version changes are handled through WhatsYourTableVersions_Ack, not through this
        /// acknowledgement.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.HeresYourNewTableVersions_Ack)]
        private async Task HandleHeresYourNewTableVersionsAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// IsPanelThere replies, with or without info, change nothing. The content of the info
        /// variant is not parsed.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.IsPanelThere_Ack)]
        private async Task HandleIsPanelThereAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.IsPanelThere_Ack_WithInfo)]
        private async Task HandleIsPanelThereAckWithInfo(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// The logout acknowledgement is the only action. The session is not removed from the state
        /// manager here.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.Logout)]
        private async Task HandlePanelLogout(IGen1PanelSession session, IPanelHeader header)
        {
            await session.Send(new LogoutAcknowledgeCommand(session.PanelId));
        }

        /// <summary>
        /// Logged as a warning and otherwise ignored. The packet still had to pass the login gate
        /// to get here.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.NullPacket)]
        private async Task HandleNullPacket(IGen1PanelSession session, IPanelHeader header)
        {
            _log.LogWarning("Null Packet Received by panel {0}", session.MacAddress);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.FennoLin_Ack)]
        private async Task HandleFennoLinAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideFloorTzMode_Ack)]
        private async Task HandleOverrideFloorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode2_Ack)]
        private async Task HandleOverrideDoorTzMode2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode_Ack)]
        private async Task HandleOverrideDoorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideDoorTzMode_Nack)]
        private async Task HandleOverrideDoorTzMode_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideLcd_Ack)]
        private async Task HandleOverrideLcd_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideLcd_Nack)]
        private async Task HandleOverrideLcd_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideOneDoorTzMode_Ack)]
        private async Task HandleOverrideOneDoorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideOneRelay_Ack)]
        private async Task HandleOverrideOneRelay_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.RelayCommand_Ack)]
        private async Task HandleRelayCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay_Ack)]
        private async Task HandleOverrideRelay_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.OverrideRelay_Nack)]
        private async Task HandleOverrideRelay_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }
        [HandlesCommandOfType(PanelPacketType.SendMeDisplayStatus_Ack)]
        private async Task HandleSendMeDisplayStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack)]
        private async Task HandleSendMeDoorTzModeOverrideStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeFlashContents_Ack)]
        private async Task HandleSendMeFlashContents_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeFlashContents_Nack)]
        private async Task HandleSendMeFlashContents_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeRelayStatus_Ack)]
        private async Task HandleSendMeRelayStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeTableValidation_Ack)]
        private async Task HandleSendMeTableValidation_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeUserTable_Ack)]
        private async Task HandleSendMeUserTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.SendMeUserTableInfo_Ack)]
        private async Task HandleSendMeUserTableInfo_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Stop_Fire_Alarm_Mode_Ack)]
        private async Task HandleStop_Fire_Alarm_Mode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Replies with an acknowledgement only. The time carried by the panel's packet is not
        /// parsed.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.TimeDate)]
        private async Task HandleTimeDate(IGen1PanelSession session, IPanelHeader header)
        {
            await session.Send(new TimeDateAcknowledgeCommand(session.PanelId));
        }

        [HandlesCommandOfType(PanelPacketType.UpdateBootLoader_Ack)]
        private async Task HandleUpdateBootLoader_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateBootLoader_Nack)]
        private async Task HandleUpdateBootLoader_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFirmware_Ack)]
        private async Task HandleUpdateFirmware_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorCfgTable_Ack)]
        private async Task HandleUpdateFlashDoorCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Action config bundle table replies cause no action for either outcome.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashActionCfgBundleTable_Ack)]
        private async Task HandleUpdateFlashActionCfgBundleTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashActionCfgBundleTable_Nack)]
        private async Task HandleUpdateFlashActionCfgBundleTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorCfgTable_Nack)]
        private async Task HandleUpdateFlashDoorCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHgTable_Ack)]
        private async Task HandleUpdateFlashDoorHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHgTable_Nack)]
        private async Task HandleUpdateFlashDoorHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHtzTable_Ack)]
        private async Task HandleUpdateFlashDoorHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorHtzTable_Nack)]
        private async Task HandleUpdateFlashDoorHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorOtzTable_Ack)]
        private async Task HandleUpdateFlashDoorOtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorOtzTable_Nack)]
        private async Task HandleUpdateFlashDoorOtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorTzTable_Ack)]
        private async Task HandleUpdateFlashDoorTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDoorTzTable_Nack)]
        private async Task HandleUpdateFlashDoorTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashIOCfgTable_Ack)]
        private async Task HandleUpdateFlashIOCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputTzTable_Ack)]
        private async Task HandleUpdateFlashInputTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputTzTable_Nack)]
        private async Task Handle_UpdateFlashInputTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputTzTable_Ack)]
        private async Task HandleUpdateFlashOutputTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputTzTable_Nack)]
        private async Task Handle_UpdateFlashOutputTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashIOCfgTable_Nack)]
        private async Task HandleUpdateFlashIOCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashPanelCfgTable_Ack)]
        private async Task HandleUpdateFlashPanelCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            // A pending AES key is stored only once the panel acknowledges the panel config table.
            // It is then cleared so it is not stored twice.
            if (!string.IsNullOrEmpty(session.NewKey))
            {
                // The key is written under the session's tenant and panel id. If the write throws,
                // NewKey is not cleared.
                await _dataManager.UpdateAESKey(session.TenantId, (int)session.PanelId, session.NewKey);
                session.NewKey = null;
            }

            // A session with panel id 0 skips the running-mode and time-zone refresh.
            if (session.PanelId != Convert.ToUInt32(0))
            {
                // The panel is looked up by id rather than by MAC, using the session panel id cast
                // to int.
                var panel = await _dataManager.FindPanel(session.TenantId, (int)session.PanelId, false);
                // The site is found through the panel's SiteId, and its time zone is compared
                // below.
                var site = await _dataManager.FindSite(session.TenantId, panel.SiteId, true);

                // Running mode follows the stored record after each config push.
                session.RunningMode = panel.RunningMode;

                if (site != null)
                {
                    var siteTz = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                    // A time-zone change is detected by comparing standard names. New time is sent
                    // only when the site zone differs from the session's zone.
                    if (session.TimeZoneInfo.StandardName != siteTz.StandardName)
                    {
                        // The new zone is stored on the session, so the next comparison uses it.
                        session.TimeZoneInfo = siteTz;
                        // New time in the site's zone is sent as soon as the zone change is seen.
                        await session.Send(new HeresYourNewTimeCommand(session.PanelId, this._timeProvider.UtcNow(), siteTz));
                    }
                }
            }
        }

        /// <summary>
        /// Only the Ack for the panel config table has follow-up work. A Nack leaves NewKey pending
        /// on the session.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashPanelCfgTable_Nack)]
        private async Task HandleUpdateFlashPanelCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashReaderCfgTable_Ack)]
        private async Task HandleUpdateFlashReaderCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashReaderCfgTable_Nack)]
        private async Task HandleUpdateFlashReaderCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHgTable_Ack)]
        private async Task HandleUpdateFlashUserHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHgTable_Nack)]
        private async Task HandleUpdateFlashUserHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Door input change packets are accepted but not decoded. Door positions come from the
        /// door status packets.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorInput)]
        private async Task HandleChangedDoorInput(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ChangedDoorInput2)]
        private async Task HandleChangedDoorInput2(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ChangedRelay)]
        private async Task HandleChangedRelay(IGen1PanelSession session, IPanelHeader header)
        {
            // Ten bytes are needed because the port flags are read from offsets 8 and 9.
            if (header.Content.Length < 10) return;
            // BitConverter reads both flag words in the machine's byte order. Bit i of each word
            // belongs to output i.
            var onOffFlag = BitConverter.ToInt16(header.Content, 4);                                                 // Flag for Relay On/Off
            var portOnOffFlags = BitConverter.ToInt16(header.Content, 8);                                            // Flag for PORT On/Off

            // mask walks bits 0 to 15. For bit 15, the short is sign-extended to int, but ANDing
            // with 0x8000 still leaves only that bit, so the test holds.
            ushort mask = 1;

            for (uint i = 0; i < 16; i++)
            {
                // For example, an on/off word of 0x0005 sets outputs 0 and 2 to ArmedDisarmed and
                // the other 14 outputs to AlwaysDisarmed.
                var on = ((onOffFlag & mask) == mask ? OffOn.On : OffOn.Off);
                var portOn = ((portOnOffFlags & mask) == mask ? OffOn.On : OffOn.Off);
                // All 16 outputs are written on every packet, so this packet's word decides the
                // mode of outputs 0 to 15.
                OutputStatusEntity output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, (int)i, session.PanelModel) as OutputStatusEntity;
                output.TimeZone = on == OffOn.On ? OutputTimeZoneMode.ArmedDisarmed : OutputTimeZoneMode.AlwaysDisarmed;

                // The ushort shift reaches 0 after the sixteenth step, which is exactly when the
                // loop ends.
                mask <<= 1;
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedRelayOtherInfo)]
        private async Task HandleChangedRelayOtherInfo(IGen1PanelSession session, IPanelHeader header)
        {
            // Eighteen bytes are required because the last flag word starts at offset 16 and takes
            // two bytes.
            if (header.Content.Length < 18) return;
            // Words are read at offsets 0, 4, 8, 12 and 16, two bytes each. Bytes 2-3, 6-7, 10-11
            // and 14-15 are therefore never read.
            var enableFlag = BitConverter.ToInt16(header.Content, 0);
            var invertedFlag = BitConverter.ToInt16(header.Content, 4);
            var overrideEnableFlag = BitConverter.ToInt16(header.Content, 8);
            var overrideOnOffFlag = BitConverter.ToInt16(header.Content, 12);
            var overrideInvertedFlag = BitConverter.ToInt16(header.Content, 16);
            ushort mask = 1;

            for (uint i = 0; i < 16; i++)
            {
                int enabled = (enableFlag & mask) == mask ? 1 : 0;
                // Outputs whose enable bit is clear are not touched, so they keep their earlier
                // override state.
                if (enabled > 0)
                {
                    int inverted = (invertedFlag & mask) == mask ? 1 : 0;
                    var overrideEnabled = ((overrideEnableFlag & mask) == mask ? OffOn.On : OffOn.Off);
                    var overrideOnOff = ((overrideOnOffFlag & mask) == mask ? OffOn.On : OffOn.Off);
                    var overrideInverted = ((overrideInvertedFlag & mask) == mask ? OffOn.On : OffOn.Off);
                    OutputStatusEntity output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, (int)i, session.PanelModel) as OutputStatusEntity;
                    // Only the override-enable bit reaches the status. This packet does not touch
                    // TimeZone.
                    output.Override = overrideEnabled == OffOn.On;
                }
                mask <<= 1;
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedDoorOverride)]
        private async Task HandleChangedDoorOverride(IGen1PanelSession session, IPanelHeader header)
        {
            // Layout: byte 0 holds the time-zone override bits, byte 1 holds the button override
            // bits, and bytes 4 to 11 hold one mode byte per door. The mode bytes are why 12 bytes
            // are needed.
            if (header.Content.Length < 12) return;
            var allowedTimeZone = header.Content[0];
            var allowedButton = header.Content[1];

            // One byte gives eight bits, bit i for door i, least significant first. For example,
            // byte 0x05 enables the time-zone override on doors 0 and 2.
            var zoneEnableBits = new BitArray(header.Content.Take(1).ToArray());
            var buttonEnableBits = new BitArray(header.Content.Skip(1).Take(1).ToArray());
            var offset = 4;

            for (uint i = 0; i < 8; i++)
            {
                var timeZoneOverrideEnabled = zoneEnableBits.Get((int)i);
                var buttonOverrideEnabled = buttonEnableBits.Get((int)i);
                // The mode byte at Content[4 + i] is cast with no range check.
                var timeZoneMode = (DoorTimeZoneMode)header.Content[offset + i];

                OverrideType overrideType = OverrideType.None;
                // A button override without a time-zone override maps to None. In that case the
                // door's time zone is left unchanged.
                if (timeZoneOverrideEnabled && !buttonOverrideEnabled)
                    overrideType = OverrideType.TimeZone;
                else if (timeZoneOverrideEnabled && buttonOverrideEnabled)
                    overrideType = OverrideType.Both;

                // Doors 0 to 7 are always written as managed doors, whatever the panel type.
                DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)i, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                // Override is written even when it is None, which clears an earlier override on
                // that door.
                door.Override = overrideType;
                if (overrideType != OverrideType.None)
                    door.TimeZone = timeZoneMode;
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedDoorStatus)]
        private async Task HandleChangedDoorStatusOld(IGen1PanelSession session, IPanelHeader header)
        {
            // Eight position bytes are followed by eight mode bytes, one per door. Doors whose
            // position is Unknown are left untouched, including their mode.
            if (header.Content.Length < 16) return;
            for (uint i = 0; i < 8; i++)
            {
                DoorStatus position = (DoorStatus)header.Content[i];                                  // Position (obsolete)
                DoorTimeZoneMode timeZoneMode = (DoorTimeZoneMode)header.Content[i + 8];          // Time Zone on this door
                if (position != DoorStatus.Unknown)
                {
                    // Keyed as managed doors 0 to 7, the same children that ChangedDoorStatus2
                    // layouts 1 and 2 write.
                    DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)i, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                    door.Position = position;
                    door.TimeZone = timeZoneMode;
                }
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedDoorStatus2)]
        private async Task HandleChangedDoorStatus2(IGen1PanelSession session, IPanelHeader header)
        {
            // The stream wraps the whole content. The first byte is the type code, and the blocks
            // follow it directly.
            using (var ms = new System.IO.MemoryStream(header.Content))
            {
                using (var parser = new ByteParser(ms, true))
                {
                    var typeCode = parser.ReadByte();

                    int sizeOfTimeZone = 0;
                    int typeOfStatus = 0;

                    byte byteType = typeCode;

                    // The type code sets two things: how many door bytes each block holds
                    // (sizeOfTimeZone), and which layout follows (typeOfStatus). For example, code
                    // 12 means two blocks of 2 bytes, with positions first and then time zones. A
                    // code that is not listed leaves typeOfStatus at 0, so no case below runs and
                    // no door is updated.
                    switch (byteType)
                    {
                        // The tens digit gives the block size: 0 for one door, 1 for two, 2 for
                        // four, 3 for eight, and 4 to 7 all for sixteen. The units digit 1 or 2
                        // selects a position-only block or a position block plus a time-zone
                        // block.
                        case 1:
                            sizeOfTimeZone = 1;
                            typeOfStatus = 1;
                            break;
                        case 2:
                            sizeOfTimeZone = 1;
                            typeOfStatus = 2;
                            break;
                        case 11:
                            sizeOfTimeZone = 2;
                            typeOfStatus = 1;
                            break;
                        case 12:
                            sizeOfTimeZone = 2;
                            typeOfStatus = 2;
                            break;
                        case 21:
                            sizeOfTimeZone = 4;
                            typeOfStatus = 1;
                            break;
                        case 22:
                            sizeOfTimeZone = 4;
                            typeOfStatus = 2;
                            break;
                        case 31:
                            sizeOfTimeZone = 8;
                            typeOfStatus = 1;
                            break;
                        case 32:
                            sizeOfTimeZone = 8;
                            typeOfStatus = 2;
                            break;
                        // From 41 on, the layouts switch to 3 and 4, which update unmanaged doors.
                        // Codes 41, 51, 61 and 71 behave identically, as do 42, 52, 62 and 72.
                        case 41:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 3;
                            break;
                        case 42:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 4;
                            break;
                        case 51:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 3;
                            break;
                        case 52:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 4;
                            break;
                        case 61:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 3;
                            break;
                        case 62:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 4;
                            break;
                        case 71:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 3;
                            break;
                        case 72:
                            sizeOfTimeZone = 16;
                            typeOfStatus = 4;
                            break;
                    }

                    // Layouts 1 and 2 update managed doors, and layouts 3 and 4 update unmanaged
                    // doors. Layouts 1 and 3 carry only a position block. Layouts 2 and 4 carry a
                    // position block followed by a time-zone block of the same size. In layouts 2
                    // and 4, the position byte also carries the mode and override flags.
                    switch (typeOfStatus)
                    {
                        case 1:
                            // For code 1 this reads one byte, so only door 0 is updated.
                            var rawByteArray = parser.ReadBytes(sizeOfTimeZone);
                            // The length check covers a packet that ends early. In that case
                            // ReadBytes returns fewer bytes and only those doors are updated.
                            for (uint i = 0; i < sizeOfTimeZone && i < rawByteArray.Length; i++)
                            {
                                var position = (DoorStatus)rawByteArray[i];
                                // An Unknown position is skipped, so the door keeps its last known
                                // position instead of going back to Unknown.
                                if (position != DoorStatus.Unknown)
                                {
                                    DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)i, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                                    door.Position = position;
                                }
                            }
                            break;
                        case 2:
                            // The position block is read first, then the time-zone block of the
                            // same size.
                            var positions = parser.ReadBytes(sizeOfTimeZone);
                            var timeZones = parser.ReadBytes(sizeOfTimeZone);

                            // Both blocks are read before this check, but PRSIO panels never apply
                            // managed door modes from this packet.
                            if (session.Is().PRSIO())
                                break;


                            // The time-zone block is read but not applied. The mode comes from the
                            // flag-encoded position byte.
                            for (uint i = 0; i < sizeOfTimeZone && i < positions.Length && i < timeZones.Length; i++)
                            {
                                var position = positions[i];
                                var timeZone = timeZones[i];

                                // The door child is fetched before decoding, so every door in
                                // range receives a write from one of the four branches.
                                DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)i, DoorEntityType.Managed.ToString()) as DoorStatusEntity;

                                // The masks must be tested from widest to narrowest. A byte with
                                // both 0x10 and 0x20 set would also pass each single-bit test. For
                                // example, 0x32 matches 0x30, which gives override Both and time
                                // zone mode 0x32 - 0x30 = 2. 0x25 matches 0x20 and gives TimeZone
                                // override with mode 5.
                                if ((position & (int)0x30) == 0x30)
                                {
                                    var decodedTimeZone = (DoorTimeZoneMode)(position - 0x30);
                                    door.Override = OverrideType.Both;
                                    door.TimeZone = decodedTimeZone;
                                }
                                else if ((position & (int)0x20) == 0x20)
                                {
                                    var decodedTimeZone = (DoorTimeZoneMode)(position - 0x20);
                                    door.Override = OverrideType.TimeZone;
                                    door.TimeZone = decodedTimeZone;
                                }
                                else if ((position & (int)0x10) == 0x10)
                                {
                                    var decodedTimeZone = (DoorTimeZoneMode)(position - 0x10);
                                    door.Override = OverrideType.ButtonTime;
                                    door.TimeZone = decodedTimeZone;
                                }
                                else
                                {
                                    // A byte with none of the flag bits is the mode itself. For
                                    // example, 0x03 gives mode 3 with override None.
                                    var decodedTimeZone = (DoorTimeZoneMode)position;
                                    door.Override = OverrideType.None;
                                    door.TimeZone = decodedTimeZone;
                                }
                            }
                            break;
                        case 3:
                            // Codes 41, 51, 61 and 71 read sixteen position bytes for unmanaged
                            // doors 0 to 15.
                            var rawByteArray2 = parser.ReadBytes(sizeOfTimeZone);
                            for (var i = 0; i < sizeOfTimeZone && i < rawByteArray2.Length; i++)
                            {
                                var position = (DoorStatus)rawByteArray2[i];
                                if (position != DoorStatus.Unknown)
                                {
                                    // Unmanaged doors share indices 0 to 15 with managed doors but
                                    // are separate children, because the type string differs.
                                    DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, i, DoorEntityType.Unmanaged.ToString()) as DoorStatusEntity;
                                    door.Position = position;
                                }
                            }
                            break;
                        case 4:
                            // There is no PRSIO check here, so layout 4 applies on every panel
                            // type.
                            var positions2 = parser.ReadBytes(sizeOfTimeZone);
                            var timeZones2 = parser.ReadBytes(sizeOfTimeZone);

                            for (var i = 0; i < sizeOfTimeZone && i < positions2.Length && i < timeZones2.Length; i++)
                            {
                                var position = positions2[i];
                                var timeZone = timeZones2[i];

                                DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, i, DoorEntityType.Unmanaged.ToString()) as DoorStatusEntity;
                                // This uses the same flag order as the managed layout, but the low
                                // part is read as an unmanaged mode. It is then mapped onto
                                // DoorTimeZoneMode.
                                if ((position & (int)0x30) == 0x30)
                                {
                                    // For 0x31 the decoded value is 1. That is below 2, so
                                    // TimeZone is set through the AlwaysClosed comparison.
                                    var decodedTimeZone = (UnmanagedDoorTimeZoneMode)(position - 0x30);
                                    door.Override = OverrideType.Both;
                                    // Only a decoded value of 0 or 1 changes TimeZone. Any higher
                                    // value leaves the door's previous TimeZone in place, while
                                    // Override is still updated.
                                    if ((position - 0x30) < 2)
                                        door.TimeZone = decodedTimeZone == UnmanagedDoorTimeZoneMode.AlwaysClosed ? DoorTimeZoneMode.ArmedDisarmed : DoorTimeZoneMode.AlwaysUnknown;
                                }
                                else if ((position & (int)0x20) == 0x20)
                                {
                                    // For example, 0x23 sets override TimeZone, but the decoded 3
                                    // is not below 2, so the door's TimeZone is kept.
                                    var decodedTimeZone = (UnmanagedDoorTimeZoneMode)(position - 0x20);
                                    door.Override = OverrideType.TimeZone;
                                    if ((position - 0x20) < 2)
                                        door.TimeZone = decodedTimeZone == UnmanagedDoorTimeZoneMode.AlwaysClosed ? DoorTimeZoneMode.ArmedDisarmed : DoorTimeZoneMode.AlwaysUnknown;
                                }
                                else if ((position & (int)0x10) == 0x10)
                                {
                                    var decodedTimeZone = (UnmanagedDoorTimeZoneMode)(position - 0x10);
                                    door.Override = OverrideType.ButtonTime;
                                    if ((position - 0x10) < 2)
                                        door.TimeZone = decodedTimeZone == UnmanagedDoorTimeZoneMode.AlwaysClosed ? DoorTimeZoneMode.ArmedDisarmed : DoorTimeZoneMode.AlwaysUnknown;
                                }
                                else
                                {
                                    // With no flag bits set, only the bytes 0 and 1 change
                                    // TimeZone.
                                    var decodedTimeZone = (UnmanagedDoorTimeZoneMode)(position);
                                    door.Override = OverrideType.None;
                                    if (position < 2)
                                        door.TimeZone = decodedTimeZone == UnmanagedDoorTimeZoneMode.AlwaysClosed ? DoorTimeZoneMode.ArmedDisarmed : DoorTimeZoneMode.AlwaysUnknown;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// PRSIO panels report their doors as unmanaged, and all other panels as managed. The same
        /// door index can therefore refer to different status children depending on the panel type.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ChangedDoorRelay)]
        private async Task HandleChangedDoorRelayStatus(IGen1PanelSession session, IPanelHeader header)
        {
            // The command parser yields one relay state per reported door index.
            var doorRelayCommand = ChangedDoorRelayCommand.PopulateFieldsFromData(header.Content);
            foreach (var relayState in doorRelayCommand.RelayStates)
            {
                DoorStatusEntity door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)relayState.DoorIndex, session.Is().PRSIO() ? DoorEntityType.Unmanaged.ToString() : DoorEntityType.Managed.ToString()) as DoorStatusEntity;

                // A set strike means Locked, and a clear strike means Unlocked.
                door.Lock = relayState.Strike ? DoorLockState.Locked : DoorLockState.Unlocked;
                // The opener flag maps to the door's AutoOpener output state.
                door.AutoOpener = relayState.Opener ? OutputStatus.On : OutputStatus.Off;
            }

            // The debug line lists every door in the packet, after all updates have been applied.
            _log.LogDebug("Door Relay Status changed: {0}", string.Join(", ", doorRelayCommand.RelayStates.Select(e => $"Door {e.DoorIndex} Strike: {e.Strike} Opener: {e.Opener}")));
        }

        [HandlesCommandOfType(PanelPacketType.ChangedIOBoardInput)]
        private async Task HandleChangedIOBoardInputStatus(IGen1PanelSession session, IPanelHeader header)
        {
            // Empty content returns before the monitored-door query runs.
            if (header.Content.Length == 0) return;

            // Content[0] is cast to the subtype enum with no range check. An undefined value
            // matches no case.
            var statusType = (ChangedBoardInputPacketType)header.Content[0];

            _log.LogDebug("Recieved Status Packet of Type {0} With {1} bytes", statusType, header.Content.Length - 1);

            // Monitored doors are loaded for every subtype, although only the status subtypes use
            // them.
            var monitoredDoors = await _dataManager.FindMonitoredDoorsForPanel(session.TenantId, session.PanelId);

            // The subtype byte selects the range and the count. Status types read one byte per
            // input. Mode and override types read one bit per input. Subtypes not listed,
            // including the unused other-info values, are ignored.
            switch (statusType)
            {
                // Input status for 0 to 31 and 32 to 63 is applied only on panels that are not
                // door panels.
                case ChangedBoardInputPacketType.InputStatus0To31:
                    if (session.IsNot().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 0);
                    break;
                case ChangedBoardInputPacketType.InputStatus32To63:
                    if (session.IsNot().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 32);
                    break;
                // This range is applied only on PRS door panels. Its entries are written at
                // indices from 0.
                case ChangedBoardInputPacketType.InputStatus64To95EDM:
                    if (session.Is().PRS() && session.Is().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 0);
                    break;
                // TDM and FDM status apply on any panel type, reading 8 and 16 bytes respectively,
                // and are written at inputs from 0 upward.
                case ChangedBoardInputPacketType.InputStatus64To71TDM:
                    await SendFormattedInputStatus(session, header, monitoredDoors, 8, 0);
                    break;
                case ChangedBoardInputPacketType.InputStatus64To79FDM:
                    await SendFormattedInputStatus(session, header, monitoredDoors, 16, 0);
                    break;
                // Mode for inputs 0 to 63 reads 8 bytes after the subtype byte.
                case ChangedBoardInputPacketType.InputMode0To63:
                    await SendFormattedInputMode(session, header, monitoredDoors, 64, 0);
                    break;
                // The EDM, TDM and FDM mode ranges all write from input 0, not from input 64.
                case ChangedBoardInputPacketType.InputMode64To95EDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 32, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode64To71TDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 8, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode64To79FDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 16, 0);
                    break;
                // On a PRS door panel, all 96 bits are decoded but only inputs 64 to 95 are
                // applied. Other panels apply inputs 0 to 63 from the same packet.
                case ChangedBoardInputPacketType.InputMode0To95:

                    // With 96 entries, 12 bytes are decoded. On PRS door panels the start index 64
                    // leaves inputs 0 to 63 unchanged.
                    if (session.Is().PRS())
                    {
                        if (session.Is().Door())
                            await SendFormattedInputMode(session, header, monitoredDoors, 96, 64);
                        else
                            await SendFormattedInputMode(session, header, monitoredDoors, 64, 0);
                    }
                    else
                    {
                        await SendFormattedInputMode(session, header, monitoredDoors, 64, 0);
                    }
                    break;
                // Override-applied for inputs 0 to 63 reads 8 bytes, one bit per input.
                case ChangedBoardInputPacketType.InputOverrideApplied0To63:
                    await SendFormattedInputOverride(session, header, monitoredDoors, 64, 0);
                    break;
                case ChangedBoardInputPacketType.InputOverrideApplied64To95EDM:
                    await SendFormattedInputOverride(session, header, monitoredDoors, 32, 0);
                    break;
                case ChangedBoardInputPacketType.InputOverrideApplied64To71TDM:
                    await SendFormattedInputOverride(session, header, monitoredDoors, 8, 0);
                    break;
                case ChangedBoardInputPacketType.InputOverrideApplied64To79FDM:
                    await SendFormattedInputOverride(session, header, monitoredDoors, 16, 0);
                    break;
                // This uses the same range rule as InputMode0To95.
                case ChangedBoardInputPacketType.InputOverrideApplied0To95:
                    if (session.Is().PRS())
                    {
                        if (session.Is().Door())
                            await SendFormattedInputOverride(session, header, monitoredDoors, 96, 64);
                        else
                            await SendFormattedInputOverride(session, header, monitoredDoors, 64, 0);
                    }
                    else
                    {
                        await SendFormattedInputOverride(session, header, monitoredDoors, 64, 0);
                    }
                    break;
            }
        }

        [HandlesCommandOfType(PanelPacketType.OverrideInputTzMode2_Ack)]
        private async Task HandleOverrideInputTzMode2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Takes raw bits and applies them formatted for output which contains both door and IO
        /// </summary>
        private async Task SendFormattedRelayOnOffStatus(IGen1PanelSession session, IPanelHeader header, int numOfEntries)
        {
            // Each bit is one output, least significant bit first, starting at Content[1]. For
            // example, 32 entries read Content[1..4].
            var relayOnOffBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            // Blocks of 8 entries pass through both checks unchanged and keep start 0.
            int startIndex = 0;

            // Only a 96-entry block on a door panel starts at output 64. Smaller blocks always
            // start at 0.
            if (numOfEntries == 32 || numOfEntries == 64)
                startIndex = 0;
            else if (numOfEntries == 96)
                startIndex = session.Is().Door() ? 64 : 0;

            // IO panels never apply outputs above 63, even when a 96-entry block arrives.
            if (session.Is().IO() && numOfEntries > 64)
                numOfEntries = 64;

            // A 96-entry block on a non-door panel starts at 0. On an IO panel the cap then limits
            // it to outputs 0 to 63.
            for (var i = startIndex; i < numOfEntries && i < relayOnOffBits.Length; i++)
            {
                // Outputs are keyed by index and panel model.
                OutputStatusEntity output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, i, session.PanelModel) as OutputStatusEntity;
                // A set bit means ArmedDisarmed and a clear bit means AlwaysDisarmed, the same
                // mapping that ChangedRelay uses.
                output.TimeZone = relayOnOffBits[i] ? OutputTimeZoneMode.ArmedDisarmed : OutputTimeZoneMode.AlwaysDisarmed;
            }
        }

        /// <summary>
        /// Takes raw bits and applies them formatted for output which contains both door and IO
        /// </summary>
        private async Task SendFormattedRelayOverrideStatus(IGen1PanelSession session, IPanelHeader header, int numOfEntries)
        {
            // The override packet holds three back-to-back blocks of numOfEntries / 8 bytes each:
            // enable, on/off, and allowed. For example, 32 entries use Content[1..4], [5..8] and
            // [9..12]. The allowed block is not applied.
            var relayOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            // The on/off block starts right after the enable block. With 64 entries it occupies
            // Content[9..16].
            var relayOverrideOnOffBits = new BitArray(header.Content.Skip(1 + (numOfEntries / 8)).Take(numOfEntries / 8).ToArray());
            var relayOverrideAllowedBits = new BitArray(header.Content.Skip(1 + ((numOfEntries / 8) * 2)).Take(numOfEntries / 8).ToArray());
            int startIndex = 0;

            if (numOfEntries == 32 || numOfEntries == 64)
                startIndex = 0;
            else if (numOfEntries == 96)
                startIndex = session.Is().Door() ? 64 : 0;

            // The same IO cap as in the on/off helper, applied after startIndex has been chosen.
            if (session.Is().IO() && numOfEntries > 64)
                numOfEntries = 64;

            // Both applied arrays bound the loop, so a short packet updates only the outputs fully
            // covered by both blocks.
            for (var i = startIndex; i < numOfEntries && i < relayOverrideEnableBits.Length && i < relayOverrideOnOffBits.Length; i++)
            {
                OutputStatusEntity output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, i, session.PanelModel) as OutputStatusEntity;
                // Override and TimeZone are written together for each covered output.
                output.Override = relayOverrideEnableBits[i];
                output.TimeZone = relayOverrideOnOffBits[i] ? OutputTimeZoneMode.ArmedDisarmed : OutputTimeZoneMode.AlwaysDisarmed;
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedIOBoardRelay)]
        private async Task HandleChangedIOBoardRelayStatus(IGen1PanelSession session, IPanelHeader header)
        {
            // An empty packet has no index byte and is dropped.
            if (header.Content.Length == 0) return;
            var indexByte = header.Content[0];

            // The index byte selects the block and its size. Two codes each map to the 96-entry
            // on/off and override blocks. Codes not listed are ignored.
            switch (indexByte)
            {
                // In decimal the codes are 0, 10, 20, 30 and 50 for on/off, and 2, 12, 22, 32 and
                // 52 for override. This matches the tens-and-units scheme of the input subtypes.
                case 0x00:
                case 0x32:
                    await SendFormattedRelayOnOffStatus(session, header, 96);
                    break;
                case 0x0A:
                    await SendFormattedRelayOnOffStatus(session, header, 64);
                    break;
                case 0x14:
                    await SendFormattedRelayOnOffStatus(session, header, 32);
                    break;
                case 0x1E:
                    // An 8-entry block reads only Content[1] and, with the default start of 0,
                    // sets outputs 0 to 7.
                    await SendFormattedRelayOnOffStatus(session, header, 8);
                    break;
                case 0x02:
                case 0x34:
                    await SendFormattedRelayOverrideStatus(session, header, 96);
                    break;
                case 0x0C:
                    await SendFormattedRelayOverrideStatus(session, header, 64);
                    break;
                case 0x16:
                    await SendFormattedRelayOverrideStatus(session, header, 32);
                    break;
                case 0x20:
                    await SendFormattedRelayOverrideStatus(session, header, 8);
                    break;
            }
        }

        [HandlesCommandOfType(PanelPacketType.ChangedFloorTzModeStatus)]
        private async Task HandleChangedFloorTzModeStatusStatus(IGen1PanelSession session, IPanelHeader header)
        {
            // Three header bytes are required: elevator index, first relay and last relay.
            if (header.Content.Length < 3) return;
            byte elevatorIndex = header.Content[0];
            byte startRelayIndex = header.Content[1];
            byte endRelayIndex = header.Content[2];

            // The elevator is found by its starting relay index, and its status child is keyed by
            // the elevator Id. Floor children hang under the elevator, keyed by relay index.
            var elevator = await _dataManager.FindElevator(session.TenantId, (int)session.PanelId, (int)startRelayIndex);
            // Floors are children of the elevator entity, not of the panel entity directly.
            var elevatorStatus = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Elevator, elevator.Id, session.PanelModel);

            // c counts the data bytes consumed, independently of the relay number i.
            var c = 0;
            // The relay range is inclusive at both ends, and data bytes start after the three
            // header bytes. For example, relays 4 to 6 read Content[3], Content[4] and Content[5].
            // A packet that ends early stops the loop at the last byte present.
            for (uint i = startRelayIndex; i <= endRelayIndex && 3 + c < header.Content.Length; i++)
            {
                // A byte of 200 or more is skipped for that floor. c still advances, so the next
                // byte stays aligned with its relay index.
                if (header.Content[3 + c] < 200)
                {
                    // For example, 37 gives 37 - 32 = 5, which is status OverrideOn with mode 5. A
                    // value of 12 passes neither check and gives OverrideOff with mode 12.
                    int mode = header.Content[3 + c];
                    FloorStatus floorStatus = FloorStatus.OverrideOff;

                    // The mode byte packs flags above its low bits. 32 means override on and 16
                    // means auto-resume. When both are set, auto-resume wins because it is
                    // assigned last. For example, 53 gives 53 - 32 = 21, then 21 - 16 = 5, which
                    // is status OverrideAutoResume with mode 5.
                    if (mode - 32 >= 0)
                    {
                        mode -= 32;
                        floorStatus = FloorStatus.OverrideOn;
                    }

                    if (mode - 16 >= 0)
                    {
                        mode -= 16;
                        floorStatus = FloorStatus.OverrideAutoResume;
                    }

                    // Floor children are keyed by relay index, so relays 4 to 6 become floors 4, 5
                    // and 6.
                    FloorStatusEntity floor = elevatorStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, (int)i, session.PanelModel) as FloorStatusEntity;
                    // The remaining low value is cast to the floor mode with no range check.
                    floor.TimeZone = (FloorTimeZoneMode)mode;
                    floor.Override = floorStatus;
                }
                c++;
            }
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourTime_Ack)]
        private async Task HandleWhatsYourTime_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            // A missing record forces a logout through the shared helper, which does not wait for
            // the send.
            var panelFromDb = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress);

            if (panelFromDb == null)
            {
                HandleUnableToLocatePanel(session);
                return;
            }

            // The site is looked up by the panel's site id. The time event is built from the
            // panel's reported time.
            var site = await _dataManager.FindSite(session.TenantId, panelFromDb.SiteId, false);

            // The panel's own clock reading is passed to the event processor unchanged.
            var command = WhatsYourTimePanelCommand.PopulateFieldsFromData(header.Content);
            // The event is built and finalized before it is handed to the notification manager
            // together with the session and the panel.
            await _notificationManager.SendNotifications(session, panelFromDb, (await _eventProcessor.HandleCustomPanelTimeRequestedEvent(session, site, panelFromDb, command.PanelsTime)).Finalize());
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourTableVersions_Ack)]
        private async Task HandleWhatsYourTableVersions_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            // Table sync runs only for panels with current firmware. Others get no table or APB
            // action from this reply.
            if (session.FirmwareCurrent)
            {
                // Parsing takes the session as well as the content.
                var command = WhatsYourTableVersionsCommand.PopulateFieldsFromData(session, header.Content);
                // The latest version comes from the table director, looked up by tenant and panel
                // id.
                var currentTableInfo = await _byteTableDirector.GetLatestTableVersions(session.TenantId, session.PanelId);

                // Missing latest-version info counts as up to date, so APB positions are sent
                // without a table push.
                if (currentTableInfo != null && command.VersionNumber != currentTableInfo.VersionNumber)
                {
                    _log.LogInformation("Panel {0} connected and reported table versions of {1} which are out of date. Updating tables to version {2}",
                        session.MacAddress, command.VersionNumber, currentTableInfo.VersionNumber);

                    session.Status.TableUpdate = TableUpdateStatus.Updating;
                    // The status is marked Updating before the send, so watchers see the update as
                    // soon as it starts.
                    await _byteTableDirector.SendStoredTables(session.TenantId, session);
                }
                else
                {
                    session.Status.TableUpdate = TableUpdateStatus.Latest;
                    // APB positions follow only when the tables are current. The push branch sends
                    // no positions.
                    await _apbManager.SendPositionsToPanel(session);
                }
            }
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourID_Ack)]
        private async Task HandleWhatsYourID_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourDoorSecurityLevels_Ack)]
        private async Task HandleWhatsYourDoorSecurityLevels_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = WhatsYourDoorSecurityLevelsPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.WhatsYourBootloaderVersion_Ack)]
        private async Task HandleWhatsYourBootloaderVersion_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = WhatsYourBootLoaderVersionPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTzTable_Nack)]
        private async Task HandleUpdateFlashUserTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            // The user time-zone table Ack and Nack use the same command parser.
            var command = UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTzTable_Ack)]
        private async Task HandleUpdateFlashUserTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTable_Nack)]
        private async Task HandleUpdateFlashUserTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserTable_Ack)]
        private async Task HandleUpdateFlashUserTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserFloorTable_Nack)]
        private async Task HandleUpdateFlashUserFloorTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            // The floor table Ack and Nack both parse with the UpdateFlashUserNamePanelCommand
            // type.
            var command = UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserFloorTable_Ack)]
        private async Task HandleUpdateFlashUserFloorTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHtzTable_Nack)]
        private async Task HandleUpdateFlashUserHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashUserHtzTable_Ack)]
        private async Task HandleUpdateFlashUserHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Command1_Ack)]
        private async Task HandleCommand1_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Command1_Nack)]
        private async Task HandleCommand1_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Command2_Ack)]
        private async Task HandleCommand2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Command2_Nack)]
        private async Task HandleCommand2_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Error2_Ack)]
        private async Task HandleError2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Device config bundle replies are consumed with no state change.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack)]
        private async Task HandleUpdateFlashDeviceCfgBundleTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack)]
        private async Task HandleUpdateFlashDeviceCfgBundleTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorTzTable_Ack)]
        private async Task HandleUpdateFlashFloorTzTable_Ackk(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorTzTable_Nack)]
        private async Task HandleUpdateFlashFloorTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceHgTable_Ack)]
        private async Task HandleUpdateFlashDeviceHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashDeviceHgTable_Nack)]
        private async Task HandleUpdateFlashDeviceHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorHtzTable_Ack)]
        private async Task HandleUpdateFlashFloorHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashFloorHtzTable_Nack)]
        private async Task HandleUpdateFlashFloorHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputHtzTable_Ack)]
        private async Task HandleUpdateFlashOutputHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputHtzTable_Ack)]
        private async Task HandleUpdateFlashInputHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashOutputHtzTable_Nack)]
        private async Task HandleUpdateFlashOutputHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashInputHtzTable_Nack)]
        private async Task HandleUpdateFlashInputHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashElevatorOtzTable_Ack)]
        private async Task HandleUpdateFlashElevatorOtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.UpdateFlashElevatorOtzTable_Nack)]
        private async Task HandleUpdateFlashElevatorOtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.LiveUpdateCommand_Ack)]
        private async Task HandleLiveUpdateCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            // Content[0] is the update step. Program_Flash carries the sector number in bytes 1 to
            // 2 and an error code in byte 3. Read_CRC carries the CRC in bytes 1 to 2. Shorter
            // packets for those steps are dropped.
            if (header.Content.Length == 0) return;
            // The step byte is cast with no range check. An undefined step matches no case.
            HexUpdateStep commandType = (HexUpdateStep)header.Content[0];

            switch (commandType)
            {
                case HexUpdateStep.Erase_Flash:
                    // The erase reply carries no payload beyond the step byte.
                    await session.FirmwareUpdateManager.AcceptEraseResult();
                    break;
                case HexUpdateStep.Program_Flash:
                    if (header.Content.Length < 4)
                        break;
                    // Sector bytes 05 00 give sector 5 on a little-endian host, because
                    // BitConverter follows the machine's byte order.
                    ushort sectorNum = BitConverter.ToUInt16(header.Content, 1);
                    HexErrorCode errorCode = (HexErrorCode)header.Content[3];

                    // A code other than None fails the sector. The manager decides what happens
                    // next.
                    if (errorCode != HexErrorCode.None)
                        await session.FirmwareUpdateManager.FailSectorResult(sectorNum, errorCode);
                    else
                        await session.FirmwareUpdateManager.AcceptSectorResult(sectorNum);
                    break;
                case HexUpdateStep.Read_CRC:
                    if (header.Content.Length < 3)
                        break;
                    // The CRC is read in the same machine byte order as the sector number.
                    ushort crc = BitConverter.ToUInt16(header.Content, 1);
                    await session.FirmwareUpdateManager.AcceptVerifyCRC(crc);
                    break;
                case HexUpdateStep.Switch_App:
                    // The switch-app acknowledgement reports the restart to the manager.
                    await session.FirmwareUpdateManager.AcceptRestartApp();
                    break;
            }
        }

        [HandlesCommandOfType(PanelPacketType.LiveUpdateCommand_Nack)]
        private async Task HandleLiveUpdateCommand_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            // The refusal is only logged. The update manager is not told.
            _log.LogWarning("Panel {MacAddress} refused a live update command", session.MacAddress);
            await Task.FromResult(false);
        }

        /// <summary>
        /// APB command replies and ChangedApbInfo change nothing here. Positions go out through the
        /// APB manager after the table version check.
        /// </summary>
        [HandlesCommandOfType(PanelPacketType.ApbCommand_Ack)]
        private async Task HandleApbCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ApbCommand_Nack)]
        private async Task HandleApbCommand_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.ChangedApbInfo)]
        private async Task HandleChangedApbInfo(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfType(PanelPacketType.Event)]
        private async Task HandleEvent(IGen1PanelSession session, IPanelHeader header)
        {
            try
            {
                // A panel record that no longer exists forces a logout instead of processing
                // events.
                var panel = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress);
                // A forced logout here ends event handling without acknowledging the packet.
                if (panel == null)
                {
                    HandleUnableToLocatePanel(session);
                    return;
                }

                // The site is looked up once per packet and shared by every event in it.
                var site = await _dataManager.FindSite(session.TenantId, panel.SiteId, false);
                // The parser uses the session and the panel as well as the content to build the
                // event list.
                var eventModel = EventPanelCommand.PopulateFieldsFromData(session, panel, header.Content);

                // The acknowledgement is sent only after every event has become a notification and
                // the batch has been sent. A conversion error goes to the outer catch and is
                // logged there, and then neither notifications nor an acknowledgement are sent.
                if (eventModel.Events != null)
                {
                    var notifications = new List<IProcessableNotification>();

                    // Events are converted in packet order, with one awaited call each.
                    foreach (var evnt in eventModel.Events)
                    {
                        _log.LogDebug("Type: {0} DType: {1} DeviceId: {2} D: {3} W: {4}",
                            evnt.EventType, evnt.DeviceType, evnt.DeviceId, evnt.DParam, evnt.WParam);

                        try
                        {
                            // Each conversion receives the session, the event, the panel and the
                            // site.
                            var notification = await _eventProcessor.ToNotification(session, evnt, panel, site);
                            notifications.Add(notification);
                        }
                        catch (Exception ex)
                        {
                            _log.LogError(ex, "Error");
                            // Rethrowing makes one bad event abandon the whole batch. The error is
                            // then logged again by the outer catch.
                            throw ex;
                        }
                    }

                    // The whole batch goes out in one call, after every event has been converted.
                    await _notificationManager.SendNotifications(session, panel, notifications.ToArray());
                    // An empty Events list still leads to an acknowledgement. Only a null list
                    // skips it.
                    await session.Send(new EventAcknowledgeCommand(session.PanelId));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so HandleCommand still returns the response
                // flag for Event.
                _log.LogError(ex, "Panel " + session.GlobalIdentifier + " Error writing notifications");
            }
        }

        /// <summary>
        /// Shared by the event and time handlers when the panel record can no longer be found.
        /// </summary>
        private void HandleUnableToLocatePanel(IGen1PanelSession session)
        {
            _log.LogDebug("Attempted to Handle Event for Panel {0} but panel record was not found", session.GlobalIdentifier);
            // The send is not awaited, so this returns before the logout goes out.
            session.Send(new ForcedLogoutCommand(session.PanelId));
        }

        #endregion Handlers

        /// <summary>
        /// Subtype codes are grouped by tens. Codes 0 to 4 are status ranges. In each later group,
        /// the units digit means 0 for mode, 1 for other info and 2 for override applied.
        /// </summary>
        internal enum ChangedBoardInputPacketType : int
        {
            /// <summary>
            /// Subtypes 0 to 4 carry one byte per input.
            /// </summary>
            InputStatus0To31 = 00,
            InputStatus32To63 = 01,
            InputStatus64To95EDM = 02,
            InputStatus64To71TDM = 03,
            InputStatus64To79FDM = 04,
            /// <summary>
            /// Group 1 covers inputs 0 to 63.
            /// </summary>
            InputMode0To63 = 10,
            InputOtherInfo0To63 = 11,  // Not Used
            InputOverrideApplied0To63 = 12,
            /// <summary>
            /// Groups 2, 3 and 4 are the EDM, TDM and FDM extension ranges.
            /// </summary>
            InputMode64To95EDM = 20,
            InputOtherInfo64To95EDM = 21,  // Not Used
            InputOverrideApplied64To95EDM = 22,
            InputMode64To71TDM = 30,
            InputOtherInfo64To71TDM = 31,  // Not Used
            InputOverrideApplied64To71TDM = 32,
            InputMode64To79FDM = 40,
            InputOtherInfo64To79FDM = 41,  // Not Used
            InputOverrideApplied64To79FDM = 42,
            /// <summary>
            /// Group 5 covers all 96 inputs in one packet.
            /// </summary>
            InputMode0To95 = 50,
            InputOtherInfo0To95 = 51,  // Not Used
            InputOverrideApplied0To95 = 52,
        }
    }
}
