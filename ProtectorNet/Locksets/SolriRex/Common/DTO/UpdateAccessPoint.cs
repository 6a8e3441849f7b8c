/*
 * The body of PUT /api/dsr/{dsrId}/accesspoints/{serialNumber} (DsrAccessPointService.EditAccessPoint):
 * the access point's name, description, door time zone, door holiday group and whether its events are shown.
 */
namespace ProtectorNet.Locksets.SolriRex.Common.DTO
{
    public class UpdateAccessPoint
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int DoorTimeZoneId { get; set; }
        public int DoorHolidayGroupId { get; set; }
        public bool ShowEvents { get; set; }
    }
}
