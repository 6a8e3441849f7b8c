/*
 * Looks up preset holiday dates in three in-memory holiday tables (Canadian, American and Jewish),
 * each holding per-holiday lists of entries that carry a year string and a month-day string.
 * GetHolidayDate picks the list that matches an enum value, takes the first entry for the
 * requested year and turns it into a DateTime through DateFormatter. GetPresetInitialDates runs
 * that lookup for every enum value in the current year to build a selection list.
 * UpdateHolidayTime runs the same lookup for each preset holiday stored in the database and saves
 * the new initial dates.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Holidays.DTO;
using System.Globalization;

namespace ProtectorNet.Holidays
{
    /// <summary>
    /// Holds no state beyond the three tables, so lookups never change the instance and give the
    /// same answer for the same year and holiday.
    /// </summary>
    public class HolidayGenerator : IHolidayGenerator
    {
        /// <summary>
        /// Each generator builds its own copy of the three tables when it is created; the switch
        /// below only reads them.
        /// </summary>
        private CanadianHolidays _canadianHoliays = new();
        private AmericanHolidays _americanHoliays = new();
        private JewishHolidays _jewishHolidays = new();

        public HolidayGenerator()
        {
        }

        /// <summary>
        /// Returns null when the holiday is null, when it has no case in the switch, or when its
        /// list has no entry for the year.
        /// </summary>
        public DateTime? GetHolidayDate(string? year, HolidayEnums? holiday) //You can pass a year this way, or it will use DateTime.Now
        {
            // The year is compared as a string, so a caller's value must match the table text
            // exactly; for example "2024" matches but "24" or " 2024" does not.
            if (year == null)
                year = DateTime.Now.Year.ToString();
            // Stays null unless a case finds a matching entry, which is what makes the null return
            // below cover every miss.
            HolidayObject? holidaySearch = null;
            // A null holiday or an enum value without a case matches nothing and falls out of the
            // switch, leaving the search empty.
            switch (holiday)
            {
                //Canadian Holidays
                case HolidayEnums.GoodFriday:
                    // Every case works the same way: filter one list by year and keep the first
                    // match, so a duplicate year in a list is ignored after its first entry.
                    holidaySearch = _canadianHoliays.GoodFridayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.EasterMonday:
                    holidaySearch = _canadianHoliays.EasterMondayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.VictoriaDay:
                    holidaySearch = _canadianHoliays.VictoriaDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.CanadaDay:
                    holidaySearch = _canadianHoliays.CanadaDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.LabourDay:
                    holidaySearch = _canadianHoliays.LabourDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ThanksgivingDay:
                    holidaySearch = _canadianHoliays.ThanksgivingHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                //American Holidays
                case HolidayEnums.MLKDay:
                    // American cases read a separate table, so AmericanThanksgivingDay and
                    // ThanksgivingDay resolve from different lists even though both tables name
                    // their list ThanksgivingHolidays.
                    holidaySearch = _americanHoliays.MLKHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.PresidentsDay:
                    holidaySearch = _americanHoliays.PresidentsDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.MemorialDay:
                    holidaySearch = _americanHoliays.MemorialDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Juneteenth:
                    holidaySearch = _americanHoliays.JuneteenthHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.IndependenceDay:
                    holidaySearch = _americanHoliays.IndependenceDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ColumbusDay:
                    holidaySearch = _americanHoliays.ColumbusDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.VeteranDay:
                    holidaySearch = _americanHoliays.VeteransDayHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.AmericanThanksgivingDay:
                    holidaySearch = _americanHoliays.ThanksgivingHolidays.Where(x => x.Year == year).FirstOrDefault();
                    break;

                //Jewish Holidays
                case HolidayEnums.RoshHashana1:
                    // Multi-day holidays have one list and one enum value per day, so each day is
                    // looked up on its own and a missing day yields null only for that day.
                    holidaySearch = _jewishHolidays.RoshHashanaDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.RoshHashana2:
                    holidaySearch = _jewishHolidays.RoshHashanaDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.RoshHashana3:
                    holidaySearch = _jewishHolidays.RoshHashanaDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.YomKippur1:
                    holidaySearch = _jewishHolidays.YomKippurDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.YomKippur2:
                    holidaySearch = _jewishHolidays.YomKippurDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Hannuka1:
                    holidaySearch = _jewishHolidays.HannukaDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Hannuka2:
                    holidaySearch = _jewishHolidays.HannukaDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Hannuka3:
                    holidaySearch = _jewishHolidays.HannukaDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Atzeret1:
                    holidaySearch = _jewishHolidays.AtzeretDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Atzeret2:
                    holidaySearch = _jewishHolidays.AtzeretDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Torah1:
                    holidaySearch = _jewishHolidays.TorahDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Torah2:
                    holidaySearch = _jewishHolidays.TorahDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Shauvot1:
                    holidaySearch = _jewishHolidays.ShavuotDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Shauvot2:
                    holidaySearch = _jewishHolidays.ShavuotDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Shauvot3:
                    holidaySearch = _jewishHolidays.ShavuotDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover1:
                    holidaySearch = _jewishHolidays.PassoverDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover2:
                    holidaySearch = _jewishHolidays.PassoverDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover3:
                    holidaySearch = _jewishHolidays.PassoverDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover4:
                    holidaySearch = _jewishHolidays.PassoverDay4.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover5:
                    holidaySearch = _jewishHolidays.PassoverDay5.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover6:
                    holidaySearch = _jewishHolidays.PassoverDay6.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover7:
                    holidaySearch = _jewishHolidays.PassoverDay7.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover8:
                    holidaySearch = _jewishHolidays.PassoverDay8.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Passover9:
                    holidaySearch = _jewishHolidays.PassoverDay9.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevPurim:
                    holidaySearch = _jewishHolidays.ErevPurim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Purim:
                    holidaySearch = _jewishHolidays.Purim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShushanPurim:
                    holidaySearch = _jewishHolidays.ShushanPurim.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevTishaBAv:
                    holidaySearch = _jewishHolidays.ErevTishaBAv.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.TishaBAv:
                    holidaySearch = _jewishHolidays.TishaBAv.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ErevSukkot:
                    holidaySearch = _jewishHolidays.ErevSukkot.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot1:
                    holidaySearch = _jewishHolidays.SukkotDay1.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot2:
                    holidaySearch = _jewishHolidays.SukkotDay2.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot3:
                    holidaySearch = _jewishHolidays.SukkotDay3.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot4:
                    holidaySearch = _jewishHolidays.SukkotDay4.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot5:
                    holidaySearch = _jewishHolidays.SukkotDay5.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot6:
                    holidaySearch = _jewishHolidays.SukkotDay6.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.Sukkot7:
                    holidaySearch = _jewishHolidays.SukkotDay7.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.ShminiAtzeret:
                    holidaySearch = _jewishHolidays.ShminiAtzeret.Where(x => x.Year == year).FirstOrDefault();
                    break;
                case HolidayEnums.SimchatTorah:
                    holidaySearch = _jewishHolidays.SimchatTorah.Where(x => x.Year == year).FirstOrDefault();
                    break;
            }

            // Stopping here keeps DateFormatter from being called without an entry.
            if (holidaySearch == null)
                return null;

            // Parsing can still throw if the found entry's text does not fit the format
            // DateFormatter expects.
            return DateFormatter(holidaySearch);
        }

        /// <summary>
        /// Generates a list that allows an administrator to choose which PresetHoliday to bring on. 
        /// This will generate all the Holidays available to choose from.
        /// </summary>
        /// <returns>A list that includes, for each holiday, its Enum (int) and its date in the current year, if known</returns>
        public List<PresetInitialDates> GetPresetInitialDates()
        {
            // Gets one entry per enum value, including values that have no case in the switch,
            // which carry a null date.
            List<PresetInitialDates> response = new ();

            // Enum.GetValues returns the values in order of their underlying numbers, so the list
            // follows that order and not the order of the switch cases.
            foreach (HolidayEnums val in Enum.GetValues(typeof(HolidayEnums)))
            {
                // Passing null as the year makes each lookup use the current local year; the enum
                // is stored as its int value.
                response.Add(new PresetInitialDates((int)val, GetHolidayDate(null, val)));
            }

            return response;
        }

        /// <summary>
        /// This will update the initial date of the preset holidays in the database
        /// It uses the current year when performing the lookup
        /// If it does not find a date for a specific holiday, that holiday is left unchanged
        /// </summary>
        public async Task UpdateHolidayTime(MainDatabaseContext db)
        {
            // Only holidays that survive FilterSoftDeleted and have a preset type are loaded;
            // user-defined holidays with no preset type are never touched.
            var allHolidays = await db.Holidays.FilterSoftDeleted().
                                            Where(e => e.PresetHolidayType != null).
                                            ToListAsync();
            // The year is read once before the loop, so every holiday in one run is looked up in
            // the same year even if the clock passes midnight on New Year's Eve during the run.
            var year = DateTime.Now.Year.ToString();
            foreach (var holiday in allHolidays)
            {
                // The stored preset type is nullable and is passed as is; a holiday whose type has
                // no table entry for the year gets null back.
                var date = GetHolidayDate(year, holiday.PresetHolidayType);
                // When no date is found, the stored InitialDate keeps its old value instead of
                // being cleared.
                if(date.HasValue)
                    holiday.InitialDate = (DateTime)date;
            }

            // One save at the end writes all changed holidays together; it relies on the loaded
            // entities being tracked by the context, and if no date changed, there is nothing to
            // write.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// The entry's Year must be a four-digit year and its Date must be month and day in "MM-dd"
        /// form, because the two are joined and parsed as a single string.
        /// </summary>
        public DateTime DateFormatter(HolidayObject date)
        {
            // Example: Year "2024" and Date "03-29" give "2024-03-29", which parses to 29 March
            // 2024 at midnight; text that does not fit the pattern throws FormatException, and the
            // invariant culture keeps parsing the same on every machine.
            return DateTime.ParseExact(date.Year + "-" + date.Date, @"yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
