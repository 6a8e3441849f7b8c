/*
 * Elevator floor event data on DeviceTriggerBase, with the device type set to Floor. The second
 * constructor also reads the panel event. It maps the three time zone mode change events to a
 * FloorTimeZoneMode from DParam, with a schedule, holiday or OTR source.
 */
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Linking.Triggers
{
	public class FloorTrigger : DeviceTriggerBase
	{
		public FloorTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, FloorTriggers triggerType, DateTime occuredOn) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Floor;
			TriggerType = triggerType;
		}
		/// <summary>
		/// OccuredOn comes from the occuredOn argument, not from the panel event, which supplies
		/// only its type and DParam.
		/// </summary>
		public FloorTrigger(IPanelSession panelSession, IPanelEvent panelEvent, int deviceId, int deviceIndex, string deviceName, FloorTriggers triggerType, DateTime occuredOn) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
		{
			DeviceType = ACETriggerType.Floor;
			TriggerType = triggerType;


			// Other event types leave TimeZoneMode and TimeZoneType null, so consumers must check
			// for null.
			switch ((EventFloor)panelEvent.EventType)
			{
				case EventFloor.EventElevatorFloorTZModeChanged:
					TimeZoneMode = (FloorTimeZoneMode)panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Schedule;
					break;
				case EventFloor.EventElevatorFloorHTZModeChanged:
					TimeZoneMode = (FloorTimeZoneMode)panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.Holiday;
					break;
				case EventFloor.EventElevatorFloorOTZModeChanged:
					TimeZoneMode = (FloorTimeZoneMode)panelEvent.DParam;
					TimeZoneType = Triggers.TimeZoneType.OTR;
					break;
			}
		}

		public FloorTriggers TriggerType { get; set; }
		public int? CameraDeviceId { get; set; }
		public string CameraDeviceType { get; set; }
		public string CameraTime { get; set; }
		public FloorTimeZoneMode? TimeZoneMode {get;set;}
		public TimeZoneType? TimeZoneType { get; set; }
	}


}
