/*
 * Translates alarm kinds between the server's AlarmSource and the panel SDK's AlarmType in both
 * directions. The outgoing direction is strict and throws for a kind it does not list, while the
 * incoming direction is lenient and returns null, so callers must handle both outcomes. Every kind
 * that ToRENBELIX sends comes back to itself through FromRENBELIX, so a round trip from AlarmSource is
 * lossless.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using System;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;


namespace App.RENBELIXServer.SDK
{
    /// <summary>
    /// Both maps are fixed switch tables. Adding a kind means adding an arm to each of them, or
    /// ToRENBELIX throws and FromRENBELIX returns null for it.
    /// </summary>
    public static class AlarmSourceExtensions
    {

        /// <summary>
        /// Maps one to one, and every unlisted AlarmSource throws NotImplementedException instead
        /// of falling back to a default. For example, GasAlarm becomes UserOutput3 while GasAlarm2
        /// becomes UserOutputCode25, and ContactInput always becomes UserOutput1.
        /// </summary>
        public static AlarmType ToRENBELIX(this AlarmSource alarm) => alarm switch
        {
            AlarmSource.FireAlarm => AlarmType.FireAlarm,
            AlarmSource.UserDuress => AlarmType.DuressAlarmUser1,
            AlarmSource.SosAlarm => AlarmType.UserPanicEmergencyAlarm,
            AlarmSource.MurderAlarm => AlarmType.UserPanicMedicalAlarm,
            AlarmSource.ExclamationMarkAlarm => AlarmType.UserPanicPoliceAlarm,
            AlarmSource.ContactInput => AlarmType.UserOutput1,
            AlarmSource.MotionAlarm => AlarmType.UserOutput2,
            AlarmSource.GasAlarm => AlarmType.UserOutput3,
            AlarmSource.GarageOpenedPerm => AlarmType.UserOutput4,
            AlarmSource.DoorOpenedPerm => AlarmType.UserOutput5,
            AlarmSource.WindowOpenedPerm => AlarmType.UserOutput6,
            AlarmSource.PanicAlarm => AlarmType.UserOutput7,
            AlarmSource.GenericAlarm => AlarmType.UserOutput8,
            AlarmSource.UPSGSMLostedPower => AlarmType.PanelBatteryLowAndBellFault,
            AlarmSource.UPSPoweredOn => AlarmType.PanelBatteryLowTrouble,
            AlarmSource.GasAlarm2 => AlarmType.UserOutputCode25,
            AlarmSource.WaterLeak => AlarmType.UserOutputCode26,
            AlarmSource.WaterSensitivity => AlarmType.UserOutputCode27,
            AlarmSource.WaterTooLow => AlarmType.UserOutputCode28,
            _ => throw new NotImplementedException($"Not implemented AlarmSource {alarm}")
        };

        /// <summary>
        /// Each type is matched both alone and combined with Bell by bitwise OR, so UserOutput2 |
        /// Bell still gives MotionAlarm. Arms compare the whole value, so any other extra flag, or
        /// two alarm types ORed together, reaches the default and yields null. Both UserOutput1 and
        /// UserOutputCode32 give ContactInput, which makes this direction many-to-one.
        /// </summary>
        public static AlarmSource? FromRENBELIX(this AlarmType alarm) => alarm switch
        {
            AlarmType.FireAlarm => AlarmSource.FireAlarm,
            AlarmType.FireAlarm | AlarmType.Bell => AlarmSource.FireAlarm,
            AlarmType.DuressAlarmUser1 => AlarmSource.UserDuress,
            AlarmType.DuressAlarmUser1 | AlarmType.Bell => AlarmSource.UserDuress,
            AlarmType.UserPanicEmergencyAlarm => AlarmSource.SosAlarm,
            AlarmType.UserPanicEmergencyAlarm | AlarmType.Bell => AlarmSource.SosAlarm,
            AlarmType.UserPanicMedicalAlarm => AlarmSource.MurderAlarm,
            AlarmType.UserPanicMedicalAlarm | AlarmType.Bell => AlarmSource.MurderAlarm,
            AlarmType.UserPanicPoliceAlarm => AlarmSource.ExclamationMarkAlarm,
            AlarmType.UserPanicPoliceAlarm | AlarmType.Bell => AlarmSource.ExclamationMarkAlarm,
            AlarmType.UserOutput1 => AlarmSource.ContactInput,
            AlarmType.UserOutput1 | AlarmType.Bell => AlarmSource.ContactInput,
            AlarmType.UserOutputCode32 => AlarmSource.ContactInput,
            AlarmType.UserOutputCode32 | AlarmType.Bell => AlarmSource.ContactInput,
            AlarmType.UserOutput2 => AlarmSource.MotionAlarm,
            AlarmType.UserOutput2 | AlarmType.Bell => AlarmSource.MotionAlarm,
            AlarmType.UserOutput3 => AlarmSource.GasAlarm,
            AlarmType.UserOutput3 | AlarmType.Bell => AlarmSource.GasAlarm,
            AlarmType.UserOutput4 => AlarmSource.GarageOpenedPerm,
            AlarmType.UserOutput4 | AlarmType.Bell => AlarmSource.GarageOpenedPerm,
            AlarmType.UserOutput5 => AlarmSource.DoorOpenedPerm,
            AlarmType.UserOutput5 | AlarmType.Bell => AlarmSource.DoorOpenedPerm,
            AlarmType.UserOutput6 => AlarmSource.WindowOpenedPerm,
            AlarmType.UserOutput6 | AlarmType.Bell => AlarmSource.WindowOpenedPerm,
            AlarmType.UserOutput7 => AlarmSource.PanicAlarm,
            AlarmType.UserOutput7 | AlarmType.Bell => AlarmSource.PanicAlarm,
            AlarmType.UserOutput8 => AlarmSource.GenericAlarm,
            AlarmType.UserOutput8 | AlarmType.Bell => AlarmSource.GenericAlarm,
            AlarmType.PanelBatteryLowAndBellFault => AlarmSource.UPSGSMLostedPower,
            AlarmType.PanelBatteryLowAndBellFault | AlarmType.Bell => AlarmSource.UPSGSMLostedPower,
            AlarmType.PanelBatteryLowTrouble => AlarmSource.UPSPoweredOn,
            AlarmType.PanelBatteryLowTrouble | AlarmType.Bell => AlarmSource.UPSPoweredOn,
            AlarmType.UserOutputCode25 => AlarmSource.GasAlarm2,
            AlarmType.UserOutputCode25 | AlarmType.Bell => AlarmSource.GasAlarm2,
            AlarmType.UserOutputCode26 => AlarmSource.WaterLeak,
            AlarmType.UserOutputCode26 | AlarmType.Bell => AlarmSource.WaterLeak,
            AlarmType.UserOutputCode27 => AlarmSource.WaterSensitivity,
            AlarmType.UserOutputCode27 | AlarmType.Bell => AlarmSource.WaterSensitivity,
            AlarmType.UserOutputCode28 => AlarmSource.WaterTooLow,
            AlarmType.UserOutputCode28 | AlarmType.Bell => AlarmSource.WaterTooLow,
            _ => null,
        };
    }
}
