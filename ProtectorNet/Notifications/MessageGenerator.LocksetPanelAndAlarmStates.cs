/*
 * Turns a stored notification's StateVal text into a localized message for lock, panel,
 * wireless-device, floor, user-app and alarm events. Each handler checks StateVal against fixed
 * values, either exactly (case-sensitive) or by a case-insensitive prefix using the current
 * culture, and the first match wins. Structured values are colon-separated, and handlers read
 * their fields by position after Split(':'). Door, panel, user, reader, alarm-panel and zone names
 * are fetched through awaited lookups and inserted into resource templates, and the arguments are
 * awaited one after another. Handlers that recognise nothing return null.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Utilities;
using ProtectorNet.MultiTenant.Database;
using Enums = ProtectorNet.Lang.Enums;

namespace ProtectorNet.Notifications
{
    using Notifications = ProtectorNet.Lang.Notifications;

    public partial class MessageGenerator
    {

        /// <summary>
        /// Compares StateVal exactly, so letter case must match. Linked, unlinked, lost-connection
        /// and commissioned messages name both the door and the panel, while the other states name
        /// only the door. When the notification has no door or panel part, the null-conditional
        /// passes a null id to the name lookup instead of throwing here. Any other value returns
        /// null.
        /// </summary>
        private async Task<string> HandleSchlageDoorState(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal == "SCHLAGE_LOCK_LINKED")
                return string.Format(Notifications.SchlageDoorLinkedNotification, await WithDoorName(tenantId, notification.DoorNotification?.DoorId), await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            if (notification.StateVal == "SCHLAGE_LOCK_UNLINKED")
                return string.Format(Notifications.SchlageDoorUnLinkedNotification, await WithDoorName(tenantId, notification.DoorNotification?.DoorId), await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            if (notification.StateVal == "SCHLAGE_LOCK_MAGNETIC_TAMPER")
                return string.Format(Notifications.SchlageDoorMagneticTamper, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_BLUEETOOTH_TAMPER")
                return string.Format(Notifications.SchlageDoorBluetoothTamper, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_UPDATED_DATABASE")
                return string.Format(Notifications.SchlageDoorDatabaseUpdated,  await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_CORRUPTED_DATABASE")
                return string.Format(Notifications.SchlageDoorDatabaseCorrupt,  await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_DEADBOLT_RETRACTED")
                return string.Format(Notifications.SchlageLockDeadboldRetracted, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_DEADBOLT_EXTENDED")
                return string.Format(Notifications.SchlageLockDeadboltExtended, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_LOST_CONNECTION")
                return string.Format(Notifications.SchlageLockLostConnection, await WithDoorName(tenantId, notification.DoorNotification?.DoorId),  await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            if (notification.StateVal == "SCHLAGE_LOCK_COMISSIONED")
                return string.Format(Notifications.SchlageLockComissioned, await WithDoorName(tenantId, notification.DoorNotification?.DoorId),  await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            return null;
        }
        
        /// <summary>
        /// The gateway overrun is reported against the panel and the lock overrun against the door,
        /// so each message fills a single placeholder.
        /// </summary>
        private async Task<string> HandleSchlageBufferOverun(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal == "SCHLAGE_GATEWAY_BUFFER_OVERUN")
                return string.Format(Notifications.SchlageGatewayBufferOverun, await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            if (notification.StateVal == "SCHLAGE_LOCK_BUFFER_OVERUN")
                return string.Format(Notifications.SchlageDoorBufferOverun, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            return null;
        }

        /// <summary>
        /// Unlike the other handlers in this part, this one is public. Low and critical battery
        /// name only the door; a battery reset also names the panel.
        /// </summary>
        public async Task<string> HandleSchlageLowBatteryState(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal == "SCHLAGE_LOCK_LOW_BATTERY")
                return string.Format(Notifications.SchlageDoorLowBatteryNotification, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_CRIT_BATTERY")
                return string.Format(Notifications.SchlageDoorCriticalBatteryNotification, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal == "SCHLAGE_LOCK_BATTERY_RESET")
                return string.Format(Notifications.SchlageDoorBatteryResetNotification,  await WithDoorName(tenantId, notification.DoorNotification?.DoorId), await WithPanelName(tenantId, notification.PanelNotification?.PanelId));
            return null;
        }
        
        /// <summary>
        /// The checks run in order and most are case-insensitive prefixes, so a value such as
        /// "OFFLINE:X" matches the OFFLINE branch. StateVal must not be null, because StartsWith is
        /// called on it directly.
        /// </summary>
        private async Task<string> HandlePanelState(Guid tenantId, StoredNotification notification) {
            // Substring(5) drops "TIME" plus the one separator after it, so "TIME:12:00" gives
            // "12:00". A value that is exactly "TIME" is four characters long, so Substring(5)
            // throws ArgumentOutOfRangeException.
            if (notification.StateVal.StartsWith("TIME", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.PanelNotificationReportTime, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, notification.StateVal.Substring(5));
            // Only a last colon field of exactly "COLD" (case-sensitive) chooses the cold-start
            // text. "STARTED:WARM", "STARTED:cold" and a bare "STARTED" (whose last field is the
            // whole string) all produce the warm-start text.
            if (notification.StateVal.StartsWith("STARTED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(notification.StateVal.Split(':').Last() == "COLD" ? Notifications.PanelNotificationStartedCold : Notifications.PanelNotificationStartedWarm, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId);
            if (notification.StateVal == "FIRMWARE_UPDATE_MODE_COMPLETE")
                return string.Format(Notifications.PanelFirmwareUpdateModeComplete, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId);
            if (notification.StateVal == "FIRMWARE_UPDATE_MODE") 
                return string.Format(Notifications.PanelNotificationUpdatingFirmwareMode, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId);
            // The last colon field fills the slot that other panel messages use for the panel id.
            // For example, "FIRMWARE_UPDATE_FAILED:CRC" passes "CRC", and a value with no colon
            // passes the whole string.
            if (notification.StateVal.StartsWith("FIRMWARE_UPDATE_FAILED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.PanelFirmwareUpdateFailed, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.StateVal.Split(':').Last(), notification.PartitionId);
            // The refused command's detail is the text after the last colon, and the message has
            // only two arguments: the panel name and that detail.
            if (notification.StateVal.StartsWith("COMMAND_REFUSED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.CommCommandFailed, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.StateVal.Split(':').Last());
            // ONLINE must match exactly, while OFFLINE below is a prefix so it can carry a reason
            // field.
            if (notification.StateVal == "ONLINE")
                return string.Format(Notifications.CommPanelConnected, await WithPanelName(tenantId, notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId);
            if (notification.StateVal.StartsWith("OFFLINE", StringComparison.CurrentCultureIgnoreCase)) {
                // Only the second field is read as the reason; any fields after it are ignored.
                var split = notification.StateVal.Split(':');
                // The reason is parsed case-insensitively into PanelDisconnectionReason and shown
                // by its description. A name that is not in the enum makes Enum.Parse throw
                // ArgumentException, and a bare "OFFLINE" yields an empty reason.
                return string.Format(Notifications.CommPanelDisconnected,  await WithPanelName(tenantId, notification.PanelNotification?.PanelId), split.Length > 1 ? ((PanelDisconnectionReason)Enum.Parse(typeof(PanelDisconnectionReason), split[1], true)).GetDescriptionForEnum() : "", notification.PartitionId);
            }
                
            return null;
        }
        
        /// <summary>
        /// All checks here are prefixes, so trailing fields after the state word are ignored. None
        /// of the state words is a prefix of another, so the order of the checks does not change
        /// the outcome. Every message names only the door.
        /// </summary>
        private async Task<string> HandleAperioDeviceState(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal.StartsWith("ONLINE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationDeviceOnline, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("OFFLINE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationDeviceOffline, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("WATCHDOG_RESET", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationWatchdogReset, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("DISTURBANCE_CLEARED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationRadioDisturbanceCleared, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("DISTURBANCE_DETECTED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationRadioDisturbanceDetected, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("BATTERY_OK", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationBatteryOK, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("BATTERY_LOW", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationBatteryLow, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("BATTERY_FLAT", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationBatteryFlat, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("RESTARTED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioStateNotificationRestarted, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            return null;
        }
        
        /// <summary>
        /// These are door-level states; ONLINE and OFFLINE here produce door messages, whereas the
        /// same words in the device handler above produce device messages. Which handler runs
        /// therefore decides the wording. "HANDLE_NOT_USED" does not start with "HANDLE_USED", so
        /// both branches can be reached.
        /// </summary>
        private async Task<string> HandleAperioDoorState(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal.StartsWith("LOCK_JAMMED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioLockNotificationJammed, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("LOCK_SECURED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioLockNotificationSecured, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("LOCK_LOCKED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioLockNotificationLocked, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("LOCK_UNLOCKED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioLockNotificationUnlocked, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("LOCK_UNKNOWN", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioLockNotificationLockUnknown, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("ACTIVATOR_ACTIVE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationActivatorActivated, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("ACTIVATOR_INACTIVE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationActivatorNotActivated, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("ACTIVATOR_UNKNOWN", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationActivatorUnknown, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("TAMPER_TRIGGERED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorTampered, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("TAMPER_OK", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorNotTampered, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("TAMPER_UNKNOWN", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationTamperUnknown, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("HANDLE_USED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorHandleUsed, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("HANDLE_NOT_USED", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorHandleNotUsed, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("ONLINE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorOnline, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("OFFLINE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDoorNotificationDoorOffline, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            return null;
        }
        
        /// <summary>
        /// Debug states for a door. The mode resets are plain prefixes, while the version report
        /// carries its values in colon fields.
        /// </summary>
        private async Task<string> HandleAperioDebugState(Guid tenantId, StoredNotification notification) {
            if (notification.StateVal.StartsWith("RESET_DOOR_MODE", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDebugNotificationResetDoorMode, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("SET_DOOR_MODE_UNLOCK", StringComparison.CurrentCultureIgnoreCase))
                return string.Format(Notifications.AperioDebugNotificationSetDoorModeUnlock, await WithDoorName(tenantId, notification.DoorNotification?.DoorId));
            if (notification.StateVal.StartsWith("APERIO_VERSION", StringComparison.CurrentCultureIgnoreCase)) {
                // The version report needs at least four fields. "APERIO_VERSION:1:2:3" fills the
                // template with "1", "2" and "3", and fewer fields throw IndexOutOfRangeException.
                var split = notification.StateVal.Split(':');
                return string.Format(Notifications.AperioVersion, await WithDoorName(tenantId, notification.DoorNotification?.DoorId), split[1], split[2], split[3]);
            }
            return null;
        }
        
        /// <summary>
        /// Expects at least three colon fields. The first two are inserted as they are, with no
        /// name lookup, and only a third field of exactly "OPEN" gives the open text. For example,
        /// "2:5:OPEN" is open, while "2:5:open" or any other third field is reported as closed.
        /// </summary>
        private async Task<string> HandleExpanderStatus(Guid tenantId, StoredNotification notification) {
            var split = notification.StateVal.Split(':');
            if (split[2] == "OPEN")
                return string.Format(Notifications.PanelSlaveCoverOpenNotificationOpen, split[0], split[1]);
            return string.Format(Notifications.PanelSlaveCoverOpenNotificationClosed, split[0], split[1]);
        }
        
        /// <summary>
        /// The localized name of a programming source sent by a panel ("REMOTE_DLS", "LOCAL_SITE", ...).
        /// </summary>
        private Task<string> WithProgrammingSource(string source) => Task.FromResult(LocalizeProgrammingValue(source));

        /// <summary>
        /// Keypads are kept by the alarm bridge only, not in the tenant database, so the keypad is
        /// named by the label the panel sent.
        /// </summary>
        private Task<string> WithAlarmKeypadNameAsync(Guid tenantId, string keypad) => Task.FromResult(keypad);

        /// <summary>
        /// Field 0 is the programming source, field 1 is not used, and field 2 equal to "ENABLED"
        /// (case-sensitive) selects the on text; anything else selects off. The result is the
        /// localized source, a space, then that text.
        /// </summary>
        private async Task<string> HandleFloorTzState(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            var result = new StringBuilder();
            result.Append(await WithProgrammingSource(parts[0]));
            result.Append(" ");
            result.Append(parts[2] == "ENABLED" ? Enums.ResourceManager.GetString("FloorTZChangeNotification_TzOn") : Enums.ResourceManager.GetString("FloorTZChangeNotification_TzOff"));
            return result.ToString();
        }
        
        /// <summary>
        /// Field 2 holds the time zone, and a blank or whitespace value is treated as "0".
        /// </summary>
        private async Task<string> HandleFloorOverrideState(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            var tz = string.IsNullOrWhiteSpace(parts[2]) ? "0" : parts[2];
            // Only the first run of digits is parsed, but tz keeps the full field unless the value
            // is 255. For example, "TZ255" becomes the inherited text, while "TZ12" is shown as
            // "TZ12". A field with no digits leaves m.Value empty, so int.Parse throws
            // FormatException.
            var m = Regex.Match(tz, @"\d+");
            if (int.Parse(m.Value) == 255)
                tz = Enums.ResourceManager.GetString("DoorTz_TzInherited");

            var result = new StringBuilder();
            result.Append(await WithProgrammingSource(parts[0]));
            result.Append(" ");
            result.Append(string.Format(Enums.ResourceManager.GetString("FloorTZChangeNotification_TzOverride"), tz));
            return result.ToString();            
        }

        /// <summary>
        /// Here the field order is reversed compared with the other floor handlers: field 0 names
        /// the lock type and field 1 is the programming source.
        /// </summary>
        private async Task<string> HandleFloorLockState(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            // An unknown lock type has no resource key, so GetString returns null and
            // string.Format below renders it as an empty value.
            var state = Enums.ResourceManager.GetString($"FloorLockType_{parts[0]}");
            
            var result = new StringBuilder();
            result.Append(await WithProgrammingSource(parts[1]));
            result.Append(" ");
            result.Append(string.Format(Enums.ResourceManager.GetString("FloorLockStateNotifications_LockChange"), state));
            return result.ToString();
        }
        
        /// <summary>
        /// Only the visitor-pass action is handled. Field 1 goes into the message as it is, along
        /// with the user and reader names. Any other action throws NotImplementedException carrying
        /// the action text.
        /// </summary>
        private async Task<string> HandleUserApp(Guid tenantId, StoredNotification notification) {
            var split = notification.StateVal.Split(':');
            switch (split[0]) {
                case "CREATED_VISITOR_PASS":
                    return string.Format(Notifications.UserAppCreatedVisitorPass, await WithUserName(tenantId, notification.UserNotification?.UserId), split[1], await WithReaderName(tenantId, notification.ReaderNotification?.ReaderId));
                default:
                    throw new NotImplementedException(split[0]);
            }
        }
        
        /// <summary>
        /// Field 0 picks the resource key AlarmPanelConnectedState_&lt;field&gt;. An unknown state
        /// gives null from GetString, which appends nothing, leaving only the label and a trailing
        /// space. The panel itself is not named in this text.
        /// </summary>
        private async Task<string> HandleAlarmPanelStatus(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            var result = new StringBuilder();
            result.Append(Lang.Notifications.AlarmPanelStatus);
            result.Append(" ");
            result.Append(ProtectorNet.Lang.Enums.ResourceManager.GetString($"AlarmPanelConnectedState_{parts[0]}"));
            return result.ToString();
        }
        /// <summary>
        /// Expects three colon fields, each compared case-insensitively to "true": battery low, AC
        /// failed and back bell. The first two lines end with a newline and the last does not.
        /// </summary>
        private async Task<string> HandleAlarmPanelError(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');

            var result = new StringBuilder();
            result.Append(Lang.Notifications.AlarmPanelError);
            result.Append(" ");
            result.AppendLine(parts[0].ToLower() == "true" ? "Is Battery low = true": "Is Battery low = false");
            result.AppendLine(parts[1].ToLower() == "true" ? "Is AC Failed = true": "Is AC Failed = false");
            result.Append(parts[2].ToLower() == "true" ? "Is Backbell wiresed = true": "Is Backbell wiresed = false");
            return result.ToString();
        }

        /// <summary>
        /// Each of the three fields is passed through LocalizeProgrammingValue and then used as the
        /// suffix of a resource key (ProgrammingSource_, ProgrammingMode_ and ProgrammingState_). A
        /// key with no resource yields null, which prints as empty.
        /// </summary>
        private async Task<string> HandleAlarmPanelPrgramming(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            return string.Format(Notifications.AlarmPanelProgramming, await WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId),
                Enums.ResourceManager.GetString($"ProgrammingSource_{LocalizeProgrammingValue(parts[0])}"),
                Enums.ResourceManager.GetString($"ProgrammingMode_{LocalizeProgrammingValue(parts[1])}"), 
                Enums.ResourceManager.GetString($"ProgrammingState_{LocalizeProgrammingValue(parts[2])}"));
        }
        
        /// <summary>
        /// Needs five colon fields: partition, mode, forced flag, and two keypad labels. The
        /// partition is inserted as it is. The flag must be exactly "true" (case-sensitive) to
        /// select the forced-arm text; anything else selects the valid-arm text. Both keypad fields
        /// pass through WithAlarmKeypadNameAsync unchanged.
        /// </summary>
        private async Task<string> HandlePartitionArm(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            return string.Format(Notifications.AlarmPartitionArm, 
                await WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId),
                parts[0],
                Enums.ResourceManager.GetString($"PartitionMode_{LocalizeProgrammingValue(parts[1])}"),
                parts[2] == "true" ? Enums.ResourceManager.GetString("PartitionModeUserInfo_UserForcedArm"):Enums.ResourceManager.GetString("PartitionModeUserInfo_UserValidArm"),
                await WithAlarmKeypadNameAsync(tenantId, parts[3]),
                await WithAlarmKeypadNameAsync(tenantId, parts[4])
            );
        }
        /// <summary>
        /// Needs three fields. Fields 1 and 2 are both looked up under the PartitionMode_ prefix,
        /// so both must be mode names for the template to show text for them.
        /// </summary>
        private async Task<string> HandlePartitionAlarm(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');

            return string.Format(Notifications.AlarmPartitionAlarm, await WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId),
                parts[0],
                Enums.ResourceManager.GetString($"PartitionMode_{LocalizeProgrammingValue(parts[1])}"), 
                Enums.ResourceManager.GetString($"PartitionMode_{LocalizeProgrammingValue(parts[2])}"));
        }
        /// <summary>
        /// Needs two fields: the partition, inserted as it is, and a mode looked up under
        /// PartitionMode_.
        /// </summary>
        private async Task<string> HandlePartitionTrouble(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');
            
            return string.Format(Notifications.AlarmPartitionTrouble, await WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId),
                parts[0], 
                Enums.ResourceManager.GetString($"PartitionMode_{LocalizeProgrammingValue(parts[1])}"));
        }

        private async Task<string> HandlePartitionReady(Guid tenantId, StoredNotification notification) {
            var parts = notification.StateVal.Split(':');

            // The template is built by joining two resource strings, and the result is formatted
            // once. Placeholders in either part therefore share the same three arguments: the
            // panel name, field 0 and the capitalized field 1.
            var text = new StringBuilder();
            text.Append(Notifications.AlarmPartitionReady);
            text.Append(" ");
            // The no-trouble variant is chosen only when field 1, after Capitalize, equals
            // "NORMAL" exactly; any other result selects the with-trouble text.
            text.Append(parts[1].Capitalize() == "NORMAL" ? Notifications.AlarmPartitionReadyNoTrouble: Notifications.AlarmPartitionReadyWithTrouble);
            
            return string.Format(text.ToString(), await WithAlarmPanelName(tenantId, notification.AlarmPanelNotification?.AlarmPanelId),
                parts[0], 
                parts[1].Capitalize());
        }
        
        private async Task<string> HandleZoneLowBattery(Guid tenantId, StoredNotification notification) {
            return null;
        }
        /// <summary>
        /// AlarmZoneNotification is read without a null-conditional, so a notification without a
        /// zone part throws NullReferenceException here. The same holds for the tamper, open/closed
        /// and bypass handlers below.
        /// </summary>
        private async Task<string> HandleZoneFault(Guid tenantId, StoredNotification notification) {
            return string.Format(Notifications.AlarmZoneFault, await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification.AlarmZoneId));
        }

        private async Task<string> HandleZoneTamper(Guid tenantId, StoredNotification notification) {
            return string.Format(Notifications.AlarmZoneTamper, await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification.AlarmZoneId));
        }

        /// <summary>
        /// The zone state comes from the third colon field after Capitalize, forming a ZoneState_
        /// key. A value with fewer than three fields throws IndexOutOfRangeException.
        /// </summary>
        private async Task<string> HandleZoneOpenClosed(Guid tenantId, StoredNotification notification) {
            return string.Format(Notifications.AlarmZoneOpenClosed, await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification.AlarmZoneId),
                Enums.ResourceManager.GetString($"ZoneState_{notification.StateVal.Split(':')[2].Capitalize()}"));
        }

        /// <summary>
        /// The bypass state is looked up the same way as the open/closed state, from the third
        /// field under the ZoneState_ prefix. Only the outer template differs.
        /// </summary>
        private async Task<string> HandleZoneBypass(Guid tenantId, StoredNotification notification) {
            return string.Format(Notifications.AlarmZoneBypass, await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification.AlarmZoneId),
                Enums.ResourceManager.GetString($"ZoneState_{notification.StateVal.Split(':')[2].Capitalize()}"));
        }
    }
}
