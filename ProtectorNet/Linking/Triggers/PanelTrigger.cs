/*
 * Panel-level event data; besides the base fields it records the firmware device type, the site id
 * and the trigger kind.
 */
#region

using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
#pragma warning disable 1591

#endregion


namespace ProtectorNet.Linking.Triggers
{
	public class PanelTrigger : DeviceTriggerBase
	{
		public PanelTrigger(IPanelSession session, int deviceId, int deviceIndex, string deviceName,
			PanelTriggers triggerType, DateTime occuredOn) : base(session, deviceId, deviceIndex, deviceName,
			occuredOn)
		{
			PanelId = (int) session.PanelId;
			PanelType = session?.FirmwareDeviceType ?? FirmwareDeviceType.Unknown;
			PanelMacAddress = session.MacAddress;
			TriggerType = triggerType;
			SiteId = session.SiteId;
			// StartedOn becomes the current time in the panel's time zone when one is known;
			// otherwise it stays at server local time, as set by the base class.
			StartedOn = session?.TimeZoneInfo == null
				? DateTime.Now
				: TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, session.TimeZoneInfo);
		}

		public FirmwareDeviceType PanelType { get; set; }
		public int SiteId { get; set; }

		public PanelTriggers TriggerType { get; set; }
	}
}
