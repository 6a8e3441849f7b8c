/*
 * Records an event on an input device: the base constructor takes the panel session, device
 * identity and event time, and this class adds the input trigger kind.
 */
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Linking.Triggers
{
	public class InputTrigger : DeviceTriggerBase
	{
		public InputTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, InputTriggers triggerType, DateTime occuredOn) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Input;
			TriggerType = triggerType;
		}

		/// <summary>
		/// The only constructor always sets this.
		/// </summary>
		public InputTriggers TriggerType { get; set; }
	}
}
