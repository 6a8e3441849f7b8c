/*
 * Lock status codes, from 0 for unknown to 4 for jammed.
 */
namespace ProtectorNet
{
  public enum AperioLockEvent
  {
    LockUnknown = 0,
    LockUnlocked = 1,
    LockLocked = 2,
    LockSecured = 3,
    LockJammed = 4,
  }
}
