using System;

namespace ProtectorNet.WebServices.DoorsService
{
    /// <summary>
    /// A door's schedule at a time, as GetDoorTimespanResponse, with the mode of the schedule's own kind: DoorTimeZoneMode
    /// for a door, OutputTimeZoneMode for an unmanaged door's relay, InputTimeZoneMode for a monitored door's input.
    /// </summary>
    public class GetDoorTimespanResponse<T>
    {
        public string ScheduleType { get; set; }

        public string ScheduleName { get; set; }
        public string ScheduleDescription { get; set; }
        public int ScheduleId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public T Mode { get; set; }
    }
}
