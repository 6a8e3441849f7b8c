/*
 * A long-backed flag set of alarm kinds, one bit each, so several kinds can be reported together.
 */
using System;

namespace ProtectorNet.Alarm.Abstract.Enums
{
    [Flags]
    public enum AlarmSource : long
    {
        /// <summary>
        /// None is 0, the empty set; Fire | Medical is 4 + 128 = 132.
        /// </summary>
        None = 0,
        General = 1,
        Burglary = 2,
        Fire = 4,
        CarbonMonoxide = 8,
        Gas = 16,
        HighTemp = 32,
        LowTemp = 64,
        Medical = 128,
        Panic = 256,
        Waterflow = 512,
        WaterLeakage = 1024,
        Pendant = 2048,
        Tamper = 4096,
        RFJam = 8192,
        HardwareFault = 16384,
        Duress = 32768,
        PersonalEmergency = 65536,
        Holdup = 131072,
        Sprinkler = 262144,
        QuickBypass = 524288
    }
}
