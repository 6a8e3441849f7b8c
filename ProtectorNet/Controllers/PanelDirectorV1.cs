/*
 * Receives each decoded packet from a first-generation panel session, refuses non-login traffic
 * from panels the state manager does not list as logged in, and routes the packet by type to
 * exactly one handler. Prelogin checks tenant, OEM partner, registration, install flag and panel
 * id, in that order, before it stores the MAC address on the session. Login requires that MAC,
 * adds the session to the state manager, and then either starts a firmware update or sets up
 * status, bootloader and table-version queries. Status packets decode bit fields and byte blocks
 * into door, input, output, elevator and floor entities under session.Status, which login creates.
 * All per-panel state lives on the session; the director holds only injected services.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.CacheTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer;
using ProtectorNet.Controllers.Gen1.CommServer.PanelCommands;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Every field is a readonly injected service, so no instance data ties the director to one
    /// panel. Anything that must survive between packets for a panel is kept on the
    /// IGen1PanelSession passed to each handler.
    /// </summary>
    public class PanelDirectorV1 : IPanelDirector
    {
        private readonly ILogger<PanelDirectorV1> _log;
        /// <summary>
        /// Tracks logged-in connections looked up by MAC. HandleCommand asks it whether a panel may
        /// send normal traffic, prelogin removes a stale connection for the same MAC, and login
        /// adds the session.
        /// </summary>
        private readonly IPanelStateManager _stateManager;
        /// <summary>
        /// Per-tenant reads of panel, site, elevator and monitored-door records, plus writes of
        /// connection info and AES keys.
        /// </summary>
        private readonly IPanelDataManager _dataManager;
        /// <summary>
        /// Turns parsed panel events and panel time replies into notifications for the notification
        /// manager.
        /// </summary>
        private readonly IEventProcessor _eventProcessor;
        private readonly INotificationManager _notificationManager;
        /// <summary>
        /// Told about every completed login through PanelLoggedIn, after the login acknowledgement
        /// has been sent.
        /// </summary>
        private readonly IPanelFirmwareUpdateManager _panelUpdateManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IPanelModelManager _panelModelManager;
        /// <summary>
        /// Pushes realtime announcements for connected panels, unknown panels with their per-tenant
        /// count, and uninstalled panels.
        /// </summary>
        private readonly IRealtimeNotificationReporter _realtimeReporter;
        private readonly NotificationFactory _notificationFactory;
        private readonly IFirmwareUpdateNotifier _firmwareUpdateNotifier;
        private readonly APB.IAPBManager _apbManager;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Records panels refused at prelogin with their model identifier, and supplies the
        /// per-tenant list whose count is reported in realtime.
        /// </summary>
        private readonly IUnknownPanelTracker _unknownPanelTracker;
        /// <summary>
        /// Supplies the latest table versions for a panel, sends stored tables when the panel is
        /// behind, and regenerates all tables after a firmware change is seen at login.
        /// </summary>
        private readonly ByteTable.IByteTableDirector _byteTableDirector;
        /// <summary>
        /// Its entry for the client IP and panel id is cleared once a login has gone through.
        /// </summary>
        private readonly IPanelTypeTracker _panelTypeTracker;
        /// <summary>
        /// Used only to build a PRSHexUpdateManager for each PRS session through
        /// ActivatorUtilities, with the session as an extra constructor argument.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILinkingManager _linkingManager;
        private readonly IVendorFeatures _vendorFeature;
        /// <summary>
        /// Owns the status entities. The panel entity is fetched or created here at login, and
        /// every door, input, output, elevator and floor child is reached through it.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly IDeviceFeatureCache _featureCache;
        /// <summary>
        /// Requests, updates and clears temporary-user information on the panel; login, user
        /// control acks and table-version acks all call into it.
        /// </summary>
        private readonly ITempUserManager _tempUserManager;
        /// <summary>
        /// While active for a tenant, lets a new-format panel whose OEM partner differs from this
        /// system's through prelogin.
        /// </summary>
        private readonly FirmwareUpdateUnlock _firmwareUpdateUnlock;
        /// <summary>
        /// Opens a tenant's database context; used for the table rebuild that follows a firmware
        /// change at login.
        /// </summary>
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;

        /// <summary>
        /// Only stores the services, with no checks and no other work, so building a director has
        /// no side effects on sessions or the database.
        /// </summary>
        public PanelDirectorV1(
            ITimeProvider timeProvider,
            NotificationFactory notificationFactory,
            ILogger<PanelDirectorV1> log,
            ILinkingManager linkingManager,
            IPanelTypeTracker panelTypeTracker,
            IServiceProvider serviceProvider,
            ByteTable.IByteTableDirector byteTableDirector,
            IPanelStateManager stateManager,
            IPanelDataManager dataManager,
            IEventProcessor eventProcessor,
            INotificationManager notificationManager,
            IPanelFirmwareUpdateManager panelUpdateManager,
            IRealtimeNotificationReporter realtimeReporter,
            IFirmwareUpdateNotifier firmwareUpdateNotifier,
            APB.IAPBManager apbManager,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IUnknownPanelTracker unknownPanelTracker,
            IPanelModelManager panelModelManager,
            IVendorFeatures vendorFeatures,
            IStatusTracker statusTracker,
            IDeviceFeatureCache featureCache,
            ITempUserManager tempUserManager,
            ITenantDatabaseLocator tenantDatabaseLocator,
            FirmwareUpdateUnlock firmwareUpdateUnlock
            )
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
            _featureCache = featureCache;
            _tempUserManager = tempUserManager;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _firmwareUpdateUnlock = firmwareUpdateUnlock;
        }

        /// <summary>
        /// Entry point for every packet. It refreshes contact time, adopts the header's panel id,
        /// refuses non-login packets from panels that are not logged in, reports response packet
        /// types to the session, and then dispatches. It returns RequiresResponse for the packet
        /// type, or false after a refused packet; a packet type with no case throws
        /// NoHandlerForCommandException.
        /// </summary>
        public async Task<bool> HandleCommand(IGen1PanelSession session, IPanelHeader header)
        {
            // Contact time is refreshed before the login check, so a packet that is about to be
            // refused still counts as contact.
            session.UpdateLastContact();
            // Every header overwrites PanelId before any check. Prelogin replies sent with
            // session.PanelId therefore carry the id the panel just announced.
            session.PanelId = header.PanelId;
            // Only Login and Prelogin may arrive before the state manager knows this MAC. Anything
            // else from a panel that has not finished login marks the session invalid and returns
            // false, so no reply is expected.
            if (header.PacketType != PanelPacketType.Login && header.PacketType != PanelPacketType.Prelogin
                && !await _stateManager.IsLoggedIn(session.MacAddress))
            {
                _log.LogError($"Panel {session.MacAddress}:{session.PanelId} sent a command of type {header.PacketType} but is not logged in. Disconnecting");
                session.MarkSessionAsInvalid();
                return false;
            }
            // Response types are reported to the session before their handler runs, so the session
            // sees the response even when the handler itself does nothing.
            if (PanelPacketTypeHelpers.IsResponse(header.PacketType))
                await session.ReceivedPacket(header.PacketType);
            // One case per packet type. Most cases lead to empty acknowledgement handlers; the
            // ones with behaviour cover prelogin, login, heartbeat, time, status changes, events,
            // table versions, panel config acks and live firmware update steps.
            switch (header.PacketType)
            {
                case PanelPacketType.GeneralCommand_Ack:
                    await HandleGeneralCommand_Ack(session, header);
                    break;
                case PanelPacketType.GeneralCommand_Nack:
                    await HandleGeneralCommand_Nack(session, header);
                    break;
                case PanelPacketType.ApbCommand_Ack:
                    await HandleApbCommand_Ack(session, header);
                    break;
                case PanelPacketType.ApbCommand_Nack:
                    await HandleApbCommand_Nack(session, header);
                    break;
                case PanelPacketType.AperioCommand_Ack:
                    await HandleAperioCommandAck(session, header);
                    break;
                case PanelPacketType.BusyNow_Ack:
                    await HandleBusyNowAck(session, header);
                    break;
                case PanelPacketType.ChangedApbInfo:
                    await HandleChangedApbInfo(session, header);
                    break;
                case PanelPacketType.ChangedDoorInput:
                    await HandleChangedDoorInput(session, header);
                    break;
                case PanelPacketType.ChangedDoorInput2:
                    await HandleChangedDoorInput2(session, header);
                    break;
                case PanelPacketType.ChangedDoorOverride:
                    await HandleChangedDoorOverride(session, header);
                    break;
                case PanelPacketType.ChangedDoorRelay:
                    await HandleChangedDoorRelayStatus(session, header);
                    break;
                case PanelPacketType.ChangedDoorStatus:
                    await HandleChangedDoorStatusOld(session, header);
                    break;
                case PanelPacketType.ChangedDoorStatus2:
                    await HandleChangedDoorStatus2(session, header);
                    break;
                case PanelPacketType.ChangedFloorTzModeStatus:
                    await HandleChangedFloorTzModeStatusStatus(session, header);
                    break;
                case PanelPacketType.ChangedIOBoardInput:
                    await HandleChangedIOBoardInputStatus(session, header);
                    break;
                case PanelPacketType.ChangedIOBoardRelay:
                    await HandleChangedIOBoardRelayStatus(session, header);
                    break;
                case PanelPacketType.ChangedRelay:
                    await HandleChangedRelay(session, header);
                    break;
                case PanelPacketType.ChangedRelayOtherInfo:
                    await HandleChangedRelayOtherInfo(session, header);
                    break;
                case PanelPacketType.ChangeEventReportMode_Ack:
                    await HandleChangeEventModeAck(session, header);
                    break;
                case PanelPacketType.Command1_Ack:
                    await HandleCommand1_Ack(session, header);
                    break;
                case PanelPacketType.Command1_Nack:
                    await HandleCommand1_Nack(session, header);
                    break;
                case PanelPacketType.Command2_Ack:
                    await HandleCommand2_Ack(session, header);
                    break;
                case PanelPacketType.Command2_Nack:
                    await HandleCommand2_Nack(session, header);
                    break;
                case PanelPacketType.Error2_Ack:
                    await HandleError2_Ack(session, header);
                    break;
                case PanelPacketType.Event:
                    await HandleEvent(session, header);
                    break;
                case PanelPacketType.ForcedFlash2EventErase_Ack:
                    await HandleForcedFlash2EventEraseAck(session, header);
                    break;
                case PanelPacketType.ForcedFlashBankErase_Ack:
                    await HandleForcedFlashBankEraseAck(session, header);
                    break;
                case PanelPacketType.ForcedFlashChipErase_Ack:
                    await HandleForcedFlashChipEraseAck(session, header);
                    break;
                case PanelPacketType.Go_Fire_Alarm_Mode_Ack:
                    await HandleGo_Fire_Alarm_ModeAck(session, header);
                    break;
                case PanelPacketType.HeresYourNewDoorSecurityLevels_Ack:
                    await HandleHeresYourNewDoorSecurityLevelsAck(session, header);
                    break;
                case PanelPacketType.HeresYourNewID_Ack:
                    await HandleHeresYourNewIDAck(session, header);
                    break;
                case PanelPacketType.HeresYourNewTableVersions_Ack:
                    await HandleHeresYourNewTableVersionsAck(session, header);
                    break;
                case PanelPacketType.HeresYourNewTime_Ack:
                    await HandleHeresYourNewTimeAck(session, header);
                    break;
                case PanelPacketType.IsPanelThere_Ack:
                    await HandleIsPanelThereAck(session, header);
                    break;
                case PanelPacketType.IsPanelThere_Ack_WithInfo:
                    await HandleIsPanelThereAckWithInfo(session, header);
                    break;
                case PanelPacketType.IsServerThere:
                    await HandleIsServerThere(session, header);
                    break;
                case PanelPacketType.Login:
                    await HandleLogin(session, header);
                    break;
                case PanelPacketType.Logout:
                    await HandlePanelLogout(session, header);
                    break;
                case PanelPacketType.NullPacket:
                    await HandleNullPacket(session, header);
                    break;
                case PanelPacketType.FennoLin_Ack:
                    await HandleFennoLinAck(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode2_Ack:
                    await HandleOverrideDoorTzMode2_Ack(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode_Ack:
                    await HandleOverrideDoorTzMode_Ack(session, header);
                    break;
                case PanelPacketType.OverrideDoorTzMode_Nack:
                    await HandleOverrideDoorTzMode_Nack(session, header);
                    break;
                case PanelPacketType.OverrideFloorTzMode_Ack:
                    await HandleOverrideFloorTzMode_Ack(session, header);
                    break;
                case PanelPacketType.OverrideInputTzMode2_Ack:
                    await HandleOverrideInputTzMode2_Ack(session, header);
                    break;
                case PanelPacketType.OverrideLcd_Ack:
                    await HandleOverrideLcd_Ack(session, header);
                    break;
                case PanelPacketType.OverrideLcd_Nack:
                    await HandleOverrideLcd_Nack(session, header);
                    break;
                case PanelPacketType.OverrideOneDoorTzMode_Ack:
                    await HandleOverrideOneDoorTzMode_Ack(session, header);
                    break;
                case PanelPacketType.OverrideOneRelay_Ack:
                    await HandleOverrideOneRelay_Ack(session, header);
                    break;
                case PanelPacketType.OverrideRelay2_Ack:
                    await HandleOverrideRelay2Ack(session, header);
                    break;
                case PanelPacketType.OverrideRelay_Ack:
                    await HandleOverrideRelay_Ack(session, header);
                    break;
                case PanelPacketType.OverrideRelay_Nack:
                    await HandleOverrideRelay_Nack(session, header);
                    break;
                case PanelPacketType.Prelogin:
                    await HandlePreLogin(session, header);
                    break;
                case PanelPacketType.RelayCommand_Ack:
                    await HandleRelayCommand_Ack(session, header);
                    break;
                case PanelPacketType.SendMeDisplayStatus_Ack:
                    await HandleSendMeDisplayStatus_Ack(session, header);
                    break;
                case PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack:
                    await HandleSendMeDoorTzModeOverrideStatus_Ack(session, header);
                    break;
                case PanelPacketType.SendMeFlashContents_Ack:
                    await HandleSendMeFlashContents_Ack(session, header);
                    break;
                case PanelPacketType.SendMeFlashContents_Nack:
                    await HandleSendMeFlashContents_Nack(session, header);
                    break;
                case PanelPacketType.SendMeRelayStatus_Ack:
                    await HandleSendMeRelayStatus_Ack(session, header);
                    break;
                case PanelPacketType.SendMeTableValidation_Ack:
                    await HandleSendMeTableValidation_Ack(session, header);
                    break;
                case PanelPacketType.SendMeUserTableInfo_Ack:
                    await HandleSendMeUserTableInfo_Ack(session, header);
                    break;
                case PanelPacketType.SendMeUserTable_Ack:
                    await HandleSendMeUserTable_Ack(session, header);
                    break;
                case PanelPacketType.Stop_Fire_Alarm_Mode_Ack:
                    await HandleStop_Fire_Alarm_Mode_Ack(session, header);
                    break;
                case PanelPacketType.TimeDate:
                    await HandleTimeDate(session, header);
                    break;
                case PanelPacketType.UpdateBootLoader_Ack:
                    await HandleUpdateBootLoader_Ack(session, header);
                    break;
                case PanelPacketType.UpdateBootLoader_Nack:
                    await HandleUpdateBootLoader_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFirmware_Ack:
                    await HandleUpdateFirmware_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack:
                    await HandleUpdateFlashDeviceCfgBundleTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack:
                    await HandleUpdateFlashDeviceCfgBundleTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDeviceHgTable_Ack:
                    await HandleUpdateFlashDeviceHgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDeviceHgTable_Nack:
                    await HandleUpdateFlashDeviceHgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorCfgTable_Ack:
                    await HandleUpdateFlashDoorCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorCfgTable_Nack:
                    await HandleUpdateFlashDoorCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorHgTable_Ack:
                    await HandleUpdateFlashDoorHgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorHgTable_Nack:
                    await HandleUpdateFlashDoorHgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorHtzTable_Ack:
                    await HandleUpdateFlashDoorHtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorHtzTable_Nack:
                    await HandleUpdateFlashDoorHtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorOtzTable_Ack:
                    await HandleUpdateFlashDoorOtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorOtzTable_Nack:
                    await HandleUpdateFlashDoorOtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorTzTable_Ack:
                    await HandleUpdateFlashDoorTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashDoorTzTable_Nack:
                    await HandleUpdateFlashDoorTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashElevatorOtzTable_Ack:
                    await HandleUpdateFlashElevatorOtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashElevatorOtzTable_Nack:
                    await HandleUpdateFlashElevatorOtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashFloorHtzTable_Ack:
                    await HandleUpdateFlashFloorHtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashFloorHtzTable_Nack:
                    await HandleUpdateFlashFloorHtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashFloorTzTable_Ack:
                    await HandleUpdateFlashFloorTzTable_Ackk(session, header);
                    break;
                case PanelPacketType.UpdateFlashFloorTzTable_Nack:
                    await HandleUpdateFlashFloorTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashInputHtzTable_Ack:
                    await HandleUpdateFlashInputHtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashInputHtzTable_Nack:
                    await HandleUpdateFlashInputHtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashInputTzTable_Ack:
                    await HandleUpdateFlashInputTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashInputTzTable_Nack:
                    await Handle_UpdateFlashInputTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashIOCfgTable_Ack:
                    await HandleUpdateFlashIOCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashIOCfgTable_Nack:
                    await HandleUpdateFlashIOCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputHtzTable_Ack:
                    await HandleUpdateFlashOutputHtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputHtzTable_Nack:
                    await HandleUpdateFlashOutputHtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputTzTable_Ack:
                    await HandleUpdateFlashOutputTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashOutputTzTable_Nack:
                    await Handle_UpdateFlashOutputTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashPanelCfgTable_Ack:
                    await HandleUpdateFlashPanelCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashPanelCfgTable_Nack:
                    await HandleUpdateFlashPanelCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashReaderCfgTable_Ack:
                    await HandleUpdateFlashReaderCfgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashReaderCfgTable_Nack:
                    await HandleUpdateFlashReaderCfgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHgTable_Ack:
                    await HandleUpdateFlashUserHgTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHgTable_Nack:
                    await HandleUpdateFlashUserHgTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHtzTable_Ack:
                    await HandleUpdateFlashUserHtzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserHtzTable_Nack:
                    await HandleUpdateFlashUserHtzTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserFloorTable_Ack:
                    await HandleUpdateFlashUserFloorTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserFloorTable_Nack:
                    await HandleUpdateFlashUserFloorTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserTable_Ack:
                    await HandleUpdateFlashUserTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserTable_Nack:
                    await HandleUpdateFlashUserTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserTzTable_Ack:
                    await HandleUpdateFlashUserTzTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashUserTzTable_Nack:
                    await HandleUpdateFlashUserTzTable_Nack(session, header);
                    break;
                case PanelPacketType.UserControlCommand_Ack:
                    await HandleUserControlCommandAck(session, header);
                    break;
                case PanelPacketType.UserControlCommand_Nack:
                    await HandleUserControlCommandNack(session, header);
                    break;
                case PanelPacketType.WhatsYourBootloaderVersion_Ack:
                    await HandleWhatsYourBootloaderVersion_Ack(session, header);
                    break;
                case PanelPacketType.WhatsYourDoorSecurityLevels_Ack:
                    await HandleWhatsYourDoorSecurityLevels_Ack(session, header);
                    break;
                case PanelPacketType.WhatsYourID_Ack:
                    await HandleWhatsYourID_Ack(session, header);
                    break;
                case PanelPacketType.WhatsYourTableVersions_Ack:
                    await HandleWhatsYourTableVersions_Ack(session, header);
                    break;
                case PanelPacketType.WhatsYourTime_Ack:
                    await HandleWhatsYourTime_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashActionCfgBundleTable_Nack:
                    await HandleUpdateFlashActionCfgBundleTable_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashActionCfgBundleTable_Ack:
                    await HandleUpdateFlashActionCfgBundleTable_Ack(session, header);
                    break;
                case PanelPacketType.LiveUpdateCommand_Ack:
                    await HandleLiveUpdateCommand_Ack(session, header);
                    break;
                case PanelPacketType.LiveUpdateCommand_Nack:
                    await HandleLiveUpdateCommand_Nack(session, header);
                    break;
                case PanelPacketType.UpdateFlashCardMappingTable_Ack:
                    await HandleUpdateCardMappingTable_Ack(session, header);
                    break;
                case PanelPacketType.UpdateFlashCardMappingTable_Nack:
                    await HandleUpdateCardMappingTable_Nack(session, header);
                    break;
                default:
                    // A packet type with no case throws, so its packet gets neither handling nor a
                    // reply decision.
                    throw new NoHandlerForCommandException(header.PacketType, session.GlobalIdentifier);
            }
            // The reply decision depends only on the packet type, not on what the handler did or
            // whether it already sent something.
            return PanelPacketTypeHelpers.RequiresResponse(header.PacketType);
        }

        /// <summary>
        /// Acknowledgement with no action. The response was already reported to the session in
        /// HandleCommand, and whether a reply goes back comes from RequiresResponse alone. The
        /// other empty handlers in this class behave the same way.
        /// </summary>
        private async Task HandleGeneralCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }


        /// <summary>
        /// First packet of a connection. The checks run in a fixed order: tenant enabled and
        /// activated, panel not already logged in, OEM partner, registered in the tenant,
        /// installed, and panel id matching the database. Each failure sends a refusal and returns.
        /// Only full success stores the MAC on the session, and HandleLogin depends on that MAC.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.Prelogin)]
        private async Task HandlePreLogin(IGen1PanelSession session, IPanelHeader header)
        {
            var preLoginCommand = PreLoginPanelCommand.PopulateFieldsFromData(header.Content);

            // Only firmware dated 2016 or later is trusted to report the new format. Older
            // firmware leaves session.IsNewFormat as it was, and that flag decides below whether a
            // refusal is a PreLoginNotAcknowledged or a ForcedLogout.
            if(preLoginCommand.FirmwareVersion.FirmwareDate.Year >= 2016)
                session.IsNewFormat = preLoginCommand.IsNewFormat;

            _log.LogDebug("Panel {0} requested PreLogin", preLoginCommand.MacAddress);

            // The model identifier is looked up only so refused panels can be tracked with it. It
            // stays null when no model matches the reported device type.
            string panelModel = null;
            var model = await _panelModelManager.FindPanelModel(preLoginCommand.FirmwareVersion.TypeOfDevice);
            if (model != null)
                panelModel = model.Identifier;

            // The tenant is resolved from the MAC alone. A missing, disabled or not-activated
            // tenant is refused before anything is written to the session.
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(preLoginCommand.MacAddress);
            if (tenant == null || !tenant.Enabled || !tenant.Activated)
            {
                _log.LogWarning("Panel {0} failed Prelogin. Tenant {1} is disabled or does not exist.", preLoginCommand.MacAddress, tenant != null ? tenant.Name : "unknown");

                // New-format sessions are refused with a prelogin nack and older ones with a
                // forced logout; both carry failure reason 1. The same pair of replies is used for
                // the later refusals except the uninstalled one.
                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, timeToReconnect: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, 1));

                // The panel is tracked after the refusal so it can be listed as unknown along with
                // its model.
                _unknownPanelTracker.Track(preLoginCommand, panelModel);

                return;
            }

            // The tenant id is set before the remaining checks because every later lookup, and the
            // firmware unlock check, is scoped by it.
            session.TenantId = tenant.Id;

            // A second prelogin for a MAC that is still logged in ends the old connection and
            // refuses this one, so the panel has to start over.
            if (await _stateManager.IsLoggedIn(preLoginCommand.MacAddress))
            {
                _log.LogWarning("Panel {0} failed Prelogin. Panel already logged in", preLoginCommand.MacAddress);

                try
                {
                    // The MAC is set just long enough for RemoveConnection to identify the
                    // existing connection, then cleared. Because HandleLogin needs the MAC, a
                    // Login on this session afterwards gets a ForcedLogout.
                    session.MacAddress = preLoginCommand.MacAddress;
                    await _stateManager.RemoveConnection(session, PanelDisconnectionReason.NewConnectionOpenedFromPanel);
                    session.MacAddress = null;
                }
                catch (Exception e)
                {
                    // A failed removal is only logged; this session is refused either way.
                    _log.LogError("Panel {0} remove connection failed: {1}", preLoginCommand.MacAddress, e.Message);
                }

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, timeToReconnect: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, 1));

                return;
            }

            // Only new-format panels have their OEM partner compared with this system's, and the
            // comparison is skipped while a firmware update unlock is active for the tenant. A
            // mismatch is tracked as unknown and refused.
            if (preLoginCommand.IsNewFormat && preLoginCommand.OEMPartner != _vendorFeature.OEMPartner && !_firmwareUpdateUnlock.IsActive(session.TenantId))
            {
                _log.LogInformation("Panel {0} has an invalid OEM Type and is not supported on this system. {1}, {2}", preLoginCommand.MacAddress, preLoginCommand.OEMPartner, _vendorFeature.OEMPartner);

                _unknownPanelTracker.Track(preLoginCommand, panelModel);

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, timeToReconnect: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, 1));

                return;
            }

            // Looks up the panel by MAC within the tenant resolved above; a MAC registered under
            // another tenant does not match.
            HardwarePanel panelFromDb = await _dataManager.FindPanelByMac(session.TenantId, preLoginCommand.MacAddress, true);
            if (panelFromDb == null)
            {
                _log.LogWarning("Panel {0} failed Prelogin. Panel is not registered", preLoginCommand.MacAddress);

                if (session.IsNewFormat)
                    await session.Send(new PreLoginNotAcknowledgedCommand(header.PanelId, timeToReconnect: 1));
                else
                    await session.Send(new ForcedLogoutCommand(header.PanelId, 1));

                // An unregistered panel is tracked, and the tenant's current unknown-panel count
                // is pushed in realtime so it can be shown right away.
                _unknownPanelTracker.Track(preLoginCommand, panelModel);

                var uknownCount = _unknownPanelTracker.GetPanels(session.TenantId).Count;

                await _realtimeReporter.UnknownPanelConnected(session.TenantId, uknownCount);

                if (_multiTenantConfigurationManager.MultiTenantMode && session.TenantId == Guid.Empty)
                {
                    // Failsafe, don't go past this point is the TenantId is incorrect
                    return;
                }

                return;
            }

            // An uninstalled panel is always refused with a prelogin nack carrying its own failure
            // reason, whatever the format. The realtime notice goes out only when the panel record
            // has UninstalledNotify set.
            if (!panelFromDb.Installed)
            {
                _log.LogInformation("Panel {0} Prelogin failed due to panel being marked as not installed", preLoginCommand.MacAddress);

                if (panelFromDb.UninstalledNotify)
                {
                    await _realtimeReporter.UninstalledPanelConnected(
                        session.TenantId,
                        panelFromDb.CustomerId,
                        panelFromDb.PartitionId,
                        panelFromDb.Id);
                }

                await session.Send(new PreLoginNotAcknowledgedCommand(session.PanelId, timeToReconnect: 0x1e));

                return;
            }

            // A panel that announces an id other than its database id is not admitted. The nack
            // carries the database id in correctPanelId; for example, header id 3 against database
            // id 7 sends a nack with correctPanelId 7.
            if (header.PanelId != panelFromDb.Id)
            {
                _log.LogInformation("Panel {0} Prelogin failed due to invalid panel id, fixing now.", preLoginCommand.MacAddress);
                await session.Send(new PreLoginNotAcknowledgedCommand(session.PanelId, newId: panelFromDb.Id));
                return;
            }

            _log.LogInformation("Panel {0} Prelogin success", preLoginCommand.MacAddress);
            // Setting the MAC marks this session as ready for Login. HandleLogin refuses any
            // session that does not have it.
            session.MacAddress = preLoginCommand.MacAddress;
            session.PanelId = header.PanelId;
            // The IP reported inside the packet is kept when present. HandleLogin uses it as a
            // fallback when the session has no accepted socket.
            if (preLoginCommand.PanelActualIP != null)
                session.IpAddress = preLoginCommand.PanelActualIP.ToString();
            await session.Send(new PreLoginAcknowledgeCommand(session.PanelId));
        }

        /// <summary>
        /// Heartbeat. A session stays valid only while it is active, has a MAC and is still found
        /// by the state manager; otherwise it is marked invalid and gets no reply. A valid
        /// heartbeat is answered, and the panel clock is re-sent when the session asks for a time
        /// sync.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.IsServerThere)]
        private async Task HandleIsServerThere(IGen1PanelSession session, IPanelHeader header)
        {
            // The state manager lookup confirms that this connection is still the one registered
            // for its tenant and MAC.
            var stateSession = await _stateManager.FindPanel<IPanelSession>(session.TenantId, session.MacAddress);
            if (!session.Active || stateSession == null || String.IsNullOrEmpty(session.MacAddress))
            {
                _log.LogWarning("Panel {0} has invalid state, disconnecting.", header.PanelId);
                session.MarkSessionAsInvalid();
                return;
            }

            var command = new AreYouStillThereAcknowledgeCommand(session.PanelId);

            // The heartbeat reply goes out before the time sync, so the panel gets its answer even
            // if the database lookup below throws.
            await session.Send(command, true);

            // KeepAliveCount counts heartbeats since the last time push: it is reset to 0 after
            // the time is sent and incremented otherwise. If a sync is due but the panel record is
            // missing, the count is left unchanged.
            if (session.ShouldSyncTime)
            {
                var panelFromDb = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress, true);
                if (panelFromDb != null)
                {
                    // The time is sent as the provider's UTC time together with the site's time
                    // zone, which is found by its standard name.
                    await session.Send(new HeresYourNewTimeCommand(session.PanelId, _timeProvider.UtcNow(), SystemTimeZoneHelper.FindTimeZoneByStandardName(panelFromDb.Site.TimeZone)));
                    session.KeepAliveCount = 0;
                }
            }
            else
            {
                session.KeepAliveCount++;
            }
        }

        /// <summary>
        /// Time pushes from heartbeats, login and panel config acks need no follow-up once the
        /// panel acknowledges them.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.HeresYourNewTime_Ack)]
        private async Task HandleHeresYourNewTimeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.HeresYourNewID_Ack)]
        private async Task HandleHeresYourNewIDAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.GeneralCommand_Nack)]
        private async Task HandleGeneralCommand_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.AperioCommand_Ack)]
        private async Task HandleAperioCommandAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.BusyNow_Ack)]
        private async Task HandleBusyNowAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangeEventReportMode_Ack)]
        private async Task HandleChangeEventModeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ForcedFlash2EventErase_Ack)]
        private async Task HandleForcedFlash2EventEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Only a ReadNumberOfUsers reply updates the temporary-user information, passing the user
        /// count and the empty-slot count cast to int. Every other command type is accepted without
        /// effect.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.UserControlCommand_Ack)]
        private async Task HandleUserControlCommandAck(IGen1PanelSession session, IPanelHeader header)
        {
            var packet = UserControlCommandAck.PopulateFieldsFromData(header.Content);

            if (packet.CommandType == UserControlCommandType.SendTempUserInfo)
                _tempUserManager.UpdateTempUserInfo(session, (int)packet.NumOfUsers, (int)packet.NumOfEmptyUserSpace);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UserControlCommand_Nack)]
        private async Task HandleUserControlCommandNack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ForcedFlashBankErase_Ack)]
        private async Task HandleForcedFlashBankEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ForcedFlashChipErase_Ack)]
        private async Task HandleForcedFlashChipEraseAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideRelay2_Ack)]
        private async Task HandleOverrideRelay2Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Go_Fire_Alarm_Mode_Ack)]
        private async Task HandleGo_Fire_Alarm_ModeAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.HeresYourNewDoorSecurityLevels_Ack)]
        private async Task HandleHeresYourNewDoorSecurityLevelsAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// After the panel confirms new table versions, temporary users are cleared first and then
        /// the status timer is forced to refresh, so status reflects the new tables.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.HeresYourNewTableVersions_Ack)]
        private async Task HandleHeresYourNewTableVersionsAck(IGen1PanelSession session, IPanelHeader header)
        {
            await _tempUserManager.ClearTemporaryUsers(session);
            await session.StatusTimer.ForceRefresh();
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.IsPanelThere_Ack)]
        private async Task HandleIsPanelThereAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.IsPanelThere_Ack_WithInfo)]
        private async Task HandleIsPanelThereAckWithInfo(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Completes a connection that passed prelogin; without a MAC on the session the panel is
        /// forced out. Otherwise the login packet fills the session's firmware, format, encryption
        /// and MRAM fields, and the panel, site and model must exist. The session then joins the
        /// state manager, and only after that are triggers, notifications, realtime reports and the
        /// login acknowledgement with time sent. It ends with either an automatic PRS firmware
        /// update or status setup plus bootloader, temporary-user and table checks.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.Login)]
        private async Task HandleLogin(IGen1PanelSession session, IPanelHeader header)
        {
            if (!String.IsNullOrEmpty(session.MacAddress))
            {
                // Parsed using the format flag set during prelogin; the flag is then replaced by
                // the format the login packet reports.
                var command = LoginPanelCommand.PopulateFieldsFromData(header.Content, session.IsNewFormat);
                session.Version = command.FirmwareVersion;

                session.IsNewFormat = command.NewFormat;

                session.IsEncypted = command.AesMode != AESMode.Disabled;

                session.MRamInstalled = command.BitField.HasFlag(LoginBitField.MRamExists);

                // If no panel record matches, nothing is sent and the session never joins the
                // state manager, so HandleCommand refuses its next non-login packet.
                var panel = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress, true, false, true);
                if (panel != null)
                {
                    // An encrypted login from a panel with no stored AES key throws
                    // DecryptionFailedException out of HandleCommand instead of logging in.
                    if (command.AesMode != AESMode.Disabled && String.IsNullOrEmpty(panel.AesKey)) throw new DecryptionFailedException();
                    var site = await _dataManager.FindSite(session.TenantId, panel.SiteId);
                    // The session keeps the site's time zone; HandleUpdateFlashPanelCfgTable_Ack
                    // later compares the site against it.
                    session.TimeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                    session.CustomerId = panel.CustomerId;
                    session.SiteId = panel.SiteId;
                    session.PartitionId = panel.PartitionId;

                    var model = await _panelModelManager.FindPanelModel(panel.PanelModel);
                    // A panel whose stored model is not known is forced out before it is added to
                    // the state manager.
                    if (model == null)
                    {
                        _log.LogError($"Panel Model '{panel.PanelModel}' is not valid, disconnecting panel.");
                        await session.Send(new ForcedLogoutCommand(session.PanelId));
                        return;
                    }
                    else
                    {
                        session.PanelModel = model.Identifier;
                        session.FirmwareDeviceType = model.FirmwareDeviceType;
                    }
                    session.EncryptionKey = panel.AesKey.ToByteArray();

                    session.RunningMode = panel.RunningMode;

                    // PRS panels get their own hex firmware update manager built through the
                    // service provider, with this session as a constructor argument. The automatic
                    // update below and HandleLiveUpdateCommand_Ack both use it.
                    if (session.Is().PRS())
                        session.FirmwareUpdateManager = ActivatorUtilities.CreateInstance<PRSHexUpdateManager>(_serviceProvider, new object[] { session });

                    // The APB door lookup runs only for sessions that support APB; for other
                    // sessions DoorsSupportAPB is not touched here.
                    if (session.SupportsAPB())
                        session.DoorsSupportAPB = await _dataManager.HasDoorsSupportingAPB(session.TenantId, (int)session.PanelId);

                    // Adding the session to the state manager is what HandleCommand's login check
                    // reads. Nothing is announced, and no acknowledgement is sent, unless this
                    // succeeds.
                    var loggedIn = await _stateManager.AddConnection(session);

                    if (!loggedIn)
                    {
                        _log.LogError($"Failed to add panel {session.MacAddress} to state manager. Disconnecting panel");
                        await session.Send(new ForcedLogoutCommand(session.PanelId));
                        return;
                    }

                    // The minimum firmware for the model's device type; the same comparison result
                    // is passed to the realtime report, the firmware notifier and the connection
                    // info update.
                    var firmwareMinVersion = Gen1.Abstract.SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(model.FirmwareDeviceType);

                    // Fires the linking triggers configured for a panel login, with no user
                    // involved.
                    await _linkingManager.TriggerPanel(session.TenantId, null, session, site, panel, PanelTriggers.Connected);

                    // The logged-in notification is built from the site and panel records and
                    // finalized before it is sent.
                    var notification = _notificationFactory.CommServerNotifications.CreatePanelLoggedInNotification(site, panel).Finalize();
                    await _notificationManager.SendNotifications(session, panel, notification);

                    await _realtimeReporter.PanelConnected(session, command.FirmwareOlderThanCommServer(firmwareMinVersion));

                    // The login acknowledgement carries the current UTC time and the site's time
                    // zone, so the panel clock is set as part of login.
                    await session.Send(
                        new LoginAcknowledgeWithNewTimeCommand(
                            session.PanelId,
                            _timeProvider.UtcNow(),
                            SystemTimeZoneHelper.FindTimeZoneByStandardName(panel.Site.TimeZone)));

                    await _firmwareUpdateNotifier.Connected(session, command.FirmwareOlderThanCommServer(firmwareMinVersion));

                    // Read before UpdatePanelConnectionInfo, which is given the firmware version
                    // just reported, so the comparison below uses the version recorded before this
                    // login.
                    var lastKnownFirmwareVersion = panel.LastFirmwareVersion;

                    await _dataManager.UpdatePanelConnectionInfo(
                            session,
                            (int)session.PanelId,
                            _timeProvider.UtcNow(),
                            command.FirmwareVersion,
                            command.FirmwareOlderThanCommServer(firmwareMinVersion),
                            session.IpAddress);

                    var clientIp = session.ReceiveArgs.AcceptSocket == null
                        ? session.IpAddress : session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split(':').First();

                    _panelTypeTracker.ClearValue(clientIp, session.PanelId);

                    _panelUpdateManager.PanelLoggedIn(session);

                    // An outdated PRS panel with automatic updates enabled goes straight into the
                    // firmware update, and the status setup, bootloader query and table checks are
                    // skipped on this connection.
                    if ((!session.FirmwareCurrent) && session.Is().PRS() && panel.AutoFirmwareUpdate)
                    {
                        await session.FirmwareUpdateManager.Start();
                    }
                    else
                    {
                        // Fetches or creates the panel's status entity for this tenant and panel
                        // id and hangs it on the session. Every status handler in this class adds
                        // children to session.Status, so they rely on this step having run.
                        session.Status = _statusTracker.GetOrAdd(session.TenantId, StatusEntityCategory.Panel, (int)session.PanelId, (id) => new PanelStatusEntity(session.TenantId, session.PanelId, session.MacAddress, model, session.PartitionId, session.SiteId, _timeProvider, _featureCache)) as PanelStatusEntity;
                        session.Status.Connection = ConnectionStatus.Online;
                        session.Status.ConnectionTime = DateTime.UtcNow;
                        session.Status.FirmwareVersion = session.FirmwareCurrent ? FirmwareVersionStatus.Latest : FirmwareVersionStatus.Outdated;
                        session.Status.FirmwareUpdate = FirmwareUpdateStatus.Inactive;
                        session.Status.FirmwareUpdatePercent = 0.00;
                        // Starts the session's periodic status timer with an interval argument of
                        // 30; the ack for new table versions forces an early refresh of the same
                        // timer.
                        session.StatusTimer.Start(30);
                        // The bootloader version reply is stored on the session by
                        // HandleWhatsYourBootloaderVersion_Ack.
                        await session.Send(new WhatsYourBootloaderCommand(session.PanelId));

                        // Temporary-user information is requested only from current firmware.
                        if (session.FirmwareCurrent)
                        {
                            await _tempUserManager.RequestTempUserInfo(session);
                        }

                        // Table handling follows the firmware history. The same version as last
                        // time asks the panel for its table versions, a different recorded version
                        // regenerates all tables, and no recorded version does neither.
                        if (lastKnownFirmwareVersion == session.Version.ToString())
                        {
                            await session.Send(new WhatsYourTableVersionsCommand(session.PanelId));
                        }
                        else if (lastKnownFirmwareVersion != null
                            && lastKnownFirmwareVersion != session.Version.ToString())
                        {
                            // A separate tenant context loads the panel with its site, skips
                            // soft-deleted rows and matches the MAC ignoring case. The context is
                            // disposed when this block ends.
                            using var workingDbContext = await _tenantDatabaseLocator.LocateDatabase(session.TenantId);
                            var dbPanel = await workingDbContext.Panels.Include(e => e.Site)
                                    .FilterSoftDeleted()
                                    .Where(a => a.PanelMacAddress.ToLower() == session.MacAddress.ToLower())
                                    .FirstOrDefaultAsync();
                            if (dbPanel != null)
                                await _byteTableDirector.GenerateTablesForPanel(session.TenantId, true, true, dbPanel);
                        }
                    }
                }
            }
            else
            {
                // A Login without a prior successful prelogin is answered with a forced logout.
                await session.Send(new ForcedLogoutCommand(session.PanelId));
            }
        }

        /// <summary>
        /// Only acknowledges the logout; the connection is not removed from the state manager here.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.Logout)]
        private async Task HandlePanelLogout(IGen1PanelSession session, IPanelHeader header)
        {
            await session.Send(new LogoutAcknowledgeCommand(session.PanelId));
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.NullPacket)]
        private async Task HandleNullPacket(IGen1PanelSession session, IPanelHeader header)
        {
            // Logged as a warning and otherwise ignored; the login check in HandleCommand has
            // already passed by this point.
            _log.LogWarning("Null Packet Received by panel {0}", session.MacAddress);
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.FennoLin_Ack)]
        private async Task HandleFennoLinAck(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideFloorTzMode_Ack)]
        private async Task HandleOverrideFloorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideDoorTzMode2_Ack)]
        private async Task HandleOverrideDoorTzMode2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideDoorTzMode_Ack)]
        private async Task HandleOverrideDoorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideDoorTzMode_Nack)]
        private async Task HandleOverrideDoorTzMode_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideLcd_Ack)]
        private async Task HandleOverrideLcd_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideLcd_Nack)]
        private async Task HandleOverrideLcd_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }
        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideOneDoorTzMode_Ack)]
        private async Task HandleOverrideOneDoorTzMode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideOneRelay_Ack)]
        private async Task HandleOverrideOneRelay_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.RelayCommand_Ack)]
        private async Task HandleRelayCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideRelay_Ack)]
        private async Task HandleOverrideRelay_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideRelay_Nack)]
        private async Task HandleOverrideRelay_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }
        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeDisplayStatus_Ack)]
        private async Task HandleSendMeDisplayStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeDoorTzModeOverrideStatus_Ack)]
        private async Task HandleSendMeDoorTzModeOverrideStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeFlashContents_Ack)]
        private async Task HandleSendMeFlashContents_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeFlashContents_Nack)]
        private async Task HandleSendMeFlashContents_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeRelayStatus_Ack)]
        private async Task HandleSendMeRelayStatus_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeTableValidation_Ack)]
        private async Task HandleSendMeTableValidation_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeUserTable_Ack)]
        private async Task HandleSendMeUserTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.SendMeUserTableInfo_Ack)]
        private async Task HandleSendMeUserTableInfo_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Stop_Fire_Alarm_Mode_Ack)]
        private async Task HandleStop_Fire_Alarm_Mode_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.TimeDate)]
        private async Task HandleTimeDate(IGen1PanelSession session, IPanelHeader header)
        {
            // Acknowledges the panel's time and date packet without reading or storing its
            // content.
            await session.Send(new TimeDateAcknowledgeCommand(session.PanelId));
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateBootLoader_Ack)]
        private async Task HandleUpdateBootLoader_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateBootLoader_Nack)]
        private async Task HandleUpdateBootLoader_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Firmware progress for PRS panels arrives in LiveUpdateCommand packets, handled in
        /// HandleLiveUpdateCommand_Ack, so this acknowledgement changes nothing.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFirmware_Ack)]
        private async Task HandleUpdateFirmware_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Table update acknowledgements and refusals carry no state change. In this class, table
        /// status is set only in HandleWhatsYourTableVersions_Ack and at login.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorCfgTable_Ack)]
        private async Task HandleUpdateFlashDoorCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashActionCfgBundleTable_Ack)]
        private async Task HandleUpdateFlashActionCfgBundleTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashActionCfgBundleTable_Nack)]
        private async Task HandleUpdateFlashActionCfgBundleTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorCfgTable_Nack)]
        private async Task HandleUpdateFlashDoorCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorHgTable_Ack)]
        private async Task HandleUpdateFlashDoorHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorHgTable_Nack)]
        private async Task HandleUpdateFlashDoorHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorHtzTable_Ack)]
        private async Task HandleUpdateFlashDoorHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorHtzTable_Nack)]
        private async Task HandleUpdateFlashDoorHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorOtzTable_Ack)]
        private async Task HandleUpdateFlashDoorOtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorOtzTable_Nack)]
        private async Task HandleUpdateFlashDoorOtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorTzTable_Ack)]
        private async Task HandleUpdateFlashDoorTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDoorTzTable_Nack)]
        private async Task HandleUpdateFlashDoorTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashIOCfgTable_Ack)]
        private async Task HandleUpdateFlashIOCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashInputTzTable_Ack)]
        private async Task HandleUpdateFlashInputTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashInputTzTable_Nack)]
        private async Task Handle_UpdateFlashInputTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashOutputTzTable_Ack)]
        private async Task HandleUpdateFlashOutputTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashOutputTzTable_Nack)]
        private async Task Handle_UpdateFlashOutputTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashIOCfgTable_Nack)]
        private async Task HandleUpdateFlashIOCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Runs when the panel confirms a new panel configuration table. A pending key in
        /// session.NewKey is written to the database only now and then cleared, so it is stored
        /// once and only after the panel has accepted the table.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashPanelCfgTable_Ack)]
        private async Task HandleUpdateFlashPanelCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            if (!string.IsNullOrEmpty(session.NewKey))
            {
                await _dataManager.UpdateAESKey(session.TenantId, (int)session.PanelId, session.NewKey);
                session.NewKey = null;
            }

            // In-case things were changed, quickly update TimeZone just in case it isn't updated permanently.
            if (session.PanelId != 0)
            {
                // The running mode is reloaded from the panel record. The time is re-sent only
                // when the site's time zone standard name differs from the session's; in that case
                // the session adopts the site zone and a HeresYourNewTime goes out with it.
                var panel = await _dataManager.FindPanel(session.TenantId, (int)session.PanelId);
                var site = await _dataManager.FindSite(session.TenantId, panel.SiteId, true);
                session.RunningMode = panel.RunningMode;

                if (site != null)
                {
                    var siteTz = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                    if (session.TimeZoneInfo.StandardName != siteTz.StandardName)
                    {
                        session.TimeZoneInfo = siteTz;
                        await session.Send(new HeresYourNewTimeCommand(session.PanelId, _timeProvider.UtcNow(), siteTz));
                    }
                }
            }
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashPanelCfgTable_Nack)]
        private async Task HandleUpdateFlashPanelCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashReaderCfgTable_Ack)]
        private async Task HandleUpdateFlashReaderCfgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashReaderCfgTable_Nack)]
        private async Task HandleUpdateFlashReaderCfgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserHgTable_Ack)]
        private async Task HandleUpdateFlashUserHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserHgTable_Nack)]
        private async Task HandleUpdateFlashUserHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Door input changes are accepted without updating status; door positions are taken from
        /// the door status and IO board input packets instead.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorInput)]
        private async Task HandleChangedDoorInput(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorInput2)]
        private async Task HandleChangedDoorInput2(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Reads two 16-bit flag words, at byte 4 and byte 8, and walks 16 outputs with a one-bit
        /// mask shifted left on each pass. Output i's timezone mode is On when bit i of the first
        /// word is set. For example, a first word of 0x0005 sets outputs 0 and 2 On and the other
        /// 14 Off. The content must hold at least 10 bytes.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedRelay)]
        private async Task HandleChangedRelay(IGen1PanelSession session, IPanelHeader header)
        {
            var onOffFlag = BitConverter.ToInt16(header.Content, 4);
            var portOnOffFlags = BitConverter.ToInt16(header.Content, 8);
            ushort mask = 0b0000000000000001;
            for (uint i = 0; i < 16; i++)
            {
                var on = (onOffFlag & mask) == mask ? OffOn.On : OffOn.Off;
                var portOn = (portOnOffFlags & mask) == mask ? OffOn.On : OffOn.Off;
                // Output entities are fetched or created under session.Status by index, so an
                // output seen for the first time is created here.
                var output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, (int)i, session.PanelModel) as OutputStatusEntity;
                output.TimeZone = on == OffOn.On ? OutputTimeZoneMode.On : OutputTimeZoneMode.Off;
                mask <<= 1;
            }
        }

        /// <summary>
        /// Reads five 16-bit flag words at offsets 0, 4, 8, 12 and 16, then walks 16 outputs with a
        /// shifting mask. Only outputs whose enable bit is set are touched, and their Override flag
        /// follows the override-enable word. For example, enable 0x0003 with override-enable 0x0002
        /// gives output 0 Override false and output 1 Override true. The content must hold at least
        /// 18 bytes.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedRelayOtherInfo)]
        private async Task HandleChangedRelayOtherInfo(IGen1PanelSession session, IPanelHeader header)
        {
            var enableFlag = BitConverter.ToInt16(header.Content, 0);
            var invertedFlag = BitConverter.ToInt16(header.Content, 4);
            var overrideEnableFlag = BitConverter.ToInt16(header.Content, 8);
            var overrideOnOffFlag = BitConverter.ToInt16(header.Content, 12);
            var overrideInvertedFlag = BitConverter.ToInt16(header.Content, 16);
            ushort mask = 0b0000000000000001;
            for (uint i = 0; i < 16; i++)
            {
                var enabled = (enableFlag & mask) == mask ? 1 : 0;
                if (enabled > 0)
                {
                    var inverted = (invertedFlag & mask) == mask ? 1 : 0;
                    var overrideEnabled = (overrideEnableFlag & mask) == mask ? OffOn.On : OffOn.Off;
                    var overrideOnOff = (overrideOnOffFlag & mask) == mask ? OffOn.On : OffOn.Off;
                    var overrideInverted = (overrideInvertedFlag & mask) == mask ? OffOn.On : OffOn.Off;
                    var output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, (int)i, session.PanelModel) as OutputStatusEntity;
                    output.Override = overrideEnabled == OffOn.On;
                }
                mask <<= 1;
            }
        }

        /// <summary>
        /// Each reported relay state sets its door's lock from the strike flag and its auto-opener
        /// from the opener flag. PRS IO panels file these doors as unmanaged and all other panels
        /// as managed, which selects a different door entity for the same index.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorRelay)]
        private async Task HandleChangedDoorRelayStatus(IGen1PanelSession session, IPanelHeader header)
        {
            ChangedDoorRelayCommand doorRelayCommand = ChangedDoorRelayCommand.PopulateFieldsFromData(header.Content);
            foreach (var relayState in doorRelayCommand.RelayStates)
            {
                var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)relayState.DoorIndex, session.Is().PRSIO() ? DoorEntityType.Unmanaged.ToString() : DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                door.Lock = relayState.Strike ? DoorLockState.Unlocked : DoorLockState.Locked;
                door.AutoOpener = relayState.Opener ? OutputStatus.Active : OutputStatus.Inactive;
            }
            // The debug line lists every door's strike and opener flags in a single entry.
            _log.LogDebug("Door Relay Status changed: {0}", String.Join(", ", doorRelayCommand.RelayStates.Select(e => $"Door {e.DoorIndex} Strike: {e.Strike} Opener: {e.Opener}")));
        }

        /// <summary>
        /// Reads one status byte per input, starting right after the type byte, so entry x comes
        /// from content byte x + 1 and maps to input index x + startIndex. For example, startIndex
        /// 32 and x 5 read byte 6 for input 37. Bytes of 255 are skipped and leave that input as it
        /// was. An input tied to a monitored door at that panel index also sets the door's
        /// position.
        /// </summary>
        private async Task SendFormattedInputStatus(IGen1PanelSession session, IPanelHeader header, IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            for (int x = 0; x < numOfEntries; x++)
            {
                var inputIndex = x + startIndex;
                var rawStatus = header.Content[x + 1];
                if (rawStatus == 255)
                    continue;

                var status = (InputStatus)rawStatus;
                var monitoredDoor = monitoredDoors.Where(e => e.PanelIndex == inputIndex).FirstOrDefault();
                if (monitoredDoor != null)
                {
                    // Active, Normal, Cut and Shorted map to open, closed, cut and shorted door
                    // positions; any other status becomes DoorClosedAndLocked.
                    var position = status switch
                    {
                        InputStatus.On => DoorStatus.Open,
                        InputStatus.Off => DoorStatus.Closed,
                        InputStatus.NotConnected => DoorStatus.NotConnected,
                        InputStatus.Short => DoorStatus.Short,
                        _ => DoorStatus.Unknown
                    };
                    // Monitored doors are keyed by their own id plus 64, not by input index. For
                    // example, monitored door id 5 becomes door entity 69.
                    var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, monitoredDoor.Id + 64, DoorEntityType.Monitored.ToString()) as DoorStatusEntity;
                    door.Position = position;
                    var input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, inputIndex, session.PanelModel) as InputStatusEntity;
                    input.Status = status;
                }
                else
                {
                    // On the two PRS Door Master models, inputs not tied to a monitored door are
                    // shifted up by 64, so entry 0 lands on input 64. Inputs tied to a monitored
                    // door are not shifted.
                    if (session.PanelModel == "PRS-Door-Master" || session.PanelModel == "PRS-Door-Master-OSDP")
                        inputIndex += 64;
                    var input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, inputIndex, session.PanelModel) as InputStatusEntity;
                    input.Status = status;
                }
            }
        }

        /// <summary>
        /// Builds a BitArray from the numOfEntries / 8 bytes after the type byte; bit i is bit i %
        /// 8 of byte i / 8, counting from the lowest bit. Bits startIndex to numOfEntries - 1 are
        /// copied to the inputs' Override flags. For example, 96 entries from index 64 read 12
        /// bytes and set inputs 64 to 95. Content shorter than that gives a shorter BitArray, and
        /// the indexer throws.
        /// </summary>
        private async Task SendFormattedInputOverride(IGen1PanelSession session, IPanelHeader header, IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            BitArray inputOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            for (int i = startIndex; i < numOfEntries; i++)
            {
                var input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, i, session.PanelModel) as InputStatusEntity;
                input.Override = inputOverrideEnableBits[i];
            }
        }

        /// <summary>
        /// Uses the same bit layout as the override reader, but each bit sets the input's timezone
        /// mode to Enabled or Disabled.
        /// </summary>
        private async Task SendFormattedInputMode(IGen1PanelSession session, IPanelHeader header, IEnumerable<MonitoredDoorWithPanelConfig> monitoredDoors, int numOfEntries, int startIndex)
        {
            BitArray inputEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            for (int i = startIndex; i < numOfEntries; i++)
            {
                var input = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, i, session.PanelModel) as InputStatusEntity;
                input.TimeZone = inputEnableBits[i] ? InputTimeZoneMode.Allowed : InputTimeZoneMode.NotAllowed;
            }
        }

        /// <summary>
        /// The first content byte picks the sub-type, and empty content is ignored. Monitored doors
        /// for the panel are loaded once per packet and passed to whichever reader the sub-type
        /// selects. Sub-types without a case, such as the other-info ones, are ignored after that
        /// lookup.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedIOBoardInput)]
        private async Task HandleChangedIOBoardInputStatus(IGen1PanelSession session, IPanelHeader header)
        {
            if (header.Content.Length == 0)
                return;

            var statusType = (ChangedBoardInputPacketType)header.Content[0];

            _log.LogDebug("Recieved Status Packet of Type {0} With {1} bytes", statusType, header.Content.Length - 1);

            var monitoredDoors = await _dataManager.FindMonitoredDoorsForPanel(session.TenantId, session.PanelId);
            switch (statusType)
            {
                // Status for inputs 0 to 63 comes in two 32-entry halves and is applied only on
                // panels that are not door panels.
                case ChangedBoardInputPacketType.InputStatus0To31:
                    if (session.IsNot().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 0);
                    break;
                case ChangedBoardInputPacketType.InputStatus32To63:
                    if (session.IsNot().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 32);
                    break;
                // The EDM block is applied only on PRS door panels and is read as entries 0 to 31.
                // The Door Master models then shift unmonitored inputs by 64.
                case ChangedBoardInputPacketType.InputStatus64To95EDM:
                    if (session.Is().PRS() && session.Is().Door())
                        await SendFormattedInputStatus(session, header, monitoredDoors, 32, 0);
                    break;
                // The TDM and FDM blocks apply to every panel type, as 8 and 16 entries starting
                // at index 0.
                case ChangedBoardInputPacketType.InputStatus64To71TDM:
                    await SendFormattedInputStatus(session, header, monitoredDoors, 8, 0);
                    break;
                case ChangedBoardInputPacketType.InputStatus64To79FDM:
                    await SendFormattedInputStatus(session, header, monitoredDoors, 16, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode0To63:
                    await SendFormattedInputMode(session, header, monitoredDoors, 64, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode64To95EDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 32, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode64To71TDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 8, 0);
                    break;
                case ChangedBoardInputPacketType.InputMode64To79FDM:
                    await SendFormattedInputMode(session, header, monitoredDoors, 16, 0);
                    break;
                // The combined 0 to 95 mode block reads bits 64 to 95 of a 96-bit field on PRS
                // door panels, and bits 0 to 63 on every other panel.
                case ChangedBoardInputPacketType.InputMode0To95:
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
                // The combined override block is split the same way: bits 64 to 95 on PRS door
                // panels, and bits 0 to 63 elsewhere.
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

        /// <summary>
        /// Values of the sub-type byte in IO board input packets. Statuses are 0 to 4; the other
        /// groups are numbered in tens, with the ones digit naming mode (0), other info (1) or
        /// override applied (2). Only the values handled in HandleChangedIOBoardInputStatus have
        /// any effect.
        /// </summary>
        internal enum ChangedBoardInputPacketType
        {
            InputStatus0To31 = 0,
            InputStatus32To63 = 1,
            InputStatus64To95EDM = 2,
            InputStatus64To71TDM = 3,
            InputStatus64To79FDM = 4,
            InputMode0To63 = 10,
            InputOtherInfo0To63 = 11,
            InputOverrideApplied0To63 = 12,
            InputMode64To95EDM = 20,
            InputOtherInfo64To95EDM = 21,
            InputOverrideApplied64To95EDM = 22,
            InputMode64To71TDM = 30,
            InputOtherInfo64To71TDM = 31,
            InputOverrideApplied64To71TDM = 32,
            InputMode64To79FDM = 40,
            InputOtherInfo64To79FDM = 41,
            InputOverrideApplied64To79FDM = 42,
            InputMode0To95 = 50,
            InputOtherInfo0To95 = 51,
            InputOverrideApplied0To95 = 52
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.OverrideInputTzMode2_Ack)]
        private async Task HandleOverrideInputTzMode2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Reads numOfEntries / 8 bytes after the type byte as a BitArray and sets each output's
        /// timezone mode to On or Off. A 96-entry block starts at output 64 on door panels, and IO
        /// panels stop at 64 outputs. For example, a 96-entry block on a door panel updates outputs
        /// 64 to 95, and on a non-door IO panel outputs 0 to 63.
        /// </summary>
        private async Task SendFormattedRelayOnOffStatus(IGen1PanelSession session, IPanelHeader header, int numOfEntries)
        {
            BitArray relayOnOffBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            // Bump by 64 to prevent the indexes from colliding with the other powersupply outputs.
            var startIndex = 0;
            if (numOfEntries == 32 || numOfEntries == 64)
                startIndex = 0;
            else if (numOfEntries == 96)
                startIndex = session.Is().Door() ? 64 : 0;

            // Capping at 64 means an IO panel never reads bits beyond 63, even from a 96-entry
            // block.
            if (session.Is().IO() && numOfEntries > 64)
                numOfEntries = 64;

            for (int outputIndex = startIndex; outputIndex < numOfEntries; outputIndex++)
            {
                var output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, outputIndex, session.PanelModel) as OutputStatusEntity;
                output.TimeZone = relayOnOffBits[outputIndex] ? OutputTimeZoneMode.On : OutputTimeZoneMode.Off;
            }
        }

        /// <summary>
        /// Three blocks of numOfEntries / 8 bytes follow the type byte: override enable, override
        /// on/off and override allowed. For example, 64 entries use bytes 1 to 8, 9 to 16 and 17 to
        /// 24. Every output in range gets its Override flag set, but its timezone mode changes only
        /// while the override is enabled, following the on/off bit. The start index and IO cap work
        /// as in the on/off reader.
        /// </summary>
        private async Task SendFormattedRelayOverrideStatus(IGen1PanelSession session, IPanelHeader header, int numOfEntries)
        {
            BitArray relayOverrideEnableBits = new BitArray(header.Content.Skip(1).Take(numOfEntries / 8).ToArray());
            BitArray relayOverrideOnOffBits = new BitArray(header.Content.Skip(1 + numOfEntries / 8).Take(numOfEntries / 8).ToArray());
            BitArray relayOverrideAllowedBits = new BitArray(header.Content.Skip(1 + (numOfEntries / 8 * 2)).Take(numOfEntries / 8).ToArray());
            // Bump by 64 to prevent the indexes from colliding with the other powersupply outputs.

            var startIndex = 0;
            if (numOfEntries == 32 || numOfEntries == 64)
                startIndex = 0;
            else if (numOfEntries == 96)
                startIndex = session.Is().Door() ? 64 : 0;

            if (session.Is().IO() && numOfEntries > 64)
                numOfEntries = 64;

            for (int outputIndex = startIndex; outputIndex < numOfEntries; outputIndex++)
            {
                var output = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Output, outputIndex, session.PanelModel) as OutputStatusEntity;
                output.Override = relayOverrideEnableBits[outputIndex];
                if (relayOverrideEnableBits[outputIndex])
                {
                    output.TimeZone = relayOverrideOnOffBits[outputIndex] ? OutputTimeZoneMode.On : OutputTimeZoneMode.Off;
                }
            }
        }

        /// <summary>
        /// The first content byte selects block size and kind. 0 and 50 mean 96 on/off bits, and 2
        /// and 52 mean 96 override bits. 10, 20 and 30 are the 64, 32 and 8 on/off versions, and
        /// 12, 22 and 32 the matching override versions. Empty content and any other selector value
        /// do nothing.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedIOBoardRelay)]
        private async Task HandleChangedIOBoardRelayStatus(IGen1PanelSession session, IPanelHeader header)
        {
            if (header.Content.Length == 0)
                return;

            var indexByte = header.Content[0];
            switch (indexByte)
            {
                case 0:
                case 50:
                    //process 96 relays on / off status
                    await SendFormattedRelayOnOffStatus(session, header, 96);
                    break;
                case 10:
                    //process 64 relays on / off status
                    await SendFormattedRelayOnOffStatus(session, header, 64);
                    break;
                case 20:
                    //process 32 relays on / off status
                    await SendFormattedRelayOnOffStatus(session, header, 32);
                    break;
                case 30:
                    //process 8 relays on / off status
                    await SendFormattedRelayOnOffStatus(session, header, 8);
                    break;
                case 2:
                case 52:
                    //process 96 relays override status
                    await SendFormattedRelayOverrideStatus(session, header, 96);
                    break;
                case 12:

                    //process 64 relays override status
                    await SendFormattedRelayOverrideStatus(session, header, 64);
                    break;
                case 22:

                    //process 32 relays override status
                    await SendFormattedRelayOverrideStatus(session, header, 32);
                    break;
                case 32:

                    //process 8 relays override status
                    await SendFormattedRelayOverrideStatus(session, header, 8);
                    break;
            }
        }

        /// <summary>
        /// Layout: byte 0 is the elevator index, byte 1 the first relay index, byte 2 the last
        /// relay index, then one mode byte per relay. The elevator is found by the first relay
        /// index, and the packet is dropped when there is none or the content is under 3 bytes.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedFloorTzModeStatus)]
        private async Task HandleChangedFloorTzModeStatusStatus(IGen1PanelSession session, IPanelHeader header)
        {
            if (header.Content.Length < 3)
                return;

            var elevatorIndex = header.Content[0];
            var startRelayIndex = header.Content[1];
            var endRelayIndex = header.Content[2];
            var elevator = await _dataManager.FindElevator(session.TenantId, (int)session.PanelId, startRelayIndex);
            if (elevator == null) return;

            var elevatorStatus = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Elevator, elevator.Id, session.PanelModel);
            int c = 0;
            // The loop stops at the last relay index or at the end of the content, whichever comes
            // first, so a short packet updates only the floors it carries.
            for (uint i = startRelayIndex; i <= endRelayIndex && 3 + c < header.Content.Length; i++)
            {
                // Bytes of 200 or more are skipped but still advance c, so later bytes keep their
                // relay position. Below 200, 32 is subtracted for OverrideOn and then 16 for
                // OverrideAutoResume, which wins when both apply. For example, 35 gives mode 3
                // with OverrideOn, 18 gives mode 2 with OverrideAutoResume, 49 gives mode 1 with
                // OverrideAutoResume, and 5 gives mode 5 with OverrideOff.
                if (header.Content[3 + c] < 200)
                {
                    int mode = header.Content[3 + c];
                    var overrideStatus = FloorStatus.OverrideOff;
                    if (mode - 32 >= 0)
                    {
                        mode -= 32;
                        overrideStatus = FloorStatus.OverrideOn;
                    }
                    if (mode - 16 >= 0)
                    {
                        mode -= 16;
                        overrideStatus = FloorStatus.OverrideAutoResume;
                    }
                    // Floors are children of the elevator's status entity, keyed by relay index
                    // rather than by a floor record id.
                    var floor = elevatorStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, (int)i, session.PanelModel) as FloorStatusEntity;

                    floor.TimeZone = (FloorTimeZoneMode)mode;
                    floor.Override = overrideStatus;

                }
                c++;
            }
        }

        /// <summary>
        /// Runs only for sessions whose firmware is current. New-format sessions need an update
        /// when any table the panel reports is older than the server's latest version of it; tables
        /// the panel does not report are ignored. Old-format sessions compare the single version
        /// number instead and need no update when the server has no table info. For example, a
        /// server user table at 12 with the panel reporting 11 causes the stored tables to be
        /// resent.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.WhatsYourTableVersions_Ack)]
        private async Task HandleWhatsYourTableVersions_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            if (session.FirmwareCurrent)
            {
                var command = WhatsYourTableVersionsCommand.PopulateFieldsFromData(session, header.Content);

                var currentTableInfo = await _byteTableDirector.GetLatestTableVersions(session.TenantId, session.PanelId);
                // The panel's reported versions are kept on the session whether or not an update
                // follows.
                session.TableVersions = command.TableVersions;

                bool updateNeeded = false;
                if (currentTableInfo != null)
                {
                    foreach (var entry in currentTableInfo.TableInfo)
                    {
                        uint ver;
                        if (command.TableVersions.TryGetValue(entry.Key, out ver))
                        {
                            if (ver < entry.Value.TableVersion)
                                updateNeeded = true;
                        }
                    }
                }

                // For old-format panels this replaces the per-table result entirely, so only the
                // overall version number counts.
                if (!session.IsNewFormat) updateNeeded = currentTableInfo != null && command.VersionNumber != currentTableInfo.VersionNumber;

                _log.LogDebug("Panel {MacAddress} reports table versions of {tableVersions}", session.MacAddress, String.Join(", ", command.TableVersions.Select(e => $"{e.Key}: {e.Value}")));
                // updateNeeded can be true only when currentTableInfo is non-null, so the log line
                // can read its version number. An update marks the table status Updating and sends
                // the stored tables. Otherwise the status is Latest and APB positions are sent, so
                // positions go out only when the panel's tables are current.
                if (updateNeeded)
                {
                    _log.LogInformation("Panel {0} connected and reported table versions of {1} which are out of date. Updating tables to version {2}", session.MacAddress, command.VersionNumber, currentTableInfo.VersionNumber);
                    session.Status.TableUpdate = TableUpdateStatus.Updating;
                    await _byteTableDirector.SendStoredTables(session.TenantId, false, session);
                }
                else
                {
                    session.Status.TableUpdate = TableUpdateStatus.Latest;
                    await _apbManager.SendPositionsToPanel(session);
                }
            }
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.WhatsYourID_Ack)]
        private async Task HandleWhatsYourID_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Panel time reply. Without a panel record the panel is forced out; otherwise the reported
        /// time and the site go to the event processor, and the notification it builds is finalized
        /// and sent.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.WhatsYourTime_Ack)]
        private async Task HandleWhatsYourTime_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            HardwarePanel panel = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress, true);
            if (panel == null)
            {
                HandleUnableToLocatePanel(session);
                return;
            }

            var site = await _dataManager.FindSite(session.TenantId, panel.SiteId);
            var command = WhatsYourTimePanelCommand.PopulateFieldsFromData(header.Content);
            var notification = await _eventProcessor.HandleCustomPanelTimeRequestedEvent(session, site, panel, command.PanelsTime);
            await _notificationManager.SendNotifications(session, panel, notification.Finalize());
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.WhatsYourDoorSecurityLevels_Ack)]
        private async Task HandleWhatsYourDoorSecurityLevels_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
            var command = WhatsYourDoorSecurityLevelsPanelCommand.PopulateFieldsFromData(header.Content);
        }

        /// <summary>
        /// A payload that fails to parse is logged as hex, and the bootloader version is set to
        /// DateTime.MinValue. The session therefore always ends up with a value, and the exception
        /// goes no further.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.WhatsYourBootloaderVersion_Ack)]
        private async Task HandleWhatsYourBootloaderVersion_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            try
            {
                var command = WhatsYourBootLoaderVersionPanelCommand.PopulateFieldsFromData(header.Content);
                session.BootloaderVersion = command.BootloaderVersion;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Panel {MacAddress} failed to parse bootloader: {header}", session.MacAddress, BitConverter.ToString(header.Content));
                session.BootloaderVersion = DateTime.MinValue;
            }
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserTzTable_Nack)]
        private async Task HandleUpdateFlashUserTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserTzTable_Ack)]
        private async Task HandleUpdateFlashUserTzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserTZPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserTable_Nack)]
        private async Task HandleUpdateFlashUserTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserTable_Ack)]
        private async Task HandleUpdateFlashUserTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserFloorTable_Nack)]
        private async Task HandleUpdateFlashUserFloorTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserFloorTable_Ack)]
        private async Task HandleUpdateFlashUserFloorTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashUserNamePanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserHtzTable_Nack)]
        private async Task HandleUpdateFlashUserHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashUserHtzTable_Ack)]
        private async Task HandleUpdateFlashUserHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var command = UpdateFlashTableUserHTZPanelCommand.PopulateFieldsFromData(header.Content);

            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Command1_Ack)]
        private async Task HandleCommand1_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Command1_Nack)]
        private async Task HandleCommand1_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Command2_Ack)]
        private async Task HandleCommand2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.Command2_Nack)]
        private async Task HandleCommand2_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        /// <summary>
        /// Decodes the error carried by the packet and logs it at error level with the MAC; no
        /// session or status state changes.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.Error2_Ack)]
        private async Task HandleError2_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var packet = ProtectorNet.Controllers.Gen1.CommServer.PanelCommands.Error2AckCommand.PopulateFieldsFromData(header.Content);
            _log.LogError("Received Error2_Ack from {MacAddress} due to {Error}", session.MacAddress, packet.Error);
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack)]
        private async Task HandleUpdateFlashDeviceCfgBundleTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack)]
        private async Task HandleUpdateFlashDeviceCfgBundleTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashFloorTzTable_Ack)]
        private async Task HandleUpdateFlashFloorTzTable_Ackk(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashFloorTzTable_Nack)]
        private async Task HandleUpdateFlashFloorTzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDeviceHgTable_Ack)]
        private async Task HandleUpdateFlashDeviceHgTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashDeviceHgTable_Nack)]
        private async Task HandleUpdateFlashDeviceHgTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashFloorHtzTable_Ack)]
        private async Task HandleUpdateFlashFloorHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashFloorHtzTable_Nack)]
        private async Task HandleUpdateFlashFloorHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashOutputHtzTable_Ack)]
        private async Task HandleUpdateFlashOutputHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashInputHtzTable_Ack)]
        private async Task HandleUpdateFlashInputHtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashOutputHtzTable_Nack)]
        private async Task HandleUpdateFlashOutputHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashInputHtzTable_Nack)]
        private async Task HandleUpdateFlashInputHtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashElevatorOtzTable_Ack)]
        private async Task HandleUpdateFlashElevatorOtzTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashElevatorOtzTable_Nack)]
        private async Task HandleUpdateFlashElevatorOtzTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashCardMappingTable_Ack)]
        private async Task HandleUpdateCardMappingTable_Ack(IGen1PanelSession session, IPanelHeader header)
        {
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.UpdateFlashCardMappingTable_Nack)]
        private async Task HandleUpdateCardMappingTable_Nack(IGen1PanelSession session, IPanelHeader header)
        {
        }

        /// <summary>
        /// Steps a PRS hex firmware update. Byte 0 names the step. Program_Flash carries a 16-bit
        /// sector number in bytes 1 and 2 and an error code in byte 3; Read_CRC carries a 16-bit
        /// CRC in bytes 1 and 2. Both are read with BitConverter in host byte order. Each result
        /// goes to the session's FirmwareUpdateManager, which HandleLogin sets for PRS panels.
        /// Steps not listed are ignored.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.LiveUpdateCommand_Ack)]
        private async Task HandleLiveUpdateCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            var commandType = (HexUpdateStep)header.Content[0];
            switch (commandType)
            {
                case HexUpdateStep.Erase_Flash:
                    await session.FirmwareUpdateManager.AcceptEraseResult();
                    break;
                case HexUpdateStep.Program_Flash:
                    var sectorNum = BitConverter.ToUInt16(header.Content, 1);
                    var errorCode = (HexErrorCode)header.Content[3];
                    // Any error code other than None fails the sector with that code; None accepts
                    // the sector, which the update manager then handles.
                    if (errorCode != HexErrorCode.NO_ERROR)
                        await session.FirmwareUpdateManager.FailSectorResult(sectorNum, errorCode);
                    else
                        await session.FirmwareUpdateManager.AcceptSectorResult(sectorNum);
                    break;
                case HexUpdateStep.Read_CRC:
                    var crc = BitConverter.ToUInt16(header.Content, 1);
                    await session.FirmwareUpdateManager.AcceptVerifyCRC(crc);
                    break;
                case HexUpdateStep.Switch_App:
                    await session.FirmwareUpdateManager.AcceptRestartApp();
                    break;
            }
        }

        /// <summary>
        /// The panel refused a firmware update step. The refusal is logged and is not passed to the
        /// update manager as a result.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.LiveUpdateCommand_Nack)]
        private async Task HandleLiveUpdateCommand_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            _log.LogWarning("Panel {MacAddress} refused a live update command", session.MacAddress);
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ApbCommand_Ack)]
        private async Task HandleApbCommand_Ack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ApbCommand_Nack)]
        private async Task HandleApbCommand_Nack(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }

        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedApbInfo)]
        private async Task HandleChangedApbInfo(IGen1PanelSession session, IPanelHeader header)
        {
            await Task.FromResult(false);
        }


        /// <summary>
        /// Byte 0 holds the state bits and byte 1 the override bits for doors 0 to 7, and bytes 4
        /// to 11 hold each door's timezone mode. A set state bit with a clear override bit is
        /// Maintain, both set is Resume, and a clear state bit is None. For example, 0x05 and 0x04
        /// make door 0 Maintain, door 2 Resume and the rest None. The content must hold 12 bytes.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorOverride)]
        private async Task HandleChangedDoorOverride(IGen1PanelSession session, IPanelHeader header)
        {
            var combinedStates = header.Content[0];
            var overrideAllowedStates = header.Content[1];
            BitArray stateBits = new BitArray(new byte[] { combinedStates });
            BitArray overrideBits = new BitArray(new byte[] { overrideAllowedStates });
            var offset = 4;
            for (uint x = 0; x < 8; x++)
            {
                var data = header.Content[offset + x];

                var overrideType = OverrideType.NoOverride;
                if (stateBits.Get((int)x) && !overrideBits.Get((int)x))
                    overrideType = OverrideType.OverriddenUntilResume;
                else if (stateBits.Get((int)x) && overrideBits.Get((int)x))
                    overrideType = OverrideType.TimedOverride;

                var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)x, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                door.Override = overrideType;
                // The timezone mode is stored only when an override applies; a door with no
                // override keeps its previous mode.
                if (overrideType != OverrideType.NoOverride)
                    door.TimeZone = (DoorTimeZoneMode)data;
            }
        }

        /// <summary>
        /// Bytes 0 to 7 hold the positions and bytes 8 to 15 the timezone modes of doors 0 to 7. A
        /// door reporting DoorClosedAndLocked is skipped entirely, so neither its position nor its
        /// mode is updated.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorStatus)]
        private async Task HandleChangedDoorStatusOld(IGen1PanelSession session, IPanelHeader header)
        {
            for (uint x = 0; x < 8; x++)
            {
                var position = (DoorStatus)header.Content[(int)x];
                var mode = (DoorTimeZoneMode)header.Content[(int)x + 8];
                if (position != DoorStatus.Unknown)
                {
                    var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)x, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                    door.Position = position;
                    door.TimeZone = mode;
                }
            }
        }

        /// <summary>
        /// The first byte is a sub-command that fixes the door count, kept in byteIndex, and the
        /// layout, kept in byteCount. Layout 1 is one position byte per managed door, and layout 2
        /// is two blocks of one byte per managed door. Layouts 3 and 4 are the same for unmanaged
        /// doors. For example, sub-command 12 means 2 managed doors with two blocks of 2 bytes
        /// each.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.ChangedDoorStatus2)]
        private async Task HandleChangedDoorStatus2(IGen1PanelSession session, IPanelHeader header)
        {
            using (var parseMemStream = new MemoryStream(header.Content))
            using (var parser = new ByteTools.ByteParser(parseMemStream))
            {
                var command = parser.ReadByte();
                var byteCount = 0;
                var byteIndex = 0;
                switch (command)
                {
                    case 1:
                        byteIndex = 1;
                        byteCount = 1;
                        break;
                    case 2:
                        byteIndex = 1;
                        byteCount = 2;
                        break;
                    case 11:
                        byteIndex = 2;
                        byteCount = 1;
                        break;
                    case 12:
                        byteIndex = 2;
                        byteCount = 2;
                        break;
                    case 21:
                        byteIndex = 4;
                        byteCount = 1;
                        break;
                    case 22:
                        byteIndex = 4;
                        byteCount = 2;
                        break;
                    case 31:
                        byteIndex = 8;
                        byteCount = 1;
                        break;
                    case 32:
                        byteIndex = 8;
                        byteCount = 2;
                        break;
                    // These four sub-commands all describe 16 unmanaged doors with positions only;
                    // the next group describes 16 unmanaged doors with two blocks.
                    case 41:
                    case 51:
                    case 61:
                    case 71:
                        byteIndex = 16;
                        byteCount = 3;
                        break;
                    case 42:
                    case 52:
                    case 62:
                    case 72:
                        byteIndex = 16;
                        byteCount = 4;
                        break;
                }
                // An unlisted sub-command leaves byteCount at 0, which matches no case, so nothing
                // more is read and no door changes.
                var commandType = byteCount;
                switch (commandType)
                {
                    case 1:
                        // Positions other than DoorClosedAndLocked update managed door x; a door
                        // reporting DoorClosedAndLocked keeps its previous position.
                        byte[] doorStatusBytes = parser.ReadBytes(byteIndex);
                        //status1
                        for (uint x = 0; x < byteIndex; x++)
                        {
                            var position = (DoorStatus)doorStatusBytes[x];
                            if (position != DoorStatus.Unknown)
                            {
                                var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)x, DoorEntityType.Managed.ToString()) as DoorStatusEntity;
                                door.Position = position;
                            }
                        }
                        break;
                    case 2:
                        //status1
                        byte[] doorStatusBytes1 = parser.ReadBytes(byteIndex);
                        //status2
                        byte[] doorStatusBytes2 = parser.ReadBytes(byteIndex);

                        // Both blocks are read first, but PRS IO panels take no managed-door modes
                        // from this packet.
                        if (session.Is().PRSIO()) break;

                        for (uint x = 0; x < byteIndex; x++)
                        {
                            var doorStatus1 = doorStatusBytes1[x];
                            var doorStatus2 = doorStatusBytes2[x];
                            var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, (int)x, DoorEntityType.Managed.ToString()) as DoorStatusEntity;

                            // The high bits of each first-block byte select the override, tested
                            // from 0x30 downward, and the rest is the timezone mode. For example,
                            // 0x35 gives Resume with mode 5, 0x23 gives Maintain with mode 3, 0x12
                            // gives PostponeUntilNormal with mode 2, and 0x04 gives None with mode
                            // 4.
                            if ((doorStatus1 & 0x30) == 0x30)
                            {
                                var mode = (DoorTimeZoneMode)(doorStatus1 - 0x30);
                                door.Override = OverrideType.TimedOverride;
                                door.TimeZone = mode;
                            }
                            else if ((doorStatus1 & 0x20) == 0x20)
                            {
                                var mode = (DoorTimeZoneMode)(doorStatus1 - 0x20);
                                door.Override = OverrideType.OverriddenUntilResume;
                                door.TimeZone = mode;
                            }
                            else if ((doorStatus1 & 0x10) == 0x10)
                            {
                                var mode = (DoorTimeZoneMode)(doorStatus1 - 0x10);
                                door.Override = OverrideType.OverriddenUntilNextSchedule;
                                door.TimeZone = mode;
                            }
                            else
                            {
                                var mode = (DoorTimeZoneMode)(doorStatus1);
                                door.Override = OverrideType.NoOverride;
                                door.TimeZone = mode;
                            }
                        }
                        break;

                    case 3:
                        byte[] doorStatusBytes3 = parser.ReadBytes(byteIndex);
                        //status1
                        for (int x = 0; x < byteIndex; x++)
                        {
                            // Unmanaged doors reporting DoorClosedAndLocked are skipped, as with
                            // managed doors, and the others take the reported position.
                            var position = (DoorStatus)doorStatusBytes3[x];
                            if (position != DoorStatus.Unknown)
                            {
                                var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, x, DoorEntityType.Unmanaged.ToString()) as DoorStatusEntity;
                                door.Position = position;
                            }
                        }
                        break;
                    case 4:
                        byte[] doorStatusBytes4 = parser.ReadBytes(byteIndex);
                        byte[] doorStatusBytes42 = parser.ReadBytes(byteIndex);
                        //status2
                        for (int x = 0; x < byteIndex; x++)
                        {
                            var doorStatus1 = doorStatusBytes4[x];
                            var doorStatus2 = doorStatusBytes42[x];
                            var door = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, x, DoorEntityType.Unmanaged.ToString()) as DoorStatusEntity;

                            // Uses the same override decoding as managed doors, but only a
                            // remainder below 2 changes the timezone mode: Unlocked maps to
                            // Unlocked and the other value to DefaultTimeZone. For example, 0x25
                            // sets Maintain and leaves the mode alone, because its remainder 5 is
                            // not below 2.
                            if ((doorStatus1 & 0x30) == 0x30)
                            {
                                var mode = (UnmanagedDoorTimeZoneMode)(doorStatus1 - 0x30);
                                door.Override = OverrideType.TimedOverride;
                                if ((doorStatus1 - 0x30) < 2)
                                    door.TimeZone = mode == UnmanagedDoorTimeZoneMode.Unlocked ? DoorTimeZoneMode.Unlock : DoorTimeZoneMode.Lockdown;
                            }
                            else if ((doorStatus1 & 0x20) == 0x20)
                            {
                                var mode = (UnmanagedDoorTimeZoneMode)(doorStatus1 - 0x20);
                                door.Override = OverrideType.OverriddenUntilResume;
                                if ((doorStatus1 - 0x20) < 2)
                                    door.TimeZone = mode == UnmanagedDoorTimeZoneMode.Unlocked ? DoorTimeZoneMode.Unlock : DoorTimeZoneMode.Lockdown;
                            }
                            else if ((doorStatus1 & 0x10) == 0x10)
                            {
                                var mode = (UnmanagedDoorTimeZoneMode)(doorStatus1 - 0x10);
                                door.Override = OverrideType.OverriddenUntilNextSchedule;
                                if ((doorStatus1 - 0x10) < 2)
                                    door.TimeZone = mode == UnmanagedDoorTimeZoneMode.Unlocked ? DoorTimeZoneMode.Unlock : DoorTimeZoneMode.Lockdown;
                            }
                            else
                            {
                                var mode = (UnmanagedDoorTimeZoneMode)(doorStatus1);
                                door.Override = OverrideType.NoOverride;
                                if (doorStatus1 < 2)
                                    door.TimeZone = mode == UnmanagedDoorTimeZoneMode.Unlocked ? DoorTimeZoneMode.Unlock : DoorTimeZoneMode.Lockdown;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Needs the panel record; without it the panel is forced out. Each event becomes
        /// notifications on its own, and an event that fails is logged and skipped so the rest of
        /// the batch still goes out. All notifications are sent together, and only then is the
        /// event packet acknowledged. Any other failure is logged with no acknowledgement, and a
        /// packet whose events parse to null is not acknowledged either.
        /// </summary>
        [HandlesCommandOfTypeAttribute(PanelPacketType.Event)]
        private async Task HandleEvent(IGen1PanelSession session, IPanelHeader header)
        {
            try
            {
                HardwarePanel panel = await _dataManager.FindPanelByMac(session.TenantId, session.MacAddress, true);
                if (panel == null)
                {
                    HandleUnableToLocatePanel(session);
                }
                else
                {

                    var site = await _dataManager.FindSite(session.TenantId, panel.SiteId);
                    // Parsing uses the session and the panel record along with the raw content, so
                    // the panel must be found before the events can be read.
                    EventPanelCommand eventModel = EventPanelCommand.PopulateFieldsFromData(session, panel, header.Content);
                    if (eventModel.Events != null)
                    {
                        List<IProcessableNotification> notifications = new List<IProcessableNotification>();
                        foreach (PanelEvent evnt in eventModel.Events)
                        {
                            _log.LogDebug("Type: {0} DType: {1} DeviceId: {2} D: {3} W: {4}", evnt.EventType, evnt.DeviceType, evnt.DeviceId, evnt.DParam, evnt.WParam);
                            try
                            {
                                var notification = await _eventProcessor.ToNotification(session, evnt, panel, site);
                                if (notification != null)
                                    notifications.AddRange(notification);
                            }
                            catch (Exception ex)
                            {
                                _log.LogError(ex, "Error processing event Type: {0} DType: {1} DeviceId: {2} D: {3} W: {4}", evnt.EventType, evnt.DeviceType, evnt.DeviceId, evnt.DParam, evnt.WParam);
                            }
                        }
                        // Notifications are sent in one call before the acknowledgement, so an
                        // acknowledged event packet has already had its notifications handed over.
                        await _notificationManager.SendNotifications(session, panel, notifications.ToArray());
                        await session.Send(new EventAcknowledgeCommand(session.PanelId), true);
                    }
                }
            }
            catch (Exception e)
            {
                _log.LogError(e, "Panel " + session.GlobalIdentifier + " Error writing notifications");
            }
        }

        /// <summary>
        /// Used by the event and panel time handlers when the MAC no longer matches a panel record.
        /// It logs at debug level and sends a forced logout to the session's panel id.
        /// </summary>
        private void HandleUnableToLocatePanel(IGen1PanelSession session)
        {
            _log.LogDebug("Attempted to Handle Event for Panel {0} but panel record was not found", session.GlobalIdentifier);
            session.Send(new ForcedLogoutCommand(session.PanelId));
        }
    }
}
