/*
 * Translates between the platform's alarm enums and the SDK's security enums in both directions,
 * using extension methods on each enum. Alarm sources and arm states each get a pair of static
 * methods. The To direction sends a platform value to the SDK and throws for any value it does not
 * list. The From direction reads an SDK value back and returns null for anything it does not
 * recognise. No state is held, so the methods can be called in any order.
 */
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
    /// <summary>
    /// Picks the SDK alarm type for a platform alarm source; only the plain alarm variant is ever
    /// produced, never a restore variant.
    /// </summary>
    public static AlarmType ToRENBELIX(this AlarmSource alarm)
    {
        // Each of the twenty listed sources has exactly one arm. Any other value, including an
        // integer cast to the enum outside its named members, reaches the discard arm and throws
        // NotImplementedException rather than returning a default. For example, AlarmSource.Tamper
        // yields AlarmType.Tamper_Alarm, and FromRENBELIX maps that back to AlarmSource.Tamper.
        return alarm switch
        {
            AlarmSource.General => AlarmType.General_Alarm,
            AlarmSource.Burglary => AlarmType.Burglary_Alarm,
            AlarmSource.Fire => AlarmType.Fire_Alarm,
            AlarmSource.CarbonMonoxide => AlarmType.CO_Alarm,
            AlarmSource.Gas => AlarmType.Gas_Alarm,
            AlarmSource.HighTemp => AlarmType.High_Temperature_Alarm,
            AlarmSource.LowTemp => AlarmType.Low_Temperature_Alarm,
            AlarmSource.Medical => AlarmType.Medical_Alarm,
            AlarmSource.Panic => AlarmType.Panic_Alarm,
            AlarmSource.Waterflow => AlarmType.Waterflow_Alarm,
            AlarmSource.WaterLeakage => AlarmType.Water_Leakage_Alarm,
            AlarmSource.Pendant => AlarmType.Pendant_Alarm,
            AlarmSource.Tamper => AlarmType.Tamper_Alarm,
            AlarmSource.RFJam => AlarmType.RF_Jam_Alarm,
            AlarmSource.HardwareFault => AlarmType.Hardware_Fault_Alarm,
            AlarmSource.Duress => AlarmType.Duress_Alarm,
            AlarmSource.PersonalEmergency => AlarmType.Personal_Emergency_Alarm,
            AlarmSource.Holdup => AlarmType.Holdup_Alarm,
            AlarmSource.Sprinkler => AlarmType.Sprinkler_Alarm,
            AlarmSource.QuickBypass => AlarmType.Quick_Bypass_Alarm,
            _ => throw new NotImplementedException($"Not implemented AlarmSource {alarm}")
        };
    }

    /// <summary>
    /// Returns null for SDK types with no platform source, including any flag combination not
    /// listed.
    /// </summary>
    public static AlarmSource? FromRENBELIX(this AlarmType alarm)
    {
        // An alarm and its restore collapse to the same source, so the result does not say whether
        // the event started or cleared; for example, both Fire_Alarm and Fire_Alarm_Restore give
        // AlarmSource.Fire. A source added to ToRENBELIX needs an arm here too, or its round trip
        // comes back as null.
        return alarm switch
        {
            AlarmType.General_Alarm or AlarmType.General_Alarm_Restore => AlarmSource.General,
            AlarmType.Burglary_Alarm or AlarmType.Burglary_Alarm_Restore => AlarmSource.Burglary,
            AlarmType.Fire_Alarm or AlarmType.Fire_Alarm_Restore => AlarmSource.Fire,
            AlarmType.CO_Alarm or AlarmType.CO_Alarm_Restore => AlarmSource.CarbonMonoxide,
            AlarmType.Gas_Alarm or AlarmType.Gas_Alarm_Restore => AlarmSource.Gas,
            AlarmType.High_Temperature_Alarm or AlarmType.High_Temperature_Alarm_Restore => AlarmSource.HighTemp,
            AlarmType.Low_Temperature_Alarm or AlarmType.Low_Temperature_Alarm_Restore => AlarmSource.LowTemp,
            AlarmType.Medical_Alarm or AlarmType.Medical_Alarm_Restore => AlarmSource.Medical,
            AlarmType.Panic_Alarm or AlarmType.Panic_Alarm_Restore => AlarmSource.Panic,
            AlarmType.Waterflow_Alarm or AlarmType.Waterflow_Alarm_Restore => AlarmSource.Waterflow,
            AlarmType.Water_Leakage_Alarm or AlarmType.Water_Leakage_Alarm_Restore => AlarmSource.WaterLeakage,
            AlarmType.Pendant_Alarm or AlarmType.Pendant_Alarm_Restore => AlarmSource.Pendant,
            AlarmType.Tamper_Alarm or AlarmType.Tamper_Alarm_Restore => AlarmSource.Tamper,
            AlarmType.RF_Jam_Alarm or AlarmType.RF_Jam_Alarm_Restore => AlarmSource.RFJam,
            AlarmType.Hardware_Fault_Alarm or AlarmType.Hardware_Fault_Alarm_Restore => AlarmSource.HardwareFault,
            AlarmType.Duress_Alarm or AlarmType.Duress_Alarm_Restore => AlarmSource.Duress,
            AlarmType.Personal_Emergency_Alarm or AlarmType.Personal_Emergency_Alarm_Restore => AlarmSource.PersonalEmergency,
            AlarmType.Holdup_Alarm or AlarmType.Holdup_Alarm_Restore => AlarmSource.Holdup,
            AlarmType.Sprinkler_Alarm or AlarmType.Sprinkler_Alarm_Restore => AlarmSource.Sprinkler,
            AlarmType.Quick_Bypass_Alarm or AlarmType.Quick_Bypass_Alarm_Restore => AlarmSource.QuickBypass,
            _ => null
        };
    }
}

