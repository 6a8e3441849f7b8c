/*
 * The lock commands an operator or a linking action sends to one DSR access point
 * (IDSRAccessPointLink.LockControl): unlock, lock, pulse, lockdown set and reset, reload, and the
 * door modes the override actions map onto.
 */
namespace ProtectorNet.Locksets.SolriRex.Common.DTO
{
    public enum AssaLockControl
    {
        Unlock,
        Lock,
        Pulse,
        MomentaryUnlock,
        Normal,
        NormalUnlocked,
        Secure,
        SetLockdown,
        ResetLockdown,
        RELOAD
    }
}
