/*
 * Panel trigger type for wait-for-panel results. It adds no members and passes every constructor
 * argument unchanged to PanelTrigger.
 */
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;
using System;

namespace ProtectorNet.Linking.Actions
{
    public class WaitForPanelActionResult : PanelTrigger
    {
        public WaitForPanelActionResult(IGen1PanelSession panelSession, int deviceId, int deviceIndex, string deviceName, PanelTriggers triggerType, DateTime occuredOn)
            : base(panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn) { }
    }

}
