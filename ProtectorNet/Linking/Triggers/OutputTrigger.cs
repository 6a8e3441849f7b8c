/*
 * Records an event on an output device: the base constructor takes the panel session, device
 * identity and event time, and this class adds the output trigger kind.
 */
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Linking.Triggers
{
	public class OutputTrigger : DeviceTriggerBase
	{
		public OutputTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, OutputTriggers triggerType, DateTime occuredOn) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Output;
			TriggerType = triggerType;
		}

		/// <summary>
		/// The only constructor always sets this.
		/// </summary>
		public OutputTriggers TriggerType { get; set; }
	}
}
