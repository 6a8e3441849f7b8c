/*
 * Turns a stored notification into the older INotification shape, with a message text written in
 * the reader's language. The notification's StateType chooses how the message is built. Simple
 * types are formatted here from a localized format string, tenant-specific display names and the
 * parsed StateVal. All other listed types go to handler methods of the same partial class, which
 * take the tenant id and the whole notification and return the text. The result also gets the
 * stored UTC and local times, and ApplySource runs last to add source details.
 */
using ProtectorNet.DateHelpers;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Lang;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Utilities;
using ProtectorNet.CacheTools;
using System.Linq.Expressions;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Notifications
{
    public partial class MessageGenerator
    {
        /// <summary>
        /// Returns null only for a null notification. Any other input yields an OldNotification,
        /// even when StateType matches no case; its Message is then null, but the times and source
        /// are still set. tenantId is passed to every name lookup and handler, so names are
        /// resolved from that tenant's data.
        /// </summary>
        public async Task<INotification> ConvertToOld(Guid tenantId, StoredNotification notification, string language)
        {
            // The check comes before the language switch, so a null input returns without touching
            // the thread's culture.
            if (notification is null)
            {
                return null;
            }

            // The message is written in the reader's language; a null or unknown one keeps the
            // current culture. The change stays inside this call.
            if (LanguageHelper.IsValidLanguage(language))
                LanguageHelper.SetThreadLanguage(language);

            // Stays null when StateType is null or not listed below. No default case replaces it,
            // so callers can receive a notification with a null Message.
            string _message = null;

            var _stateType = notification.StateType;

            // C# string switches compare exactly and case-sensitively. "floor_button" matches
            // nothing, and a null StateType falls through every case.
            switch (_stateType)
            {
                case "FLOOR_BUTTON":
                    // The format receives three arguments in this order: elevator name, floor
                    // name, status text.
                    string _format = Lang.Notifications.ElevatorFloorButton;

                    // The ?. passes a null id when the notification has no elevator part, instead
                    // of throwing here. What the lookup returns for null is left to
                    // WithElevatorName.
                    var _elevator = await WithElevatorName(tenantId, notification.ElevatorNotification?.ElevatorId);

                    var _floor = await WithFloorName(tenantId, notification.FloorNotification?.FloorId);

                    // Enum.Parse is called with ignoreCase true, so "open" and "OPEN" give the
                    // same InputStatus member. A StateVal that names no member, or is null, makes
                    // Enum.Parse throw, and no catch is shown around it. The parsed value is
                    // turned into display text by GetDescriptionForEnum.
                    _message = string.Format(_format,
                        _elevator,
                        _floor,
                        Enum.Parse(typeof(InputStatus), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                // Each handler case awaits one method and uses its returned string as the whole
                // message. That method alone decides the format and arguments, so changing the
                // text for these types happens there, not in this switch.
                case "FLOOR_LOCK_STATE":
                    _message = await MessageForElevatorDebugFloor(tenantId, notification);
                    break;

                case "FLOOR_OVERRIDE_STATE":
                    _message = await MessageForElevatorDebugNormalState(tenantId, notification);
                    break;

                case "FLOOR_TZ_STATE":
                    _message = await MessageForElevatorDebugFloorModeChanged(tenantId, notification);
                    break;

                case "EXPANDER_STATUS":
                    _message = await HandleExpanderStatus(tenantId, notification);
                    break;

                case "APERIO_DEBUG_STATUS":
                    _message = await HandleAperioDebugState(tenantId, notification);
                    break;

                case "APERIO_DOOR_STATE":
                    _message = await HandleAperioDoorState(tenantId, notification);
                    break;

                case "APERIO_DEVICE_STATE":
                    _message = await HandleAperioDeviceState(tenantId, notification);
                    break;

                case "USER_AREA_CHANGED":
                    var userAreaChangedMessage = Lang.Notifications.UserAreaChangedNotification;

                    // The user and area lookups are awaited one after the other, not concurrently.
                    // Each reads its id through ?., so a missing user or area part passes null.
                    var _user = await WithUserName(tenantId, notification.UserNotification?.UserId);

                    var _area = await WithAreaName(tenantId, notification.AreaNotification?.AreaId);

                    _message = string.Format(userAreaChangedMessage,
                        _user,
                        _area
                    );
                    break;

                case "FIRE_ALARM_INPUT_STATE":
                    string _fireInputFormat = Lang.Notifications.PanelNotificationFireInputStatusChanged;

                    // When PanelNotification is null, both the looked-up name's id argument and
                    // PanelId are null. string.Format renders a null argument as an empty string
                    // rather than failing.
                    var _fireInputPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    // The same panel, id, group and InputStatus are given in the fire input and
                    // external alarm cases; only the format string differs.
                    _message = string.Format(_fireInputFormat,
                        _fireInputPanel, notification.PanelNotification?.PanelId, notification.PartitionId,
                        Enum.Parse(typeof(InputStatus), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                case "FIRE_ALARM_STATUS":
                    // Unlike the fire input case, this format gets only the panel name and the
                    // status text, with no panel id or group.
                    string _fireAlarmFormat = Lang.Notifications.PanelNotificationFireAlarmStatusChanged;

                    var _fireAlarmPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    _message = string.Format(_fireAlarmFormat,
                        _fireAlarmPanel,
                        Enum.Parse(typeof(InputStatus), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                case "EXTERNAL_ALARM_INPUT_STATE":
                    string _externalFormat = Lang.Notifications.PanelExternalAlarmStatusInputChanged;

                    var _externalPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    _message = string.Format(_externalFormat,
                        _externalPanel, notification.PanelNotification?.PanelId, notification.PartitionId,
                        Enum.Parse(typeof(InputStatus), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                case "INPUT_STATE":
                    string _inputFormat = Lang.Notifications.PanelEventAuxInputChanged;

                    var _inputPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    // The input name comes from InputNotification's own id, looked up separately
                    // from the panel. The pair is not checked for belonging together.
                    var _inputNotification = await WithInputName(tenantId, notification.InputNotification?.InputId);

                    // Argument order must match the placeholders in PanelEventAuxInputChanged: {0}
                    // panel, {1} its id, {2} group, {3} input, {4} empty (the notification carries no
                    // input number), {5} status.
                    _message = string.Format(_inputFormat,
                        _inputPanel, notification.PanelNotification?.PanelId, notification.PartitionId,
                        _inputNotification, "",
                        Enum.Parse(typeof(InputStatus), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                case "PANEL_STATUS":
                    _message = await HandlePanelState(tenantId, notification);
                    break;

                case "PANEL_COVER":
                    // The comparison is exact. Only "CLOSED" selects the closed text, while
                    // "closed", null or any other value selects the open text.
                    var _panelCoverFormat = notification.StateVal == "CLOSED" ? Lang.Notifications.PanelNotificationPanelCoverEventClosed : Lang.Notifications.PanelNotificationPanelCoverEventOpen;

                    // Both cover formats receive the same three arguments: panel name, panel id
                    // and group. Only the chosen text differs.
                    var _pcNotification = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    _message = string.Format(_panelCoverFormat, 
                        _pcNotification, notification.PanelNotification?.PanelId, notification.PartitionId
                    );
                    break;

                case "DOOR_AUTOOPENER":
                    // As with the panel cover, only the exact value "ACTIVATED" picks the relay-on
                    // text. Every other value, null included, reports relay off.
                    var _doorAutoOpenerFormat = notification.StateVal == "ACTIVATED" ? Lang.Notifications.DoorNotificationDoorHandicapOpenRelayOn : Lang.Notifications.DoorNotificationDoorHandicapOpenRelayOff;

                    var _doorNotification = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);

                    _message = string.Format(_doorAutoOpenerFormat, _doorNotification);
                    break;

                case "DOOR_LOCK_STATE":
                    _message = await HandleDoorLockState(tenantId, notification);
                    break;

                case "DOOR_CONTACT_STATE":
                    _message = await HandleDoorContactState(tenantId, notification);
                    break;

                case "READER_ACTION":
                    _message = await HandleReaderAction(tenantId, notification);
                    break;

                case "DOOR_CONTACT_INPUT_STATE":
                    _message = await HandleDoorContactInputState(tenantId, notification);
                    break;

                case "DOOR_EXITBUTTON":
                    _message = await HandleDoorExitButtonInputState(tenantId, notification);
                    break;

                case "SCHLAGE_LOCK_STATE":
                    _message = await HandleSchlageDoorState(tenantId, notification);
                    break;

                case "SCHLAGE_LOCK_BATTERY_STATUS":
                    _message = await HandleSchlageLowBatteryState(tenantId, notification);
                    break;

                case "SCHLAGE_BUFFER_OVERRUN":
                    _message = await HandleSchlageBufferOverun(tenantId, notification);
                    break;

                case "DOOR_MOTION":
                    _message = await HandleDoorMotion(tenantId, notification);
                    break;

                case "DOOR_OVERRIDE_STATE":
                    _message = await HandleDoorOverrideState(tenantId, notification);
                    break;

                case "DOOR_DEBUG":
                    _message = await HandleDoorDebug(tenantId, notification);
                    break;

                case "AUTOOPENER_ENTER_INPUT_STATE":
                    _message = await HandleAutoOpenerEnterInputstate(tenantId, notification);
                    break;

                case "AUTOOPENER_EXIT_INPUT_STATE":
                    _message = await HandleAutoOpenerExitInputstate(tenantId, notification);
                    break;

                case "MAN_TRAP_INPUT_STATE":
                    _message = await HandleManTrapInputstate(tenantId, notification);
                    break;

                case "DOOR_SECURITY_LEVEL":
                    string _securityFormat = Lang.Notifications.DoorNotificationSecurityLevelChanged;

                    var _securityDoorId = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);

                    // StateVal is inserted as stored rather than parsed to an enum, so the
                    // security level appears in the message exactly as the notification carries
                    // it.
                    _message = string.Format(_securityFormat, _securityDoorId, notification.StateVal);
                    break;

                case "READER_CREDENTIAL_ERROR":
                    _message = await HandleReaderCredentialError(tenantId, notification);
                    break;

                case "READER_ACCESS_DENIED":
                    _message = await HandleReaderAccessDenied(tenantId, notification);
                    break;

                case "READER_ACCESS_GRANTED":
                    _message = await HandleReaderAccessGranted(tenantId, notification);
                    break;

                case "PANEL_DEBUG":
                    _message = await HandlePanelDebug(tenantId, notification);
                    break;

                case "PANEL_ERROR":
                    _message = await HandlePanelError(tenantId, notification);
                    break;

                case "READER_TRIPLE_SWIPE":
                    _message = await HandleReaderTripleSwipe(tenantId, notification);
                    break;

                case "READER_STATUS":
                    _message = await HandleReaderStatus(tenantId, notification);
                    break;

                case "DOOR_TZ_STATE":
                    _message = await HandleDoorTZState(tenantId, notification);
                    break;

                case "OUTPUT_STATE":
                    // StateVal is parsed as OutputTimeZoneMode here, not InputStatus. An output
                    // notification must therefore carry a name from that enum, compared
                    // case-insensitively, or Enum.Parse throws.
                    string _outputMessage = Lang.Notifications.PanelEventRelayChangedTitle;

                    var _outputPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    var _output = await WithOutputName(tenantId, notification.OutputNotification?.OutputId);

                    _message = string.Format(_outputMessage,
                        _outputPanel,
                        _output,
                        Enum.Parse(typeof(OutputTimeZoneMode), notification.StateVal, true).GetDescriptionForEnum()
                    );
                    break;

                case "READER_APB_STATUS":
                    _message = await HandleAPBStatus(tenantId, notification);
                    break;

                case "OUTPUT_TZ_STATE":
                    _message = await GetHTzModeNotification(tenantId, notification);
                    break;

                case "INPUT_TZ_STATE":
                    _message = await GetTzModeNotification(tenantId, notification);
                    break;

                case "PANEL_BATTERY_STATE":
                    // StateVal must be non-null here. It is split on ':', and element 0 is never
                    // used; only elements 1 to 3 reach the format. For example, "a:b:c" splits
                    // into three parts, giving "b", "c" and "".
                    var _batteryState = notification.StateVal.Split(':');

                    string _batteryStateMessage = Lang.Notifications.PanelEventPanelBatteryStatus;

                    var _batteryPanel = await WithPanelName(tenantId, notification.PanelNotification?.PanelId);

                    // Each index is read only when the array is long enough, so short values give
                    // empty strings instead of an index error. "a" alone has length 1, and all
                    // three values become empty. Parts after index 3 are ignored.
                    _message = string.Format(_batteryStateMessage,
                        _batteryPanel,
                        _batteryState.Length <= 1 ? "" : _batteryState[1],
                        _batteryState.Length <= 2 ? "" : _batteryState[2],
                        _batteryState.Length <= 3 ? "" : _batteryState[3]
                    );
                    break;

                // Action plan, user app and alarm panel types, through to the end of the switch,
                // all go to their handlers. None of them reads StateVal in this method.
                case "ACTIONPLAN_MESSAGE":
                    _message = await HandleActionPlanMessage(tenantId, notification);
                    break;

                case "ACTIONPLAN_STATE":
                    _message = await HandleActionPlanState(tenantId, notification);
                    break;

                case "USER_APP_ACTION":
                    _message = await HandleUserApp(tenantId, notification);
                    break;

                case "ALARM_PANEL_STATUS":
                    _message = await HandleAlarmPanelStatus(tenantId, notification);
                    break;

                case "ALARM_PANEL_ERROR":
                    _message = await HandleAlarmPanelError(tenantId, notification);
                    break;

                case "ALARM_PANEL_PROGRAMMING_STATE":
                    _message = await HandleAlarmPanelPrgramming(tenantId, notification);
                    break;

                case "ALARM_PARTITION_ARM_STATE":
                    _message = await GetAlarmPartitionArmedNotification(tenantId, notification);
                    break;

                case "ALARM_PARTITION_ALARM_STATE":
                    _message = await GetAlarmPartitionNotification(tenantId, notification);
                    break;

                case "ALARM_PARTITION_READY_STATE":
                    _message = await GetAlarmPartitionReadynessNotification(tenantId, notification);
                    break;

                case "ALARM_PARTITION_TROUBLE_STATE":
                    _message = await GetAlarmPartitionStateString(tenantId, notification);
                    break;

                case "ALARM_ZONE_BYPASS_STATE":
                    _message = await GetAlarmZoneStateBypassedString(tenantId, notification);
                    break;

                case "ALARM_ZONE_OPEN_CLOSED_STATE":
                    _message = await GetAlarmZoneStateString(tenantId, notification);
                    break;

                case "ALARM_ZONE_BATTERY_STATE":
                    _message = await GetAlarmZoneLowBatteryString(tenantId, notification);
                    break;

                case "ALARM_ZONE_FAULT_STATE":
                    _message = await GetAlarmZoneFaultString(tenantId, notification);
                    break;

                case "ALARM_ZONE_TAMPER_STATE":
                    _message = await GetAlarmZoneTamperString(tenantId, notification);
                    break;

                case "ALARM_ZONE_ALARM_STATE":
                    _message = await GetAlarmZoneInAlarmStateString(tenantId, notification);
                    break;
            }
          

          // The object is built after the switch whatever the outcome, so an unmatched StateType
          // still produces a notification with the stored times. Both times are copied from the
          // stored notification without conversion apart from the cast.
          var oldNotification = new OldNotification{
                Message = _message,
                UtcTime = notification.UtcTime,
                LocalTime = (DateTimeOffset)notification.LocalTime
            };

            // ApplySource runs last, after Message and both times are set, and receives the tenant
            // id, the stored notification and the new object. Moving it earlier would let it see
            // an incomplete OldNotification.
            await ApplySource(tenantId, notification, oldNotification);

            // Returned through the INotification interface, so callers see only its members unless
            // they cast back to OldNotification.
            return oldNotification;
        }
    }
}
