/*
 * Time zone kinds: door, floor and user, each with a holiday variant.
 */
namespace ProtectorNet.WebServices.ReportsService {
    public enum TimeZoneType {
        Door,
        DoorHoliday,
        Floor,
        FloorHoliday,
        User,
        UserHoliday
    }
}
