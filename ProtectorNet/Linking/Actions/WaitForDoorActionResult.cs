/*
 * Defines a door trigger result that adds camera details to a DoorTrigger. It passes all the
 * trigger data to the base constructor after casting the Gen1 session to IPanelSession.
 */
using System;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.Linking.Actions
{
	public class WaitForDoorActionResult : DoorTrigger
	{
		public WaitForDoorActionResult(Controllers.IGen1PanelSession panelSession, int deviceId, int deviceIndex, string deviceName, DoorTriggers triggerType, DateTime occuredOn) : base((IPanelSession)panelSession, deviceId, deviceIndex, deviceName, triggerType, occuredOn)
		{
		}

		public int? CameraDeviceId { get; set; }
		public string? CameraDeviceType { get; set; }
		public string CameraTime { get; set; }
	}
}
