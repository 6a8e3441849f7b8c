/*
 * Reader trigger that also carries optional camera details. The constructor forwards its arguments
 * unchanged to ReaderTrigger, including the door and the optional user and card, which default to
 * null. The camera properties are set separately after construction.
 */
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Actions
{
    public class WaitForReaderActionResult : ReaderTrigger
    {
        public int? CameraDeviceId { get; set; }
        public string CameraDeviceType { get; set; }
        public string CameraTime { get; set; }

        public WaitForReaderActionResult(IGen1PanelSession panelSession, int deviceId, int deviceIndex, string deviceName, ReaderTriggers triggerType, DateTime occuredOn, Door door, User? user = null, Card? card = null)
            : base(panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn, door, user, card) { }
    }

}
