using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Linking.Triggers
{
	/// <summary>
	/// Values are implicit from zero, so their order must stay fixed.
	/// </summary>
	public enum InputTriggers : byte
	{
		InputOn,
		InputOff,
		InputFengShui,
		ResetAlarm
	}
	public class InputTrigger : DeviceTriggerBase
	{
		public InputTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, InputTriggers triggerType, DateTime occuredOn) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Input;
			TriggerType = triggerType;
		}

		public InputTriggers TriggerType { get; set; }
	}
}