/// <summary>
/// Maps platform arm states to SDK partition states and back.
/// </summary>
public static class AlarmArmStateExtensions
{
    /// <summary>
    /// Picks the SDK partition state for a platform arm state; each listed platform state sends one
    /// fixed SDK variant, so Away becomes ArmedAway rather than ArmedAwayInstant.
    /// </summary>
    public static PartitionArmedState ToRENBELIX(this ArmedAlarmState state)
    {
        // Stay is sent as the instant stay variant and Night as the plain night variant; any
        // unlisted state throws NotImplementedException rather than falling back to Disarmed.
        return state switch
        {
            ArmedAlarmState.Away => PartitionArmedState.ArmedAway,
            ArmedAlarmState.Stay => PartitionArmedState.ArmedStayInstant,
            ArmedAlarmState.Night => PartitionArmedState.ArmedStayNight,
            ArmedAlarmState.Disarmed => PartitionArmedState.Disarmed,
            _ => throw new NotImplementedException($"Not implemented AlarmArmState {state}")
        };
    }

    /// <summary>
    /// Several SDK away, stay and night variants collapse into one platform state, so a round trip can
    /// change the SDK value; unlisted states give null.
    /// </summary>
    public static ArmedAlarmState? FromRENBELIX(this PartitionArmedState state)
    {
        // Each of the four values ToRENBELIX emits maps back to the state it came from, so
        // platform-to-SDK-to-platform round trips are stable. The reverse is not: ArmedStayDelayed
        // reads as Stay, which ToRENBELIX then sends as ArmedStayInstant.
        return state switch
        {
            PartitionArmedState.ArmedAway => ArmedAlarmState.Away,
            PartitionArmedState.ArmedAwayInstant => ArmedAlarmState.Away,
            PartitionArmedState.ArmedStayInstant => ArmedAlarmState.Stay,
            PartitionArmedState.ArmedStayDelayed => ArmedAlarmState.Stay,
            PartitionArmedState.ArmedStayNight => ArmedAlarmState.Night,
            PartitionArmedState.ArmedStayNightInstant => ArmedAlarmState.Night,
            PartitionArmedState.Disarmed => ArmedAlarmState.Disarmed,
            _ => null
        };
    }
}
