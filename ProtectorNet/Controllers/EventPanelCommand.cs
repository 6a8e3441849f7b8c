/*
 * Decodes a block of 16-byte event records into PanelEvent objects and dates each one in the time
 * zone of the hardware panel's site.
 */
namespace ProtectorNet.Controllers
{
    using Gen1.Abstract;

    using ProtectorNet.Db;

    using System;
    using System.Collections.Generic;

    public class EventPanelCommand
    {
        const int NumberOfBytesPerEvent = 16;
        private EventPanelCommand()
        { }

        public IEnumerable<PanelEvent> Events { get; private set; }

        public static EventPanelCommand PopulateFieldsFromData(IGen1PanelSession session, HardwarePanel panel, byte[] data)
        {
            var result = new EventPanelCommand();

            // Empty data returns an instance whose Events is still null.
            if (data.Length == 0)
            {
                return result;
            }

            // Trailing bytes short of a full record are dropped, so 40 bytes give 2 events.
            int totalEvents = data.Length / NumberOfBytesPerEvent;

            List<PanelEvent> events = new List<PanelEvent>();
            for (int i = 0; i < totalEvents; i++)
            {
                // Bytes 0–3 count whole seconds, multiplied into ticks, from the start of the year
                // 2000 in site local time; a value of 86,400 lands one day later.
                var rawEventMillisecondsSinceEpoch = (long)BitConverter.ToUInt32(data, i * NumberOfBytesPerEvent) * 10000000;
                var panelSiteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(panel.Site.TimeZone);
                DateTime localDateTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).AddTicks(rawEventMillisecondsSinceEpoch);
                // Uses the site's UTC offset at that local time, so daylight saving is applied per
                // event; the same ticks are then added to this offset-tagged base.
                var datetime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, panelSiteTimeZone.GetUtcOffset(localDateTime));
                datetime = datetime.AddTicks(rawEventMillisecondsSinceEpoch);

                // The remaining fields sit at offset 4 (event id), 8 (source), 9 (index), 10
                // (2-byte meta) and 12 (parameter).
                uint eventId = BitConverter.ToUInt32(data, i * NumberOfBytesPerEvent + 4);
                EventDeviceType eventSource = (EventDeviceType)data[i * NumberOfBytesPerEvent + 8];
                byte index = data[i * NumberOfBytesPerEvent + 9];
                UInt16 meta = BitConverter.ToUInt16(data, i * NumberOfBytesPerEvent + 10);
                UInt32 parameter = BitConverter.ToUInt32(data, i * NumberOfBytesPerEvent + 12);
                var panelEvent = new PanelEvent(session, datetime, eventId, eventSource, index, meta, parameter);
                events.Add(panelEvent);
            }

            result.Events = events;
            return result;
        }
    }
}
