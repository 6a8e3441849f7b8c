/*
 * Turns a stored notification's StateVal into a localized sentence about an alarm partition or
 * alarm zone. Each method matches the state text against its known values and takes the matching
 * format string from Lang.Notifications. It resolves the partition or zone name for the tenant
 * with WithAlarmPartitionName or WithAlarmZoneName, then fills the placeholders with
 * string.Format. An unrecognized state throws NotImplementedException. Only the in-alarm method
 * reads parts of the value; the others match it whole.
 */
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.Notifications;

public partial class MessageGenerator
{
    /// <summary>
    /// Maps a partition's trouble state to the trouble or no-trouble message. The match is on the
    /// whole StateVal, so a value carrying extra ';'-separated parts falls to the default and
    /// throws.
    /// </summary>
    async Task<string> GetAlarmPartitionStateString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(';');

        switch (notification.StateVal)
        {
            case "TROUBLEPRESENT":
            {
                var desc = Lang.Notifications.AlarmPartitionTrouble;
                // When AlarmPartitionNotification is null, the ?. passes a null id to the name
                // lookup.
                var alarmPartitionName = await WithAlarmPartitionName(tenantId, notification.AlarmPartitionNotification?.AlarmPartitionId);

                return string.Format(desc, alarmPartitionName);
            }
            case "NO_TROUBLEPRESENT":
            {
                var desc = Lang.Notifications.AlarmPartitionNoTrouble;
                var alarmPartitionName = await WithAlarmPartitionName(tenantId, notification.AlarmPartitionNotification?.AlarmPartitionId);

                return string.Format(desc, alarmPartitionName);
            }
            default:
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Both open and closed use the same format, with the zone name as {0} and the localized open
    /// or closed word as {1}.
    /// </summary>
    async Task<string> GetAlarmZoneStateString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(':');

        switch (notification.StateVal)
        {
            case "CLOSED":
            {
                var desc = Lang.Notifications.AlarmZoneStateOpenClosed;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName, Lang.Enums.ZoneOpenClose_ZoneClosed);
            }
            case "OPEN":
            {
                var desc = Lang.Notifications.AlarmZoneStateOpenClosed;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName, Lang.Enums.ZoneOpenClose_ZoneOpen);
            }
            default:
            {
                // The exception message is the text before the first ':', or the whole value if it
                // has no ':'.
                throw new NotImplementedException(stateArray[0]);
            }
        }
    }

    /// <summary>
    /// Maps a zone's tamper state to the tamper or no-tamper message, with the zone name as the
    /// only placeholder.
    /// </summary>
    async Task<string> GetAlarmZoneTamperString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(';');

        switch (notification.StateVal)
        {
            case "TAMPER":
            {
                var desc = Lang.Notifications.AlarmZoneTamper;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            case "NO_TAMPER":
            {
                var desc = Lang.Notifications.AlarmZoneNoTamper;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            default:
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Maps a zone's fault state to the fault or no-fault message. Any other value, including an
    /// empty one, throws.
    /// </summary>
    async Task<string> GetAlarmZoneFaultString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(';');

        switch (notification.StateVal)
        {
            case "FAULT":
            {
                var desc = Lang.Notifications.AlarmZoneFault;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            case "NO_FAULT":
            {
                var desc = Lang.Notifications.AlarmZoneNoFault;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            default:
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Maps a zone's battery state to the low-battery or charged message. A value such as "CHARGED"
    /// matches only if it is exactly that text.
    /// </summary>
    async Task<string> GetAlarmZoneLowBatteryString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(';');

        switch (notification.StateVal)
        {
            case "LOW_BATTERY":
            {
                var desc = Lang.Notifications.AlarmZoneLowBattery;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            case "CHARGED":
            {
                var desc = Lang.Notifications.AlarmZoneBatteryCharged;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            default:
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Maps a zone's bypass state to the bypassed or not-bypassed message. The unmatched value's
    /// first ':'-separated part goes into the exception message.
    /// </summary>
    async Task<string> GetAlarmZoneStateBypassedString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(':');

        switch (notification.StateVal)
        {
            case "NOT_BYPASSED":
            {
                var desc = Lang.Notifications.AlarmZoneStateNotBypassed;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            case "BYPASSED":
            {
                var desc = Lang.Notifications.AlarmZoneStateBypassed;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                return string.Format(desc, alarmZoneName);
            }
            default:
            {
                throw new NotImplementedException(stateArray[0]);
            }
        }
    }

    /// <summary>
    /// Reads StateVal as "STATE:TYPE:TYPE…", where the first part selects the message and each
    /// later part names an active alarm type. For example, "IN_ALARM:A:B" yields the two localized
    /// type names joined as "X, Y" and inserted after the zone name.
    /// </summary>
    async Task<string> GetAlarmZoneInAlarmStateString(Guid tenantId, StoredNotification notification)
    {
        var stateArray = notification.StateVal.Split(':');
        // With no ':' in the value, this range is empty, so the type list stays an empty string.
        var alarmTypes = stateArray[1..];

        var active = string.Empty;
        foreach (var (i, value) in alarmTypes.Select((value, i) => (i, value)))
        {
            // Each type is looked up under the key "AlarmType_" plus its compact title-case form.
            // GetString returns null for a missing key, which concatenates as nothing, though the
            // ", " separator is still added.
            var alarmZoneType = Lang.Enums.ResourceManager.GetString($"AlarmType_{ToCompactTitleCaseKey(value)}");

            // Only the last type goes in without a trailing separator, so the list never ends in a
            // comma.
            if (i == alarmTypes.Length - 1)
            {
                active += alarmZoneType;
            }
            else
            {
                active += alarmZoneType + ", ";
            }
        }

        string result;
        switch (stateArray[0])
        {
            case "NO_ALARM":
            {
                // The restore message takes no arguments, so no zone name is looked up and the
                // type list is ignored.
                result = string.Format(Lang.Notifications.AlarmRestore);
                
                break;
            }
            case "IN_ALARM":
            {
                var desc = Lang.Notifications.AlarmZoneAlarm;
                var alarmZoneName = await WithAlarmZoneName(tenantId, notification.AlarmZoneNotification?.AlarmZoneId);

                result = string.Format(desc, alarmZoneName, active);
                
                break;
            }
            default:
            {
                // Any first part other than the two known states throws, after the type names have
                // already been built.
                throw new NotImplementedException(stateArray[0]);
            }
        }

        return result;
    }
}
