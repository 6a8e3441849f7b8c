using System;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using ArmedAlarmState = ProtectorNet.Alarm.Abstract.Enums.AlarmArmState;
using AlarmSource = ProtectorNet.Alarm.Abstract.Enums.AlarmSource;
using RENBELIXAlarmType = BRAVEBEX.RENBELIX_InteractiveSDK.Security.AlarmType;
using RENBELIXArmedState = BRAVEBEX.RENBELIX_InteractiveSDK.Security.PartitionArmedState;


namespace App.RENBELIXServer.SDK;

/// <summary>
/// Maps platform alarm sources to SDK alarm types and back; the two directions must stay in step.
/// </summary>
public static class AlarmSourceExtensions
{
    public static AlarmType ToRENBELIX(this AlarmSource alarm)
    {
        return alarm switch
        {
            AlarmSource.ZoneAlarm => (AlarmType)0x100,
            AlarmSource.ZoneTamper => AlarmType.ZoneTamper,
            AlarmSource.ZoneFault => AlarmType.ZoneFault,
            AlarmSource.ZoneBypass => AlarmType.ZoneTamper | AlarmType.ZoneFault,
            AlarmSource.SirenTamper => AlarmType.SirenTamper,
            AlarmSource.SystemTamper => AlarmType.SystemTamper,
            AlarmSource.SystemFault => AlarmType.SystemFault,
            AlarmSource.SystemBypass => AlarmType.SystemTamper | AlarmType.SystemFault,
            AlarmSource.Fire => AlarmType.Fire,
            AlarmSource.Carbon => AlarmType.Carbon,
            AlarmSource.Panic => AlarmType.Panic,
            AlarmSource.GuardPanic => AlarmType.Duress,
            AlarmSource.GuardFire => AlarmType.GuardFire,
            AlarmSource.GuardTimeOut => AlarmType.GuardTimeout,
            AlarmSource.Emergency => AlarmType.Emergency,
            AlarmSource.Medical => AlarmType.Medical,
            AlarmSource.Intermission => AlarmType.Intermission,
            AlarmSource.Pending => AlarmType.Pending,
            AlarmSource.Auxiliary => AlarmType.Auxiliary,
            _ => throw new NotImplementedException($"Not implemented AlarmSource {alarm}")
        };
    }

    /// <summary>
    /// Returns null for SDK types with no platform source, including any flag combination not
    /// listed.
    /// </summary>
    public static AlarmSource? FromRENBELIX(this AlarmType alarm)
    {
        return alarm switch
        {
            (AlarmType)0x100 => AlarmSource.ZoneAlarm,
            AlarmType.ZoneTamper => AlarmSource.ZoneTamper,
            AlarmType.ZoneFault => AlarmSource.ZoneFault,
            AlarmType.ZoneTamper | AlarmType.ZoneFault => AlarmSource.ZoneBypass,
            AlarmType.SirenTamper => AlarmSource.SirenTamper,
            AlarmType.SystemTamper => AlarmSource.SystemTamper,
            AlarmType.PanelTamper => AlarmSource.SystemTamper,
            AlarmType.SystemFault => AlarmSource.SystemFault,
            AlarmType.SystemTamper | AlarmType.SystemFault => AlarmSource.SystemBypass,
            AlarmType.Fire => AlarmSource.Fire,
            AlarmType.Carbon => AlarmSource.Carbon,
            AlarmType.Panic => AlarmSource.Panic,
            AlarmType.Duress => AlarmSource.GuardPanic,
            AlarmType.GuardFire => AlarmSource.GuardFire,
            AlarmType.GuardTimeout => AlarmSource.GuardTimeOut,
            AlarmType.Emergency => AlarmSource.Emergency,
            AlarmType.Medical => AlarmSource.Medical,
            AlarmType.Intermission => AlarmSource.Intermission,
            AlarmType.Pending => AlarmSource.Pending,
            AlarmType.Auxiliary => AlarmSource.Auxiliary,
            _ => null
        };
    }
}

/// <summary>
/// Maps platform arm states to SDK partition states and back.
/// </summary>
public static class AlarmArmStateExtensions
{
    public static PartitionArmedState ToRENBELIX(this ArmedAlarmState state)
    {
        return state switch
        {
            ArmedAlarmState.Away => PartitionArmedState.ArmedAway,
            ArmedAlarmState.Stay => PartitionArmedState.ArmedStayInstant,
            ArmedAlarmState.Night => PartitionArmedState.ArmedStayNight,
            ArmedAlarmState.Disarm => PartitionArmedState.Disarmed,
            _ => throw new NotImplementedException($"Not implemented AlarmArmState {state}")
        };
    }

    /// <summary>
    /// Several SDK stay and night variants collapse into one platform state, so a round trip can
    /// change the SDK value; unlisted states give null.
    /// </summary>
    public static ArmedAlarmState? FromRENBELIX(this PartitionArmedState state)
    {
        return state switch
        {
            PartitionArmedState.ArmedAway => ArmedAlarmState.Away,
            PartitionArmedState.ArmedStayInstant => ArmedAlarmState.Stay,
            PartitionArmedState.ArmedStayDelayed => ArmedAlarmState.Stay,
            PartitionArmedState.ArmedStayNight => ArmedAlarmState.Night,
            PartitionArmedState.ArmedStayNightInstant => ArmedAlarmState.Night,
            PartitionArmedState.Disarmed => ArmedAlarmState.Disarm,
            _ => null
        };
    }
}
