/*
 * Describes one floor schedule group: its name and group id, the dates it runs on, an optional
 * stop date, integer start and stop times, and the chosen floors with their modes.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class FloorOneTimeRunTimeZoneGroup
    {
        public string Name { get; set; } = "";
        public Guid GroupId { get; set; }
        public List<DateOnly> Dates { get; set; } = new List<DateOnly>();
        public DateOnly? StopDate { get; set; }
        public int StartTime { get; set; }
        public int StopTime { get; set; }
        public List<FloorSelection> Floors { get; set; } = new List<FloorSelection>();
        /// <summary>
        /// Stays at partition 1 when the request leaves it out.
        /// </summary>
        public int PartitionId { get; set; } = 1;

        public FloorOneTimeRunTimeZoneGroup() { }
    }
}
