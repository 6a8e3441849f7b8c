/*
 * Door states with display names; Unknown is 0, so a default DoorStatus reads as Unknown.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel;
public enum DoorStatus {
  [Description("Unknown")]
  Unknown = 0,
  [Description("Closed")]
  Closed = 1,
  [Description("Open")]
  Open = 2,
  [Description("Held Open")]
  Held_Open = 3,
  [Description("Forced Open")]
  Forced_Open = 4,
  [Description("Short")]
  Short = 5,
  [Description("Not Connected")]
  NotConnected = 6,
}
