/*
 * Holds a snapshot of one lock's state as mutable flags for lockdown, passage, lockout and the
 * unlocked passage modes, plus battery, voltage, lock function and lock clock values.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public sealed class LockStatusDto
{
    public bool IndividualLockdown { get; set; }
    public bool IndividualPassage { get; set; }
    public bool EmergencyLockdown { get; set; }
    public bool EmergencyPassage { get; set; }
    public bool LockoutState { get; set; }
    public bool ClockResetDetected { get; set; }
    public bool ThumbTurnPresent { get; set; }
    public bool RemoteUnlockEnabled { get; set; }
    public bool UnlockedPassageModeDeadboltUnlock { get; set; }
    public bool UnlockedPassageModeLockOpen { get; set; }
    public bool UnlockedPassageModeAccessSchedule { get; set; }
    public bool UnlockedManualPassageMode { get; set; }
    public bool UnlockedRemotePassageMode { get; set; }
    public bool UnlockedPassageModeAccessFManager { get; set; }
    /// <summary>
    /// Voltage and CurrentTime are kept as unparsed strings, and like the other non-nullable
    /// strings they stay null until assigned.
    /// </summary>
    public string Voltage { get; set; }
    public int BatteryStatus { get; set; }
    public int LockFunction { get; set; }
    public string CurrentTime { get; set; }
}
