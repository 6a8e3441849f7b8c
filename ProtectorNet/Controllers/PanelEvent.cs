/*
 * Holds one event reported by a panel: when it happened, which device and device type, the event
 * type, two optional parameters and the session it arrived on.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class PanelEvent : IPanelEvent
    {
        public PanelEvent(IGen1PanelSession session, DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType)
        {
            EventDate = eventDate;
            DeviceId = deviceId;
            EventType = eventType;
            DeviceType = deviceType;
            Session = session;
        }


        /// <summary>
        /// Used when the event carries extra parameters; the shorter constructor leaves WParam and
        /// DParam at zero.
        /// </summary>
        public PanelEvent(IGen1PanelSession session, DateTimeOffset eventDate, uint deviceId, EventDeviceType deviceType, uint eventType, ushort wParam, uint dParam)
        {
            EventDate = eventDate;
            DeviceId = deviceId;
            EventType = eventType;
            WParam = wParam;
            DParam = dParam;
            DeviceType = deviceType;
            Session = session;
        }

        public DateTimeOffset EventDate { get; internal set; }
        public uint DeviceId { get; internal set; }
        /// <summary>
        /// Neither constructor sets PanelId, so it stays 0 until a caller assigns it.
        /// </summary>
        public uint PanelId { get; set; }
        public EventDeviceType DeviceType { get; internal set; }
        public uint EventType { get; internal set; }
        public ushort WParam { get; internal set; }
        public uint DParam { get; internal set; }
        /// <summary>
        /// Stores the Gen1 session passed in but exposes it through the general IPanelSession
        /// interface.
        /// </summary>
        public IPanelSession Session { get; }
    }
}
