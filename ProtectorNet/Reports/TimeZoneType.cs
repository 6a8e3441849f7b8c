/*
 * Schedule kinds for time zone reports; door, floor and user each have a holiday variant.
 */
namespace ProtectorNet.Reports
{
    public enum TimeZoneType
    {
        Door,
        DoorHoliday,
        Floor,
        FloorHoliday,
        User,
        UserHoliday
    }
}
