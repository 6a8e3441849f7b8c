/*
 * Resolves preset holiday kinds to calendar dates by looking them up in three in-memory tables,
 * whose rows hold a year string and a month-day string. GetHolidayDate is the single lookup path.
 * UpdateHolidayTime calls it for every stored record that has a preset type and writes the result
 * into InitialDate, while GetPresetInitialDates calls it once per enum value to build a listing.
 * Most presets match on the exact year, but the Hannuka presets pick the first table entry dated
 * after today. Year and month-day are joined as yyyy-MM-dd and parsed with the invariant culture,
 * tolerantly by IsHolidayAfterToday and strictly by DateFormatter.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Holidays.DTO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Holidays
{
    /// <summary>
    /// Holds no state beyond the three table objects, so one instance can serve repeated lookups.
    /// Every public member goes through GetHolidayDate or the two parsing helpers.
    /// </summary>
    public class HolidayGenerator : IHolidayGenerator
    {

        /// <summary>
        /// The three table objects are created with the generator and reused by every lookup. The
        /// switch in GetHolidayDate picks which list on them to search.
        /// </summary>
        CanadianHolidays _canadianHoliays = new CanadianHolidays();
        AmericanHolidays _americanHoliays = new AmericanHolidays();
        JewishHolidays _jewishHolidays = new JewishHolidays();

        /// <summary>
        /// Refreshes stored holiday rows in place: every row with a preset type gets its
        /// InitialDate reset to this year's date. Rows without a preset type are never loaded.
        /// </summary>
        public async Task UpdateHolidayTime(MainDatabaseContext db)
        {
            // Only rows left by FilterSoftDeleted that also have a PresetHolidayType are loaded.
            // Assigning InitialDate below relies on the context tracking these loaded rows, so
            // that SaveChangesAsync sees the change.
            var list = await db.Holidays.FilterSoftDeleted().Where(e => e.PresetHolidayType != null).ToListAsync();

            // The year comes from the local clock as a string such as "2025", because the tables
            // are matched by string equality on Year.
            var now = DateTime.Now.Year.ToString();
            foreach (var holiday in list)
            {
                var date = GetHolidayDate(now, holiday.PresetHolidayType);
                // A null result leaves the row's existing InitialDate as it was rather than
                // clearing it. That happens when the year is missing from the table or the preset
                // type has no case in the switch.
                if(date != null)
                holiday.InitialDate = (DateTime)date;
            }

            // A single save after the loop writes all changed rows together; if no row changed,
            // nothing is written.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the date of one preset for a given year, or null when the preset is null, has no
        /// case below, or has no table entry to match. Year is compared as a string, so "2025"
        /// matches a row whose Year is "2025" but "25" does not.
        /// </summary>
        public DateTime? GetHolidayDate(string? year, HolidayEnums? holiday)
        {
            // A null year means the current local year, which is how GetPresetInitialDates asks
            // for this year's dates.
            year = year ?? DateTime.Now.Year.ToString();
            HolidayObject? holidayInfo = null;

            // Each case searches one list and keeps the first match, so if a list held two rows
            // for the same year the earlier one wins.
            switch (holiday)
            {
                // Worked example: GoodFridayHolidayPreset with year "2025" finds a row with Year
                // "2025" and, say, Date "04-18"; DateFormatter turns that into 2025-04-18 at
                // midnight.
                case HolidayEnums.GoodFridayHolidayPreset:
                    holidayInfo = _canadianHoliays.GoodFridayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.EasterMondayHolidayPreset:
                    holidayInfo = _canadianHoliays.EasterMondayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.VictoriaDayHolidayPreset:
                    holidayInfo = _canadianHoliays.VictoriaDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.CanadaDayHolidayPreset:
                    holidayInfo = _canadianHoliays.CanadaDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.LabourDayHolidayPreset:
                    holidayInfo = _canadianHoliays.LabourDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ThanksgivingHolidayPresetCA:
                    holidayInfo = _canadianHoliays.ThanksgivingHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.MLKHolidayPreset:
                    holidayInfo = _americanHoliays.MLKHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PresidentsDayHolidayPreset:
                    holidayInfo = _americanHoliays.PresidentsDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.MemorialDayHolidayPreset:
                    holidayInfo = _americanHoliays.MemorialDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.JuneteenthHolidayPreset:
                    holidayInfo = _americanHoliays.JuneteenthHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.IndependenceDayHolidayPreset:
                    holidayInfo = _americanHoliays.IndependenceDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ColumbusDayHolidayPreset:
                    holidayInfo = _americanHoliays.ColumbusDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.VeteransDayHolidayPreset:
                    holidayInfo = _americanHoliays.VeteransDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ThanksgivingHolidayPresetUS:
                    holidayInfo = _americanHoliays.ThanksgivingHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.RoshHashanaDay1:
                    holidayInfo = _jewishHolidays.RoshHashanaDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.RoshHashanaDay2:
                    holidayInfo = _jewishHolidays.RoshHashanaDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.RoshHashanaDay3:
                    holidayInfo = _jewishHolidays.RoshHashanaDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.YomKippurDay1:
                    holidayInfo = _jewishHolidays.YomKippurDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.YomKippurDay2:
                    holidayInfo = _jewishHolidays.YomKippurDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShavuotDay1:
                    holidayInfo = _jewishHolidays.ShavuotDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShavuotDay2:
                    holidayInfo = _jewishHolidays.ShavuotDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShavuotDay3:
                    holidayInfo = _jewishHolidays.ShavuotDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay1:
                    holidayInfo = _jewishHolidays.PassoverDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay2:
                    holidayInfo = _jewishHolidays.PassoverDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay3:
                    holidayInfo = _jewishHolidays.PassoverDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay4:
                    holidayInfo = _jewishHolidays.PassoverDay4.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay5:
                    holidayInfo = _jewishHolidays.PassoverDay5.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay6:
                    holidayInfo = _jewishHolidays.PassoverDay6.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay7:
                    holidayInfo = _jewishHolidays.PassoverDay7.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay8:
                    holidayInfo = _jewishHolidays.PassoverDay8.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PassoverDay9:
                    holidayInfo = _jewishHolidays.PassoverDay9.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevPurim:
                    holidayInfo = _jewishHolidays.ErevPurim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Purim:
                    holidayInfo = _jewishHolidays.Purim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShushanPurim:
                    holidayInfo = _jewishHolidays.ShushanPurim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevTishaBAv:
                    holidayInfo = _jewishHolidays.ErevTishaBAv.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.TishaBAv:
                    holidayInfo = _jewishHolidays.TishaBAv.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevSukkot:
                    holidayInfo = _jewishHolidays.ErevSukkot.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay1:
                    holidayInfo = _jewishHolidays.SukkotDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay2:
                    holidayInfo = _jewishHolidays.SukkotDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay3:
                    holidayInfo = _jewishHolidays.SukkotDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay4:
                    holidayInfo = _jewishHolidays.SukkotDay4.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay5:
                    holidayInfo = _jewishHolidays.SukkotDay5.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay6:
                    holidayInfo = _jewishHolidays.SukkotDay6.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SukkotDay7:
                    holidayInfo = _jewishHolidays.SukkotDay7.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShminiAtzeret:
                    holidayInfo = _jewishHolidays.ShminiAtzeret.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SimchatTorah:
                    holidayInfo = _jewishHolidays.SimchatTorah.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay1:
                    // The Hannuka cases ignore the year argument. They take the first entry, in
                    // list order, whose date is strictly after today, so the result depends on
                    // when the call is made.
                    holidayInfo = _jewishHolidays.HannukaDay1.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay2:
                    holidayInfo = _jewishHolidays.HannukaDay2.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay3:
                    holidayInfo = _jewishHolidays.HannukaDay3.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay4:
                    holidayInfo = _jewishHolidays.HannukaDay4.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay5:
                    holidayInfo = _jewishHolidays.HannukaDay5.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay6:
                    holidayInfo = _jewishHolidays.HannukaDay6.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay7:
                    holidayInfo = _jewishHolidays.HannukaDay7.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay8:
                    holidayInfo = _jewishHolidays.HannukaDay8.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.HannukaDay8Day:
                    holidayInfo = _jewishHolidays.HannukaDay8Day.Where(x => IsHolidayAfterToday(x)).FirstOrDefault();
                    break;
                case HolidayEnums.CivicHolidayPresetCA:
                    holidayInfo = _canadianHoliays.CivicHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.FamilyDayHolidayPresetCA:
                    holidayInfo = _canadianHoliays.FamilyDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
            }

            // Only a found row is parsed. DateFormatter throws a FormatException if its Year and
            // Date do not form a valid yyyy-MM-dd string, and that exception reaches the caller.
            return holidayInfo == null ? null : DateFormatter(holidayInfo);  
        }

        /// <summary>
        /// Lists every value of HolidayEnums with its date for the current year, in the order
        /// Enum.GetValues returns them (ascending by underlying value). Values with no case or no
        /// row for this year still appear, with a null date.
        /// </summary>
        public List<PresetInitialDates> GetPresetInitialDates()
        {
            var enumList = new List<PresetInitialDates>();
            foreach (HolidayEnums e in Enum.GetValues(typeof(HolidayEnums)))
            {
                // Each entry is built from the enum's integer value and the looked-up date;
                // passing null as year makes GetHolidayDate use the current year.
                enumList.Add(new (((int)e), GetHolidayDate(null, e)));
            }
            return enumList;
        }

        /// <summary>
        /// Tells whether a table entry falls strictly after today. The entry is parsed leniently: a
        /// Year or Date that does not form a valid yyyy-MM-dd string yields false, so the Hannuka
        /// searches skip such rows instead of throwing.
        /// </summary>
        public bool IsHolidayAfterToday(HolidayObject holiday)
        {
            string formattedDate = $"{holiday.Year}-{holiday.Date}";
            DateTime parsedDate;
            if (DateTime.TryParseExact(formattedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
            {
                // Compare the parsed date with today's date
                DateTime today = DateTime.Today;
                // Both sides are at midnight, so an entry dated today gives false. With today
                // 2025-12-14, an entry of "2025" and "12-15" gives true, while "12-14" gives
                // false.
                return parsedDate > today;
            }
            return false;
        }

        /// <summary>
        /// Joins Year and Date into yyyy-MM-dd and parses it strictly with the invariant culture,
        /// so Date must be a two-digit month and day separated by a hyphen, such as "04-18". The
        /// result has no time part and an unspecified kind.
        /// </summary>
        public DateTime DateFormatter(HolidayObject date)
        {
            var t = DateTime.ParseExact($"{date.Year}-{date.Date}", "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return t;
        }
    }
}
