/*
 * One holiday entry for a panel, dated by separate Year, Month and Date integers and placed by
 * group and local index. The type and the nullable time zone index are read-only.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public interface IPRSDeviceHolidayGroupTable : IValidatableObject
    {
        int Id { get; set; }

        int CustomerId { get; set; }

        int PanelId { get; set; }

        string HolidayGroupType { get; }

        int GroupIndex { get; set; }

        int LocalIndex { get; set; }

        int Year { get; set; }

        int Month { get; set; }

        int Date { get; set; }

        int? TimeZoneIndex { get; }
    }
}
