namespace ProtectorNet.WebServices.ElevatorsService
{
    /// <summary>
    /// One row of the floor list: the floor with its elevator, panel and partition.
    /// </summary>
    public class QueryFloorsData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ElevatorId { get; set; }
        public string ElevatorName { get; set; }
        public bool Disabled { get; set; }
        public int ExpanderIndex { get; set; }
        public int FloorNumber { get; set; }
        public int FloorTimeZoneId { get; set; }
        public int HolidayTimeZoneGroupId { get; set; }
        public int RelayIndex { get; set; }
        public int ParentPanelId { get; set; }
        public int PartitionId { get; set; }
        public string ParentName { get; set; }
    }
}
