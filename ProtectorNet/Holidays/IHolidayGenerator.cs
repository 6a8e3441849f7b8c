/*
 * Preset holiday dates: the daily system task moves stored holidays to their dates of the coming
 * year, and the holidays service lists the presets.
 */
using ProtectorNet.Db;
using ProtectorNet.Holidays.DTO;

namespace ProtectorNet.Holidays
{
    public interface IHolidayGenerator
    {
        Task UpdateHolidayTime(MainDatabaseContext db);
        DateTime? GetHolidayDate(string? year, HolidayEnums? holiday);
        List<PresetInitialDates> GetPresetInitialDates();
        DateTime DateFormatter(HolidayObject date);
    }
}
