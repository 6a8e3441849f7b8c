/*
 * Eighteen source kinds with explicit values 0 through 17 and no gaps, covering user, door,
 * holiday, APG and access point mode sources; because the numbers are written out, each member
 * keeps its value if members are moved.
 */
namespace ProtectorNet.Db
{
    public enum DSRSourceType
    {
        UserTimeSpan        = 0,
        DoorTimeSpan        = 1,
        User                = 2,
        APG                 = 3,
        UserTimeZone        = 4,
        DoorTimeZoneCardDay = 5,
        DoorOTR             = 6,
        Holiday             = 7,
        DoorHoliday         = 8,
        DoorHolidayGroup    = 9,
        UserHoliday         = 10,
        UserHolidayGroup    = 11,
        DoorTimeZoneFCI     = 12,
        DoorTimeZoneUnlock  = 13,
        AccessPointMode     = 14,
        SupervisorUserAPG   = 15,
        DoorTimeZoneCardAndPIN = 16,
        UAPMUserAPG          = 17
    }
}
