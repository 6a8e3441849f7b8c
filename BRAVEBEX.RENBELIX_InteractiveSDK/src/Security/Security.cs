using System;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    #region Enumerations

    /// <summary>
    /// Enumeration for Virtual Zone Status : Low Battery state.
    /// </summary>
    public enum VirtualZoneStatusLowBatteryState : int
    {
        /// <summary>
        /// Every enum keeps the same numbering, with -1 for not available, 0 for unknown and 1 or 2
        /// for a state. The int values are explicit, so casts to and from int depend on them and
        /// must not be renumbered.
        /// </summary>
        Not_Available = -1,
        /// <summary>
        /// Unknown is 0, so default(T) and any uninitialised field or array slot of these enum
        /// types reads as Unknown rather than a real state.
        /// </summary>
        Unknown = 0,
        No_Low_Battery = 1,
        Low_Battery = 2
    }
    /// <summary>
    /// Enumeration for Virtual Zone Status : Open state.
    /// </summary>
    public enum VirtualZoneStatusOpenState : int
    {
        Not_Available = -1,
        Unknown = 0,
        Closed = 1,
        Opened = 2
    }
    /// <summary>
    /// Enumeration for Virtual Zone Status : Tamper state.
    /// </summary>
    public enum VirtualZoneStatusTamperState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_Tamper = 1,
        Tamper = 2
    }
    /// <summary>
    /// Enumeration for Zone Alarm In Memory state.
    /// </summary>
    public enum ZoneAlarmInMemoryState : int
    {
        Not_Available = -1,
        Unknown = 0,
        /// <summary>
        /// Unlike most enums here, 1 is the set condition and 2 the cleared one, so code that
        /// treats 1 as "normal" reads this enum backwards.
        /// </summary>
        Alarm_In_Memory = 1,
        No_Alarm_In_Memory = 2
    }
    /// <summary>
    /// Enumeration for Zone Alarm state.
    /// </summary>
    public enum ZoneAlarmState : int
    {
        Not_Available = -1,
        Unknown = 0,
        Not_InAlarm = 1,
        InAlarm = 2,
        // Names of the newer SDK surface that the bridge calls.
        NoAlarm = Not_InAlarm,
    }
    /// <summary>
    /// Enumeration for Zone Attributes Bypass Enable state.
    /// </summary>
    public enum ZoneAttributesBypassEnableState : int
    {
        Not_Available = -1,
        Unknown = 0,
        /// <summary>
        /// As with the alarm-in-memory enum, 1 is the enabled (set) condition and 2 the disabled
        /// one.
        /// </summary>
        BypassEnable_Enabled = 1,
        BypassEnable_Disabled = 2,
        // Names of the newer SDK surface that the bridge calls.
        On = BypassEnable_Enabled,
        Off = BypassEnable_Disabled,
        Bypassable = BypassEnable_Enabled,
    }
    /// <summary>
    /// Enumeration for Zone Attributes Chime Function state.
    /// </summary>
    public enum ZoneAttributesChimeFunctionState : int
    {
        Not_Available = -1,
        Unknown = 0,
        /// <summary>
        /// Enabled is 1 and disabled is 2, the reverse of the pattern where 2 marks the active
        /// condition.
        /// </summary>
        ChimeFunction_Enabled = 1,
        ChimeFunction_Disabled = 2,
        // Names of the newer SDK surface that the bridge calls.
        On = ChimeFunction_Enabled,
        Off = ChimeFunction_Disabled,
    }
    /// <summary>
    /// Enumeration for Zone Bypass state.
    /// </summary>
    public enum ZoneBypassState : int
    {
        Not_Available = -1,
        Unknown = 0,
        Not_Bypassed = 1,
        Bypassed = 2,
        // Names of the newer SDK surface that the bridge calls.
        NotBypassed = Not_Bypassed,
    }
    /// <summary>
    /// Enumeration for Zone Delinquency state.
    /// </summary>
    public enum ZoneDelinquencyState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_Delinquency = 1,
        Delinquency = 2
    }
    /// <summary>
    /// Enumeration for Zone Fault state.
    /// </summary>
    public enum ZoneFaultState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_Fault = 1,
        /// <summary>
        /// A cast from an int outside -1 to 2 still succeeds and gives an unnamed value, so such
        /// values need a range check.
        /// </summary>
        Fault = 2,
        // Names of the newer SDK surface that the bridge calls.
        NoFault = No_Fault,
    }
    /// <summary>
    /// Enumeration for Zone Low Battery state.
    /// </summary>
    public enum ZoneLowBatteryState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_LowBattery = 1,
        LowBattery = 2,
        // Names of the newer SDK surface that the bridge calls.
        NormalBattery = No_LowBattery,
    }
    /// <summary>
    /// Enumeration for Zone Low Sensitivity state.
    /// </summary>
    public enum ZoneLowSensitivityState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_LowSensitivityTrouble = 1,
        LowSensitivityTrouble = 2
    }
    /// <summary>
    /// Enumeration for Zone Open/Close state.
    /// </summary>
    public enum ZoneOpenCloseState : int
    {
        Not_Available = -1,
        Unknown = 0,
        ZoneClosed = 1,
        ZoneOpen = 2,
        // Names of the newer SDK surface that the bridge calls.
        Close = ZoneClosed,
        Open = ZoneOpen,
    }
    /// <summary>
    /// Enumeration for Zone Tamper state.
    /// </summary>
    public enum ZoneTamperState : int
    {
        Not_Available = -1,
        Unknown = 0,
        No_TamperPresent = 1,
        TamperPresent = 2,
        // Names of the newer SDK surface that the bridge calls.
        NoTamper = No_TamperPresent,
        Tamper = TamperPresent,
    }

    #endregion Enumerations

}
