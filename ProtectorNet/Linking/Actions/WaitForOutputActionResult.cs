/*
 * Output trigger type for wait-for-output results. It adds no members and forwards every
 * constructor argument, including the Gen1 panel session, unchanged to OutputTrigger.
 */
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;
using System;

namespace ProtectorNet.Linking.Actions
{
    public class WaitForOutputActionResult : OutputTrigger
    {
        public WaitForOutputActionResult(IGen1PanelSession panelSession, int deviceId, int deviceIndex, string deviceName, OutputTriggers triggerType, DateTime occuredOn)
            : base(panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn) { }
    }

}
