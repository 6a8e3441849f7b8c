using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
	/// <summary>
	/// Represents a single historical event that occurred on a panel.
	/// </summary>
	public class PanelEvent : IPanelEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PanelEvent"/> class.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="eventDate">Date/Time the event occurred on.</param>
		/// <param name="deviceId">The id of the device the event is reporting.</param>
		/// <param name="deviceType">The type of device the event is reporting.</param>
		/// <param name="eventType">The type of event this is.</param>
		public PanelEvent(IGen1PanelSession session, DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType)
		{
			// PanelId is set by neither constructor and stays 0 until assigned through its public
			// setter.
			EventDate = eventDate;
			DeviceId = deviceId;
			EventType = eventType;
			DeviceType = deviceType;
			Session = session;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="PanelEvent"/> class.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="eventDate">Date/Time the event occurred on.</param>
		/// <param name="deviceId">The id of the device the event is reporting.</param>
		/// <param name="deviceType">The type of device the event is reporting.</param>
		/// <param name="eventType">The type of event this is.</param>
		/// <param name="wParam">The W Parameter for the event</param>
		/// <param name="dParam">The D Parameter for the event</param>
		public PanelEvent(IGen1PanelSession session, DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType, ushort wParam, uint dParam)
		{
			// Only this overload sets WParam and DParam; the shorter one leaves both at 0.
			EventDate = eventDate;
			DeviceId = deviceId;
			EventType = eventType;
			WParam = wParam;
			DParam = dParam;
			DeviceType = deviceType;
			Session = session;
		}

		/// <summary>
		/// Gets the date/time the event occurred on.
		/// </summary>
		/// <value>The event date.</value>
		public DateTimeOffset EventDate { get; internal set; }

		/// <summary>
		/// Gets the uId of the device this event is associated with
		/// </summary>
		/// <value>The device id.</value>
		public uint DeviceId { get; internal set; }

		/// <summary>
		/// Gets or sets the PanelId this Event Occurred on
		/// </summary>
		public uint PanelId { get; set; }

		/// <summary>
		/// Gets the <see cref="EventDeviceType"/> of the device that the event is for.
		/// </summary>
		/// <value>The type of the device.</value>
		public EventDeviceType DeviceType { get; internal set; }

		/// <summary>
		/// Gets the ID for the event type.
		/// </summary>
		/// <value>The type of the event.</value>
		public uint EventType { get; internal set; }

		/// <summary>
		/// Gets the W parameter.
		/// </summary>
		/// <value>The w param.</value>
		public ushort WParam { get; internal set; }

		/// <summary>
		/// Gets the D parameter
		/// </summary>
		/// <value>The d param.</value>
		public uint DParam { get; internal set; }

		/// <summary>
		/// Get-only, so the session passed to the constructor stays with the event for its
		/// lifetime. It is taken as IGen1PanelSession but exposed as the wider IPanelSession.
		/// </summary>
		public IPanelSession? Session { get; }
	}
}
