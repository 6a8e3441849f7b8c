/*
 * Extends a reader trigger with three camera details: an optional device id, and the device type
 * and time as text. The constructor takes a Gen1 session and a Door and passes them up as their
 * base types.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.Triggers;
using System;

#nullable enable
namespace ProtectorNet.Linking.Actions
{
  public class WaitForReaderWithAPGActionResult : ReaderTrigger
  {
    public int? CameraDeviceId { get; set; }

    public string CameraDeviceType { get; set; }

    public string CameraTime { get; set; }

    /// <summary>
    /// Sets none of the camera properties; they keep their defaults until assigned.
    /// </summary>
    public WaitForReaderWithAPGActionResult(
      IGen1PanelSession panelSession,
      int deviceId,
      int deviceIndex,
      string deviceName,
      ReaderTriggers triggerType,
      DateTime occuredOn,
      Door door,
      User? user = null,
      Card card = null)
      : base((IPanelSession) panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn, (DoorBase) door, user, card)
    {
    }
  }
}
