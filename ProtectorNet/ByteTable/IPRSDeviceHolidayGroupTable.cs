/*
 * Describes one holiday group row for a panel, with its date split into Year, Month and Date
 * integers and an optional time zone index. Validation goes through IValidatableObject.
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
