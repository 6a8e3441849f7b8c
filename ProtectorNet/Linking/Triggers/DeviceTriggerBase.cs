/*
 * Base data for panel device events: device id, index and name, plus the panel id and MAC address
 * taken from the panel session. StartedOn is the server's local time at construction, while
 * OccuredOn is the caller's event time. DeviceType is left for subclasses to set.
 */
#region

using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

#endregion

namespace ProtectorNet.Linking.Triggers
{
	public abstract class DeviceTriggerBase : IActionResult
	{
		public DeviceTriggerBase(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName,
			DateTime occuredOn)
		{
			DeviceId = deviceId;
			DeviceIndex = deviceIndex;
			DeviceName = deviceName;
			PanelId = (int) panelSession.PanelId;
			PanelMacAddress = panelSession.MacAddress;
			StartedOn = DateTime.Now;
			OccuredOn = occuredOn;
		}

		public int PanelId { get; set; }
		public string PanelMacAddress { get; set; }
		public int DeviceId { get; set; }
		public ACETriggerType DeviceType { get; set; }
		public int DeviceIndex { get; set; }
		public string DeviceName { get; set; }
		public DateTime StartedOn { get; set; }
		public DateTime OccuredOn { get; set; }
	}
}
