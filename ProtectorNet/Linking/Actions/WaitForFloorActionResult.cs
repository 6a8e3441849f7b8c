/*
 * Floor trigger that also carries optional camera details. The constructor forwards every argument
 * unchanged to FloorTrigger, and the three camera properties stay unset until they are assigned
 * afterwards.
 */
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

namespace ProtectorNet.Linking.Actions
{
    public class WaitForFloorActionResult : FloorTrigger
    {
        public int? CameraDeviceId { get; set; }
        public string CameraDeviceType { get; set; }
        public string CameraTime { get; set; }

        public WaitForFloorActionResult(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, FloorTriggers triggerType, DateTime occuredOn)
            : base(panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn) { }


    }

}
