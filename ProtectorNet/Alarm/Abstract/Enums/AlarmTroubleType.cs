/*
 * A long-backed flag set of panel and device trouble conditions, to be combined with bitwise OR.
 * It is split into two blocks: one runs from DeviceTamper to GSM, and the other starts again at
 * Ethernet.
 */
using System;

namespace ProtectorNet.Alarm.Abstract.Enums
{
    [Flags]
    public enum AlarmTroubleType : long
    {
        /// <summary>
        /// None, 0, means no trouble. FailureToComm | DeviceAC is 0x10 | 0x100 = 0x110.
        /// </summary>
        None = 0x0,
        DeviceTamper = 0x1,
        DeviceFault = 0x2,
        DeviceLowBattery = 0x4,
        DeviceDelinquency = 0x8,
        FailureToComm = 0x10,
        GSIPReceiver = 0x20,
        AllReceiverNotAvailable = 0x40,
        AllReceiverSupervision = 0x80,
        DeviceAC = 0x100,
        DeviceLowSensitivity = 0x200,
        DeviceInternalFault = 0x400,
        RFNetworkNotNetworked = 0x800,
        DeviceMask = 0x1000,
        PowerUnitFailure = 0x2000,
        Overcurrent = 0x4000,
        ServiceRequest = 0x8000,
        Communications = 0x10000,
        Bell = 0x20000, // i.e. no bell, bell disconnected
        RFJam = 0x40000,
        Fire = 0x80000,
        CO = 0x100000,
        GroundFault = 0x200000,
        OutputFault = 0x400000, // i.e. open or shorted bell wires
        TLM = 0x800000, // Telephone line monitor fault
        PrinterOffline = 0x1000000,
        TimeDate = 0x2000000,
        Configuration = 0x4000000,
        WarmStart = 0x8000000,
        USBWiFi = 0x10000000,
        CriticalShutdown = 0x20000000,
        SIMLock = 0x40000000,
        GSM = 0x80000000, // i.e. No SIM or disconnected
        /// <summary>
        /// From here the values start again at 0x1, so they share bits with the first block.
        /// Ethernet equals DeviceTamper and PartitionLimitExceed equals SIMLock, so HasFlag, a
        /// switch or ToString cannot tell the two apart. Code has to know which block a mask came
        /// from before it can read it.
        /// </summary>
        Ethernet = 0x1,
        ModuleSupervisory = 0x2,
        ModuleTamper = 0x4,
        ModuleAC = 0x8,
        ModuleLowBattery = 0x10,
        BatteryMissing = 0x20, // i.e. not connected
        BatteryCharger = 0x40,
        BusLowVoltage = 0x80,
        BusFault = 0x100,
        AUX = 0x200,
        FirmwareUpgradeFault = 0x400,
        DefaultCode = 0x800,
        DuplicatedCode = 0x1000,
        Gas = 0x2000,
        Heat = 0x4000,
        Freeze = 0x8000,
        Probe = 0x10000,
        Smoke = 0x20000,
        RadioSIM = 0x40000,
        ModuleBatteryDisconnected = 0x80000,
        RadioLowSignal = 0x100000,
        GSMNetwork = 0x200000,
        IPRemoteServer = 0x400000,
        LowInputVoltage = 0x800000,
        OutputLow = 0x1000000,
        ModuleBattery2LowVoltage = 0x2000000,
        ModuleBattery2Missing = 0x4000000,
        ModuleAUX2 = 0x8000000,
        LimitExceed = 0x10000000,
        ZoneLimitExceed = 0x20000000,
        PartitionLimitExceed = 0x40000000
    }
}
