/*
 * Two independent int-based Aperio event code sets, each numbered from 0.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract {
  public enum EventDebugAperio :int {
    ResetDoorMode =0,
    SetDoorModeUnlock=1,
  }
  public enum EventAperio :int {
    StateEvent = 0,
    DoorEvent = 1,
    LockEvent = 2,
    VersionEvent = 3,
  }
}
