/*
 * Byte-sized panel debug event codes for start, end, cover, received server commands, battery
 * information, and relay or input mode changes.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

 public enum EventDebugPanel : byte
 {
  EventDebugPanelStart =                            0x00,
  EventDebugPanelEnd =                              0x01,
  EventDebugPanelCover =                            0x02,
  EventDebugPanelServerCommandReceived =            0x03,
  EventDebugPanelBatteryInfo =                      0x04,

  /// <summary>
  /// Codes 0x05 to 0x09 have no member, so a byte in that range casts to an unnamed value.
  /// </summary>
  EventDebugPanelRelayTZModeChanged =               0x0A,
  EventDebugPanelRelayHTZModeChanged =              0x0B,
  EventDebugPanelRelayTZModeChangedByAction =       0x0C,
  EventDebugPanelInputTZModeChanged =               0x0D,
  EventDebugPanelInputHTZModeChanged =              0x0E,
 }
}
