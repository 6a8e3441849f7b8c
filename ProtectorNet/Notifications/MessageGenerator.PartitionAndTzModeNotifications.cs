/*
 * Builds localized notification text from a stored notification's colon-separated state value for
 * partition alarms, arming, readiness, and time zone mode changes of inputs and outputs. Each
 * method splits StateVal and picks a resource format string by its first segment. It then fills
 * that string with names looked up per tenant through the WithAlarmPartitionName, WithPanelName,
 * WithInputName and WithOutputName helpers. The alarm, arming and readiness methods throw
 * NotImplementedException on an unknown state. The two time zone methods return an empty string
 * for short values or unknown actions.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Notifications;

public partial class MessageGenerator
{
    public async Task<string> GetAlarmPartitionNotification(Guid tenantId,StoredNotification notification)
    {
        // Segment 0 is the alarm state and the rest are alarm types, so "IN_ALARM:X:Y" gives state
        // IN_ALARM with types X and Y.
        var arr = notification.StateVal.Split(':');
        // The range starts at index 1, so a value with no colon yields no types and alarmTypes
        // stays empty.
        var alarmStates = arr[1..];
        var values = alarmStates.Select((value, i) => (i, value));
        var alarmTypes = string.Empty;
        foreach (var (i, value) in values)
        {
            // The resource key comes from each type in compact title case;
            // ResourceManager.GetString returns null for a missing key, and that null appends as
            // empty text.
            var alarmType = Enums.ResourceManager.GetString("AlarmType_" + ToCompactTitleCase(value));
            // Only the last type gets no separator, so types X and Y read as "X, Y".
            if (i == alarmStates.Length - 1)
                alarmTypes += alarmType;
            else
                alarmTypes += alarmType + ", ";
        }

        switch (arr[0])
        {
            case "IN_ALARM":
                return string.Format(Lang.Notifications.AlarmPartitionAlarm, (await WithAlarmPartitionName(tenantId,
                    notification.AlarmPartitionNotification?.AlarmPartitionId)), alarmTypes);
            // The restore message takes no partition name or alarm types.
            case "NO_ALARM":
                return string.Format(Lang.Notifications.AlarmRestore);
            default:
                // An unrecognised state is reported with the state itself as the exception
                // message.
                throw new NotImplementedException(arr[0]);
        }
    }

    public async Task<string> GetAlarmPartitionArmedNotification(Guid tenantId,StoredNotification notification)
    {
        var arr = notification.StateVal.Split(':');
        // The first part is matched: the bridge sends the mode and its user text, "DISARMED:" with none.
        switch (arr[0])
        {
            // All six modes fill the same template with the partition name and a localized mode
            // label; only the label differs per case.
            case "STAY_ARMED":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_StayArmed);
            case "AWAY_ARMED_WITH_NO_ENTRY_DELAY":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_AwayArmedWithNoEntryDelay);
            case "STAY_ARMED_WITH_NO_ENTRY_DELAY":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_StayArmedWithNoEntryDelay);
            case "NIGHT_MODE_ARMED":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_NightModeArmed);
            case "DISARMED":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_Disarmed);
            case "AWAY_ARMED":
                return string.Format(Lang.Notifications.AlarmPartitionArm, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)), Enums.PartitionArmed_AwayArmed);
            default:
                // An unknown mode throws rather than producing text.
                throw new NotImplementedException(arr[0]);
        }
    }

    public async Task<string> GetAlarmPartitionReadynessNotification(Guid tenantId,StoredNotification notification)
    {
        // The whole value is matched without splitting, so a value such as "READY:x" falls to the
        // default and throws.
        var notificationText = notification.StateVal;
        switch (notificationText)
        {
            case "NOT_READY":
                return string.Format(Lang.Notifications.AlarmPartitionNotReady, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)));
            case "READY":
                return string.Format(Lang.Notifications.AlarmPartitionReady, (await WithAlarmPartitionName(tenantId,notification.AlarmPartitionNotification?.AlarmPartitionId)));
            default:
                // This throw carries no message, unlike the other two partition methods.
                throw new NotImplementedException();
        }
    }

    public async Task<string> GetTzModeNotification(Guid tenantId,StoredNotification notification)
    {
        // Values with fewer than two segments return early, because indexing segment 1 below would
        // otherwise throw.
        if (notification.StateVal.Split(':').Length < 2)
            return string.Empty;

        // The parse ignores case and runs before the action switch, so a mode name that is not an
        // InputTimeZoneMode member throws even when the action is unmatched.
        var preferredTimeZoneMode =
            ((InputTimeZoneMode)Enum.Parse(typeof(InputTimeZoneMode),
                notification.StateVal.Split(':')[1], true))
            .GetDescriptionForEnum();

        var action = notification.StateVal.Split(':')[0];

        switch (action)
        {
            case "SCHEDULE":
                // The schedule template receives five arguments: panel name, panel id, partition
                // id, input name and the mode description.
                return string.Format(Lang.Notifications.PanelDebugNotificationRelayTZModeChanged,
                    await WithPanelName(tenantId,notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId,
                    await WithInputName(tenantId,notification.InputNotification?.InputId),
                    preferredTimeZoneMode);

            case "HOLIDAY":
                return string.Format(Lang.Notifications.PanelDebugNotificationRelayHTZModeChanged,
                    await WithPanelName(tenantId,notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId,
                    await WithInputName(tenantId,notification.InputNotification?.InputId),
                    preferredTimeZoneMode);
            default:
                // Unknown actions produce empty text instead of an exception.
                return string.Empty;
        }
    }

    public async Task<string> GetHTzModeNotification(Guid tenantId,StoredNotification notification)
    {
        if (notification.StateVal.Split(':').Length < 2)
            return string.Empty;

        // This is the same parse as the input version but against OutputTimeZoneMode, with the
        // same throw on an unknown name.
        var preferredTimeZoneMode =
            ((OutputTimeZoneMode)Enum.Parse(typeof(OutputTimeZoneMode),
                notification.StateVal.Split(':')[1], true))
            .GetDescriptionForEnum();

        var action = notification.StateVal.Split(':')[0];

        switch (action)
        {
            // The action template takes only three arguments: panel name, output name and mode,
            // with no panel or partition id.
            case "ACTION":
                return string.Format(Lang.Notifications.PanelDebugNotificationRelayTZModeChangedByAction, await WithPanelName(tenantId,notification.PanelNotification?.PanelId), await WithOutputName(tenantId,notification.OutputNotification?.OutputId), preferredTimeZoneMode);
            case "SCHEDULE":
                // Schedule and holiday reuse the input version's templates, with the output name
                // in the slot the input name fills there.
                return string.Format(Lang.Notifications.PanelDebugNotificationRelayTZModeChanged, await WithPanelName(tenantId,notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, await WithOutputName(tenantId,notification.OutputNotification?.OutputId), preferredTimeZoneMode);
            case "HOLIDAY":
                return string.Format(Lang.Notifications.PanelDebugNotificationRelayHTZModeChanged, await WithPanelName(tenantId,notification.PanelNotification?.PanelId), notification.PanelNotification?.PanelId, notification.PartitionId, await WithOutputName(tenantId,notification.OutputNotification?.OutputId), preferredTimeZoneMode);
            default:
                return string.Empty;
        }
    }
}
