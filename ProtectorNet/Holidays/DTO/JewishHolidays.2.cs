/*
 * Provides a fixed table of holiday dates for the years 2022 through 2032 and does no lookup of
 * its own. The constructor fills 39 public list fields, each with eleven HolidayObject entries.
 * Each entry's Date is month-day text such as "04-15" and its Year is four-digit text such as
 * "2022". Because both values are strings, a caller matching a calendar date must produce the same
 * zero-padded text, so March 5 must read "03-05", not "3-5". Index i in every list holds year 2022
 * + i, so one index read across lists gives the same year; index 10 is 2032 everywhere.
 */
using System.Collections.Generic;

namespace ProtectorNet.Holidays.DTO
{
    /// <summary>
    /// Holds the holiday table as public, writable lists of HolidayObject, one list per holiday or
    /// per day of a multi-day holiday. Each list has one entry per year from 2022 to 2032, in
    /// ascending year order, so a year outside that range matches no entry in any list.
    /// </summary>
    public class JewishHolidays
    {
        /// <summary>
        /// The field names stand as they are. Other parts of the program may refer to them by name,
        /// so renaming one can break those callers.
        /// </summary>
        public List<HolidayObject> RoshHashanaDay1;
        /// <summary>
        /// Each list field is null until the constructor assigns it. The fields are public and not
        /// readonly, so a caller can swap in a whole new list. Code that kept a reference to the
        /// earlier list keeps seeing the earlier entries, not the new ones.
        /// </summary>
        public List<HolidayObject> RoshHashanaDay2;
        /// <summary>
        /// RoshHashanaDay3 for each year is two days after RoshHashanaDay1 and seven days before
        /// YomKippurDay1. For example, 2023 holds 09-17 here and 09-24 in YomKippurDay1.
        /// </summary>
        public List<HolidayObject> RoshHashanaDay3;
        public List<HolidayObject> YomKippurDay1;
        public List<HolidayObject> YomKippurDay2;
        /// <summary>
        /// HannukaDay1 ranges from 12-01 for 2029 to 12-27 for 2032, so its day of the month shifts
        /// by almost four weeks between years.
        /// </summary>
        public List<HolidayObject> HannukaDay1;
        public List<HolidayObject> HannukaDay2;
        public List<HolidayObject> HannukaDay3;
        /// <summary>
        /// AtzeretDay1, AtzeretDay2, TorahDay1 and TorahDay2 form a run of four consecutive days in
        /// each year. For example, 2024 holds 10-23, 10-24, 10-25 and 10-26.
        /// </summary>
        public List<HolidayObject> AtzeretDay1;
        public List<HolidayObject> AtzeretDay2;
        public List<HolidayObject> TorahDay1;
        public List<HolidayObject> TorahDay2;
        public List<HolidayObject> ShavuotDay1;
        public List<HolidayObject> ShavuotDay2;
        public List<HolidayObject> ShavuotDay3;
        /// <summary>
        /// The nine Passover fields are separate lists, not one list of ranges. A year's full run
        /// is read by taking the same index from PassoverDay1 through PassoverDay9; index 4 gives
        /// 04-01 through 04-09 of 2026.
        /// </summary>
        public List<HolidayObject> PassoverDay1;
        public List<HolidayObject> PassoverDay2;
        public List<HolidayObject> PassoverDay3;
        public List<HolidayObject> PassoverDay4;
        public List<HolidayObject> PassoverDay5;
        public List<HolidayObject> PassoverDay6;
        public List<HolidayObject> PassoverDay7;
        public List<HolidayObject> PassoverDay8;
        public List<HolidayObject> PassoverDay9;
        /// <summary>
        /// ErevPurim holds the earliest date of each year across all 39 lists. It ranges from 02-25
        /// for 2032 to 03-23 for 2024.
        /// </summary>
        public List<HolidayObject> ErevPurim;
        public List<HolidayObject> Purim;
        public List<HolidayObject> ShushanPurim;
        /// <summary>
        /// ErevTishaBAv and TishaBAv are the only lists with dates in July or August, so a day in
        /// those months can match no other list.
        /// </summary>
        public List<HolidayObject> ErevTishaBAv;
        public List<HolidayObject> TishaBAv;
        /// <summary>
        /// ErevSukkot falls five days after YomKippurDay1 in every year. For example, 2025 moves
        /// from 10-01 to 10-06.
        /// </summary>
        public List<HolidayObject> ErevSukkot;
        public List<HolidayObject> SukkotDay1;
        public List<HolidayObject> SukkotDay2;
        public List<HolidayObject> SukkotDay3;
        public List<HolidayObject> SukkotDay4;
        public List<HolidayObject> SukkotDay5;
        public List<HolidayObject> SukkotDay6;
        public List<HolidayObject> SukkotDay7;
        public List<HolidayObject> ShminiAtzeret;
        /// <summary>
        /// Field order here does not follow calendar order. The Hannuka fields are declared early
        /// but hold December dates, and the Purim fields are declared late but hold February and
        /// March dates.
        /// </summary>
        public List<HolidayObject> SimchatTorah;

        /// <summary>
        /// Every instance builds its own new lists. Adding, removing or editing an entry on one
        /// instance does not touch another instance's table.
        /// </summary>
        public JewishHolidays() 
        {
            // The three RoshHashana lists run on consecutive days within each year. For example,
            // in 2023 they are 09-15, 09-16 and 09-17.
            RoshHashanaDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "09-25", Year = "2022"},
                new HolidayObject() { Date = "09-15", Year = "2023"},
                new HolidayObject() { Date = "10-02", Year = "2024"},
                new HolidayObject() { Date = "09-22", Year = "2025"},
                new HolidayObject() { Date = "09-11", Year = "2026"},
                new HolidayObject() { Date = "10-01", Year = "2027"},
                new HolidayObject() { Date = "09-20", Year = "2028"},
                new HolidayObject() { Date = "09-09", Year = "2029"},
                new HolidayObject() { Date = "09-27", Year = "2030"},
                new HolidayObject() { Date = "09-17", Year = "2031"},
                new HolidayObject() { Date = "09-05", Year = "2032"},
            };
            // Zero padding makes plain ordinal string comparison of two Date values from one year
            // agree with calendar order, so "09-26" sorts before "10-03". Comparing entries from
            // different years this way means nothing, because the year lives in the separate Year
            // field.
            RoshHashanaDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "09-26", Year = "2022"},
                new HolidayObject() { Date = "09-16", Year = "2023"},
                new HolidayObject() { Date = "10-03", Year = "2024"},
                new HolidayObject() { Date = "09-23", Year = "2025"},
                new HolidayObject() { Date = "09-12", Year = "2026"},
                new HolidayObject() { Date = "10-02", Year = "2027"},
                new HolidayObject() { Date = "09-21", Year = "2028"},
                new HolidayObject() { Date = "09-10", Year = "2029"},
                new HolidayObject() { Date = "09-28", Year = "2030"},
                new HolidayObject() { Date = "09-18", Year = "2031"},
                new HolidayObject() { Date = "09-06", Year = "2032"},
            };
            // Most years here fall in September, but 2024 and 2027 land in October, at 10-04 and
            // 10-03. A check on the day number alone, without the month, would match the wrong
            // month, so the full Date text has to match.
            RoshHashanaDay3 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "09-27", Year = "2022"},
                new HolidayObject() { Date = "09-17", Year = "2023"},
                new HolidayObject() { Date = "10-04", Year = "2024"},
                new HolidayObject() { Date = "09-24", Year = "2025"},
                new HolidayObject() { Date = "09-13", Year = "2026"},
                new HolidayObject() { Date = "10-03", Year = "2027"},
                new HolidayObject() { Date = "09-22", Year = "2028"},
                new HolidayObject() { Date = "09-11", Year = "2029"},
                new HolidayObject() { Date = "09-29", Year = "2030"},
                new HolidayObject() { Date = "09-19", Year = "2031"},
                new HolidayObject() { Date = "09-07", Year = "2032"},
            };
            // YomKippurDay1 and YomKippurDay2 hold consecutive days for the same year. For
            // example, 2024 is 10-11 then 10-12.
            YomKippurDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-04", Year = "2022"},
                new HolidayObject() { Date = "09-24", Year = "2023"},
                new HolidayObject() { Date = "10-11", Year = "2024"},
                new HolidayObject() { Date = "10-01", Year = "2025"},
                new HolidayObject() { Date = "09-20", Year = "2026"},
                new HolidayObject() { Date = "10-10", Year = "2027"},
                new HolidayObject() { Date = "09-29", Year = "2028"},
                new HolidayObject() { Date = "09-18", Year = "2029"},
                new HolidayObject() { Date = "10-06", Year = "2030"},
                new HolidayObject() { Date = "09-26", Year = "2031"},
                new HolidayObject() { Date = "09-14", Year = "2032"},
            };
            // YomKippurDay1 sits nine days after RoshHashanaDay1 of the same year, and
            // YomKippurDay2 ten days after it. For 2030, 09-27 plus 9 is 10-06 and plus 10 is
            // 10-07. Editing a RoshHashana date without shifting these two lists puts that spacing
            // out of step.
            YomKippurDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-05", Year = "2022"},
                new HolidayObject() { Date = "09-25", Year = "2023"},
                new HolidayObject() { Date = "10-12", Year = "2024"},
                new HolidayObject() { Date = "10-02", Year = "2025"},
                new HolidayObject() { Date = "09-21", Year = "2026"},
                new HolidayObject() { Date = "10-11", Year = "2027"},
                new HolidayObject() { Date = "09-30", Year = "2028"},
                new HolidayObject() { Date = "09-19", Year = "2029"},
                new HolidayObject() { Date = "10-07", Year = "2030"},
                new HolidayObject() { Date = "09-27", Year = "2031"},
                new HolidayObject() { Date = "09-15", Year = "2032"},
            };
            // All Hannuka entries fall in December, so no year's days cross into January. For
            // example, 2032 runs 12-27, 12-28 and 12-29, all still in 2032. An added day that
            // passed December 31 would need the next Year value, not the same one.
            HannukaDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "12-18", Year = "2022"},
                new HolidayObject() { Date = "12-07", Year = "2023"},
                new HolidayObject() { Date = "12-25", Year = "2024"},
                new HolidayObject() { Date = "12-14", Year = "2025"},
                new HolidayObject() { Date = "12-04", Year = "2026"},
                new HolidayObject() { Date = "12-24", Year = "2027"},
                new HolidayObject() { Date = "12-12", Year = "2028"},
                new HolidayObject() { Date = "12-01", Year = "2029"},
                new HolidayObject() { Date = "12-20", Year = "2030"},
                new HolidayObject() { Date = "12-09", Year = "2031"},
                new HolidayObject() { Date = "12-27", Year = "2032"},
            };
            // Across the years the dates jump back and forth: 12-19 for 2022, then 12-08 for 2023,
            // then 12-26 for 2024. The lists are ordered by Year only, so sorting a list by Date
            // alone would scramble the years.
            HannukaDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "12-19", Year = "2022"},
                new HolidayObject() { Date = "12-08", Year = "2023"},
                new HolidayObject() { Date = "12-26", Year = "2024"},
                new HolidayObject() { Date = "12-15", Year = "2025"},
                new HolidayObject() { Date = "12-05", Year = "2026"},
                new HolidayObject() { Date = "12-25", Year = "2027"},
                new HolidayObject() { Date = "12-13", Year = "2028"},
                new HolidayObject() { Date = "12-02", Year = "2029"},
                new HolidayObject() { Date = "12-21", Year = "2030"},
                new HolidayObject() { Date = "12-10", Year = "2031"},
                new HolidayObject() { Date = "12-28", Year = "2032"},
            };
            // For every year, HannukaDay3 holds the latest Date of all 39 lists, because the lists
            // outside Hannuka stay within February to October. Its 12-29 for 2032 is the last day
            // anywhere in the table.
            HannukaDay3 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "12-20", Year = "2022"},
                new HolidayObject() { Date = "12-09", Year = "2023"},
                new HolidayObject() { Date = "12-27", Year = "2024"},
                new HolidayObject() { Date = "12-16", Year = "2025"},
                new HolidayObject() { Date = "12-06", Year = "2026"},
                new HolidayObject() { Date = "12-26", Year = "2027"},
                new HolidayObject() { Date = "12-14", Year = "2028"},
                new HolidayObject() { Date = "12-03", Year = "2029"},
                new HolidayObject() { Date = "12-22", Year = "2030"},
                new HolidayObject() { Date = "12-11", Year = "2031"},
                new HolidayObject() { Date = "12-29", Year = "2032"},
            };
            // The Atzeret and Torah lists overlap in date with ShminiAtzeret and SimchatTorah for
            // every year. For example, AtzeretDay2 and ShminiAtzeret both hold 10-07 for 2023. A
            // date check across all lists can therefore match more than one list, and any count of
            // holidays per day must allow for that.
            AtzeretDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-16", Year = "2022"},
                new HolidayObject() { Date = "10-06", Year = "2023"},
                new HolidayObject() { Date = "10-23", Year = "2024"},
                new HolidayObject() { Date = "10-13", Year = "2025"},
                new HolidayObject() { Date = "10-02", Year = "2026"},
                new HolidayObject() { Date = "10-22", Year = "2027"},
                new HolidayObject() { Date = "10-11", Year = "2028"},
                new HolidayObject() { Date = "09-30", Year = "2029"},
                new HolidayObject() { Date = "10-18", Year = "2030"},
                new HolidayObject() { Date = "10-08", Year = "2031"},
                new HolidayObject() { Date = "09-26", Year = "2032"},
            };
            // AtzeretDay2 equals ShminiAtzeret entry for entry in all eleven years, from 10-17 for
            // 2022 to 09-27 for 2032. Changing a date in one of the two lists without the other
            // makes them disagree.
            AtzeretDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-17", Year = "2022"},
                new HolidayObject() { Date = "10-07", Year = "2023"},
                new HolidayObject() { Date = "10-24", Year = "2024"},
                new HolidayObject() { Date = "10-14", Year = "2025"},
                new HolidayObject() { Date = "10-03", Year = "2026"},
                new HolidayObject() { Date = "10-23", Year = "2027"},
                new HolidayObject() { Date = "10-12", Year = "2028"},
                new HolidayObject() { Date = "10-01", Year = "2029"},
                new HolidayObject() { Date = "10-19", Year = "2030"},
                new HolidayObject() { Date = "10-09", Year = "2031"},
                new HolidayObject() { Date = "09-27", Year = "2032"},
            };
            // TorahDay1 and SimchatTorah share dates in every year. For example, 2023 is 10-08
            // in both.
            TorahDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-18", Year = "2022"},
                new HolidayObject() { Date = "10-08", Year = "2023"},
                new HolidayObject() { Date = "10-25", Year = "2024"},
                new HolidayObject() { Date = "10-15", Year = "2025"},
                new HolidayObject() { Date = "10-04", Year = "2026"},
                new HolidayObject() { Date = "10-24", Year = "2027"},
                new HolidayObject() { Date = "10-13", Year = "2028"},
                new HolidayObject() { Date = "10-02", Year = "2029"},
                new HolidayObject() { Date = "10-20", Year = "2030"},
                new HolidayObject() { Date = "10-10", Year = "2031"},
                new HolidayObject() { Date = "09-28", Year = "2032"},
            };
            // TorahDay2 falls one day after TorahDay1 and SimchatTorah. Its Date is held by no
            // other list for the same year; 2023 gives 10-09, which appears nowhere else for 2023.
            TorahDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-19", Year = "2022"},
                new HolidayObject() { Date = "10-09", Year = "2023"},
                new HolidayObject() { Date = "10-26", Year = "2024"},
                new HolidayObject() { Date = "10-16", Year = "2025"},
                new HolidayObject() { Date = "10-05", Year = "2026"},
                new HolidayObject() { Date = "10-25", Year = "2027"},
                new HolidayObject() { Date = "10-14", Year = "2028"},
                new HolidayObject() { Date = "10-03", Year = "2029"},
                new HolidayObject() { Date = "10-21", Year = "2030"},
                new HolidayObject() { Date = "10-11", Year = "2031"},
                new HolidayObject() { Date = "09-29", Year = "2032"},
            };
            // The Shavuot lists hold consecutive days per year. For example, 2022 is 06-04,
            // 06-05 and 06-06.
            ShavuotDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "06-04", Year = "2022"},
                new HolidayObject() { Date = "05-25", Year = "2023"},
                new HolidayObject() { Date = "06-11", Year = "2024"},
                new HolidayObject() { Date = "06-01", Year = "2025"},
                new HolidayObject() { Date = "05-21", Year = "2026"},
                new HolidayObject() { Date = "06-10", Year = "2027"},
                new HolidayObject() { Date = "05-30", Year = "2028"},
                new HolidayObject() { Date = "05-19", Year = "2029"},
                new HolidayObject() { Date = "06-06", Year = "2030"},
                new HolidayObject() { Date = "05-27", Year = "2031"},
                new HolidayObject() { Date = "05-15", Year = "2032"},
            };
            // ShavuotDay1 comes 50 days after PassoverDay1 of the same year, and ShavuotDay2 comes
            // 51 days after it. For 2031, 04-07 plus 50 is 05-27 and plus 51 is 05-28.
            ShavuotDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "06-05", Year = "2022"},
                new HolidayObject() { Date = "05-26", Year = "2023"},
                new HolidayObject() { Date = "06-12", Year = "2024"},
                new HolidayObject() { Date = "06-02", Year = "2025"},
                new HolidayObject() { Date = "05-22", Year = "2026"},
                new HolidayObject() { Date = "06-11", Year = "2027"},
                new HolidayObject() { Date = "05-31", Year = "2028"},
                new HolidayObject() { Date = "05-20", Year = "2029"},
                new HolidayObject() { Date = "06-07", Year = "2030"},
                new HolidayObject() { Date = "05-28", Year = "2031"},
                new HolidayObject() { Date = "05-16", Year = "2032"},
            };
            // 2028 is the only year whose Shavuot run crosses months: 05-30, then 05-31, then
            // 06-01 in this list.
            ShavuotDay3 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "06-06", Year = "2022"},
                new HolidayObject() { Date = "05-27", Year = "2023"},
                new HolidayObject() { Date = "06-13", Year = "2024"},
                new HolidayObject() { Date = "06-03", Year = "2025"},
                new HolidayObject() { Date = "05-23", Year = "2026"},
                new HolidayObject() { Date = "06-12", Year = "2027"},
                new HolidayObject() { Date = "06-01", Year = "2028"},
                new HolidayObject() { Date = "05-21", Year = "2029"},
                new HolidayObject() { Date = "06-08", Year = "2030"},
                new HolidayObject() { Date = "05-29", Year = "2031"},
                new HolidayObject() { Date = "05-17", Year = "2032"},
            };
            // The nine Passover lists step one day at a time for each year. For example, 2022 runs
            // 04-15 through 04-23. Some years cross from March into April: 2032 runs 03-26 to
            // 04-03. That works because each Date carries its own month.
            PassoverDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-15", Year = "2022"},
                new HolidayObject() { Date = "04-05", Year = "2023"},
                new HolidayObject() { Date = "04-22", Year = "2024"},
                new HolidayObject() { Date = "04-12", Year = "2025"},
                new HolidayObject() { Date = "04-01", Year = "2026"},
                new HolidayObject() { Date = "04-21", Year = "2027"},
                new HolidayObject() { Date = "04-10", Year = "2028"},
                new HolidayObject() { Date = "03-30", Year = "2029"},
                new HolidayObject() { Date = "04-17", Year = "2030"},
                new HolidayObject() { Date = "04-07", Year = "2031"},
                new HolidayObject() { Date = "03-26", Year = "2032"},
            };

            // In 2029 the run also crosses from March into April, but earlier than in 2032.
            // PassoverDay1 is 03-30 and this list holds 03-31, so PassoverDay3 already moves to
            // 04-01.
            PassoverDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-16", Year = "2022"},
                new HolidayObject() { Date = "04-06", Year = "2023"},
                new HolidayObject() { Date = "04-23", Year = "2024"},
                new HolidayObject() { Date = "04-13", Year = "2025"},
                new HolidayObject() { Date = "04-02", Year = "2026"},
                new HolidayObject() { Date = "04-22", Year = "2027"},
                new HolidayObject() { Date = "04-11", Year = "2028"},
                new HolidayObject() { Date = "03-31", Year = "2029"},
                new HolidayObject() { Date = "04-18", Year = "2030"},
                new HolidayObject() { Date = "04-08", Year = "2031"},
                new HolidayObject() { Date = "03-27", Year = "2032"},
            };
            
            // The day list at which April begins differs by year: PassoverDay3 for 2029 and
            // PassoverDay7 for 2032, both at 04-01. Every other year holds April dates from
            // PassoverDay1 on.
            PassoverDay3 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-17", Year = "2022"},
                new HolidayObject() { Date = "04-07", Year = "2023"},
                new HolidayObject() { Date = "04-24", Year = "2024"},
                new HolidayObject() { Date = "04-14", Year = "2025"},
                new HolidayObject() { Date = "04-03", Year = "2026"},
                new HolidayObject() { Date = "04-23", Year = "2027"},
                new HolidayObject() { Date = "04-12", Year = "2028"},
                new HolidayObject() { Date = "04-01", Year = "2029"},
                new HolidayObject() { Date = "04-19", Year = "2030"},
                new HolidayObject() { Date = "04-09", Year = "2031"},
                new HolidayObject() { Date = "03-28", Year = "2032"},
            };
            
            // PassoverDay4 sits three days after PassoverDay1 in each year. For example, 2027
            // moves from 04-21 to 04-24.
            PassoverDay4 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-18", Year = "2022"},
                new HolidayObject() { Date = "04-08", Year = "2023"},
                new HolidayObject() { Date = "04-25", Year = "2024"},
                new HolidayObject() { Date = "04-15", Year = "2025"},
                new HolidayObject() { Date = "04-04", Year = "2026"},
                new HolidayObject() { Date = "04-24", Year = "2027"},
                new HolidayObject() { Date = "04-13", Year = "2028"},
                new HolidayObject() { Date = "04-02", Year = "2029"},
                new HolidayObject() { Date = "04-20", Year = "2030"},
                new HolidayObject() { Date = "04-10", Year = "2031"},
                new HolidayObject() { Date = "03-29", Year = "2032"},
            };
            // Every Passover list keeps the same Year order. Index 5 is therefore 2027 in all nine
            // lists, and reading PassoverDay1 to PassoverDay9 at that index gives 04-21 through
            // 04-29.
            PassoverDay5 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-19", Year = "2022"},
                new HolidayObject() { Date = "04-09", Year = "2023"},
                new HolidayObject() { Date = "04-26", Year = "2024"},
                new HolidayObject() { Date = "04-16", Year = "2025"},
                new HolidayObject() { Date = "04-05", Year = "2026"},
                new HolidayObject() { Date = "04-25", Year = "2027"},
                new HolidayObject() { Date = "04-14", Year = "2028"},
                new HolidayObject() { Date = "04-03", Year = "2029"},
                new HolidayObject() { Date = "04-21", Year = "2030"},
                new HolidayObject() { Date = "04-11", Year = "2031"},
                new HolidayObject() { Date = "03-30", Year = "2032"},
            };
            // For 2025, PassoverDay1 is 04-12 and this list holds 04-17, five days later. The same
            // five-day gap holds for every year, including 2032, which moves from 03-26 to 03-31.
            PassoverDay6 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-20", Year = "2022"},
                new HolidayObject() { Date = "04-10", Year = "2023"},
                new HolidayObject() { Date = "04-27", Year = "2024"},
                new HolidayObject() { Date = "04-17", Year = "2025"},
                new HolidayObject() { Date = "04-06", Year = "2026"},
                new HolidayObject() { Date = "04-26", Year = "2027"},
                new HolidayObject() { Date = "04-15", Year = "2028"},
                new HolidayObject() { Date = "04-04", Year = "2029"},
                new HolidayObject() { Date = "04-22", Year = "2030"},
                new HolidayObject() { Date = "04-12", Year = "2031"},
                new HolidayObject() { Date = "03-31", Year = "2032"},
            };
            // PassoverDay7 is six days after PassoverDay1 in each year. For 2028 that is 04-10 to
            // 04-16.
            PassoverDay7 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-21", Year = "2022"},
                new HolidayObject() { Date = "04-11", Year = "2023"},
                new HolidayObject() { Date = "04-28", Year = "2024"},
                new HolidayObject() { Date = "04-18", Year = "2025"},
                new HolidayObject() { Date = "04-07", Year = "2026"},
                new HolidayObject() { Date = "04-27", Year = "2027"},
                new HolidayObject() { Date = "04-16", Year = "2028"},
                new HolidayObject() { Date = "04-05", Year = "2029"},
                new HolidayObject() { Date = "04-23", Year = "2030"},
                new HolidayObject() { Date = "04-13", Year = "2031"},
                new HolidayObject() { Date = "04-01", Year = "2032"},
            };
            // Each PassoverDay8 entry is seven days after PassoverDay1. For example, 2023 moves
            // from 04-05 to 04-12.
            PassoverDay8 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-22", Year = "2022"},
                new HolidayObject() { Date = "04-12", Year = "2023"},
                new HolidayObject() { Date = "04-29", Year = "2024"},
                new HolidayObject() { Date = "04-19", Year = "2025"},
                new HolidayObject() { Date = "04-08", Year = "2026"},
                new HolidayObject() { Date = "04-28", Year = "2027"},
                new HolidayObject() { Date = "04-17", Year = "2028"},
                new HolidayObject() { Date = "04-06", Year = "2029"},
                new HolidayObject() { Date = "04-24", Year = "2030"},
                new HolidayObject() { Date = "04-14", Year = "2031"},
                new HolidayObject() { Date = "04-02", Year = "2032"},
            };
            // The 2024 run holds the latest dates of any year, 04-22 to 04-30. Its PassoverDay9
            // entry is therefore the last day of April, and the run stays inside one month.
            PassoverDay9 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "04-23", Year = "2022"},
                new HolidayObject() { Date = "04-13", Year = "2023"},
                new HolidayObject() { Date = "04-30", Year = "2024"},
                new HolidayObject() { Date = "04-20", Year = "2025"},
                new HolidayObject() { Date = "04-09", Year = "2026"},
                new HolidayObject() { Date = "04-29", Year = "2027"},
                new HolidayObject() { Date = "04-18", Year = "2028"},
                new HolidayObject() { Date = "04-07", Year = "2029"},
                new HolidayObject() { Date = "04-25", Year = "2030"},
                new HolidayObject() { Date = "04-15", Year = "2031"},
                new HolidayObject() { Date = "04-03", Year = "2032"},
            };
            // ErevPurim, Purim and ShushanPurim fall on three consecutive days in each year. For
            // example, 2029 is 02-28, 03-01 and 03-02, which crosses the month boundary.
            ErevPurim = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "03-16", Year = "2022"},
                new HolidayObject() { Date = "03-06", Year = "2023"},
                new HolidayObject() { Date = "03-23", Year = "2024"},
                new HolidayObject() { Date = "03-13", Year = "2025"},
                new HolidayObject() { Date = "03-02", Year = "2026"},
                new HolidayObject() { Date = "03-22", Year = "2027"},
                new HolidayObject() { Date = "03-11", Year = "2028"},
                new HolidayObject() { Date = "02-28", Year = "2029"},
                new HolidayObject() { Date = "03-18", Year = "2030"},
                new HolidayObject() { Date = "03-08", Year = "2031"},
                new HolidayObject() { Date = "02-25", Year = "2032"},
            };
            // Purim is in March for every year except 2032, where ErevPurim, Purim and
            // ShushanPurim hold 02-25, 02-26 and 02-27.
            Purim = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "03-17", Year = "2022"},
                new HolidayObject() { Date = "03-07", Year = "2023"},
                new HolidayObject() { Date = "03-24", Year = "2024"},
                new HolidayObject() { Date = "03-14", Year = "2025"},
                new HolidayObject() { Date = "03-03", Year = "2026"},
                new HolidayObject() { Date = "03-23", Year = "2027"},
                new HolidayObject() { Date = "03-12", Year = "2028"},
                new HolidayObject() { Date = "03-01", Year = "2029"},
                new HolidayObject() { Date = "03-19", Year = "2030"},
                new HolidayObject() { Date = "03-09", Year = "2031"},
                new HolidayObject() { Date = "02-26", Year = "2032"},
            };
            // ShushanPurim falls 28 days before PassoverDay1 in each year, so Purim is 29 days
            // before it. In 2032, a leap year, February has 29 days, so 02-27 plus 28 days is
            // 03-26.
            ShushanPurim = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "03-18", Year = "2022"},
                new HolidayObject() { Date = "03-08", Year = "2023"},
                new HolidayObject() { Date = "03-25", Year = "2024"},
                new HolidayObject() { Date = "03-15", Year = "2025"},
                new HolidayObject() { Date = "03-04", Year = "2026"},
                new HolidayObject() { Date = "03-24", Year = "2027"},
                new HolidayObject() { Date = "03-13", Year = "2028"},
                new HolidayObject() { Date = "03-02", Year = "2029"},
                new HolidayObject() { Date = "03-20", Year = "2030"},
                new HolidayObject() { Date = "03-10", Year = "2031"},
                new HolidayObject() { Date = "02-27", Year = "2032"},
            };
            // ErevTishaBAv falls one day before TishaBAv for the same year. For example, 2028 is
            // 07-31 then 08-01, which crosses from July into August.
            ErevTishaBAv = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "08-06", Year = "2022"},
                new HolidayObject() { Date = "07-26", Year = "2023"},
                new HolidayObject() { Date = "08-12", Year = "2024"},
                new HolidayObject() { Date = "08-02", Year = "2025"},
                new HolidayObject() { Date = "07-22", Year = "2026"},
                new HolidayObject() { Date = "08-11", Year = "2027"},
                new HolidayObject() { Date = "07-31", Year = "2028"},
                new HolidayObject() { Date = "07-21", Year = "2029"},
                new HolidayObject() { Date = "08-07", Year = "2030"},
                new HolidayObject() { Date = "07-28", Year = "2031"},
                new HolidayObject() { Date = "07-17", Year = "2032"},
            };
            // TishaBAv ranges from 07-18 for 2032 to 08-13 for 2024. Some years fall in July and
            // others in August, so the month cannot be assumed.
            TishaBAv = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "08-07", Year = "2022"},
                new HolidayObject() { Date = "07-27", Year = "2023"},
                new HolidayObject() { Date = "08-13", Year = "2024"},
                new HolidayObject() { Date = "08-03", Year = "2025"},
                new HolidayObject() { Date = "07-23", Year = "2026"},
                new HolidayObject() { Date = "08-12", Year = "2027"},
                new HolidayObject() { Date = "08-01", Year = "2028"},
                new HolidayObject() { Date = "07-22", Year = "2029"},
                new HolidayObject() { Date = "08-08", Year = "2030"},
                new HolidayObject() { Date = "07-29", Year = "2031"},
                new HolidayObject() { Date = "07-18", Year = "2032"},
            };
            // ErevSukkot falls one day before SukkotDay1 for each year. For example, 2023 is
            // 09-29 then 09-30.
            ErevSukkot = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-09", Year = "2022"},
                new HolidayObject() { Date = "09-29", Year = "2023"},
                new HolidayObject() { Date = "10-16", Year = "2024"},
                new HolidayObject() { Date = "10-06", Year = "2025"},
                new HolidayObject() { Date = "09-25", Year = "2026"},
                new HolidayObject() { Date = "10-15", Year = "2027"},
                new HolidayObject() { Date = "10-04", Year = "2028"},
                new HolidayObject() { Date = "09-23", Year = "2029"},
                new HolidayObject() { Date = "10-11", Year = "2030"},
                new HolidayObject() { Date = "10-01", Year = "2031"},
                new HolidayObject() { Date = "09-19", Year = "2032"},
            };
            // The seven Sukkot lists step one day at a time per year. For example, 2023
            // runs 09-30 to 10-06, crossing from September into October.
            SukkotDay1 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-10", Year = "2022"},
                new HolidayObject() { Date = "09-30", Year = "2023"},
                new HolidayObject() { Date = "10-17", Year = "2024"},
                new HolidayObject() { Date = "10-07", Year = "2025"},
                new HolidayObject() { Date = "09-26", Year = "2026"},
                new HolidayObject() { Date = "10-16", Year = "2027"},
                new HolidayObject() { Date = "10-05", Year = "2028"},
                new HolidayObject() { Date = "09-24", Year = "2029"},
                new HolidayObject() { Date = "10-12", Year = "2030"},
                new HolidayObject() { Date = "10-02", Year = "2031"},
                new HolidayObject() { Date = "09-20", Year = "2032"},
            };
            // SukkotDay2 falls seven days after YomKippurDay1. For example, 2027 moves from 10-10
            // to 10-17. Keeping the lists in step when a year is edited means shifting the Sukkot
            // lists along with the YomKippur lists.
            SukkotDay2 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-11", Year = "2022"},
                new HolidayObject() { Date = "10-01", Year = "2023"},
                new HolidayObject() { Date = "10-18", Year = "2024"},
                new HolidayObject() { Date = "10-08", Year = "2025"},
                new HolidayObject() { Date = "09-27", Year = "2026"},
                new HolidayObject() { Date = "10-17", Year = "2027"},
                new HolidayObject() { Date = "10-06", Year = "2028"},
                new HolidayObject() { Date = "09-25", Year = "2029"},
                new HolidayObject() { Date = "10-13", Year = "2030"},
                new HolidayObject() { Date = "10-03", Year = "2031"},
                new HolidayObject() { Date = "09-21", Year = "2032"},
            };
            // The day on which a year's Sukkot run reaches October differs by year. For 2023
            // SukkotDay2 is already 10-01, while 2022 stays in October from its first day.
            SukkotDay3 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-12", Year = "2022"},
                new HolidayObject() { Date = "10-02", Year = "2023"},
                new HolidayObject() { Date = "10-19", Year = "2024"},
                new HolidayObject() { Date = "10-09", Year = "2025"},
                new HolidayObject() { Date = "09-28", Year = "2026"},
                new HolidayObject() { Date = "10-18", Year = "2027"},
                new HolidayObject() { Date = "10-07", Year = "2028"},
                new HolidayObject() { Date = "09-26", Year = "2029"},
                new HolidayObject() { Date = "10-14", Year = "2030"},
                new HolidayObject() { Date = "10-04", Year = "2031"},
                new HolidayObject() { Date = "09-22", Year = "2032"},
            };
            // SukkotDay4 for 2028 is 10-08, three days after that year's SukkotDay1 of 10-05.
            // Every year keeps that three-day gap, such as 2029 moving from 09-24 to 09-27.
            SukkotDay4 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-13", Year = "2022"},
                new HolidayObject() { Date = "10-03", Year = "2023"},
                new HolidayObject() { Date = "10-20", Year = "2024"},
                new HolidayObject() { Date = "10-10", Year = "2025"},
                new HolidayObject() { Date = "09-29", Year = "2026"},
                new HolidayObject() { Date = "10-19", Year = "2027"},
                new HolidayObject() { Date = "10-08", Year = "2028"},
                new HolidayObject() { Date = "09-27", Year = "2029"},
                new HolidayObject() { Date = "10-15", Year = "2030"},
                new HolidayObject() { Date = "10-05", Year = "2031"},
                new HolidayObject() { Date = "09-23", Year = "2032"},
            };
            // In 2029 the whole Sukkot run stays in September, 09-24 to 09-30, and this list holds
            // 09-28. ShminiAtzeret is the list that moves to October for that year, at 10-01.
            SukkotDay5 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-14", Year = "2022"},
                new HolidayObject() { Date = "10-04", Year = "2023"},
                new HolidayObject() { Date = "10-21", Year = "2024"},
                new HolidayObject() { Date = "10-11", Year = "2025"},
                new HolidayObject() { Date = "09-30", Year = "2026"},
                new HolidayObject() { Date = "10-20", Year = "2027"},
                new HolidayObject() { Date = "10-09", Year = "2028"},
                new HolidayObject() { Date = "09-28", Year = "2029"},
                new HolidayObject() { Date = "10-16", Year = "2030"},
                new HolidayObject() { Date = "10-06", Year = "2031"},
                new HolidayObject() { Date = "09-24", Year = "2032"},
            };
            // For 2026, October begins at this list: SukkotDay5 holds 09-30 and SukkotDay6 holds
            // 10-01.
            SukkotDay6 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-15", Year = "2022"},
                new HolidayObject() { Date = "10-05", Year = "2023"},
                new HolidayObject() { Date = "10-22", Year = "2024"},
                new HolidayObject() { Date = "10-12", Year = "2025"},
                new HolidayObject() { Date = "10-01", Year = "2026"},
                new HolidayObject() { Date = "10-21", Year = "2027"},
                new HolidayObject() { Date = "10-10", Year = "2028"},
                new HolidayObject() { Date = "09-29", Year = "2029"},
                new HolidayObject() { Date = "10-17", Year = "2030"},
                new HolidayObject() { Date = "10-07", Year = "2031"},
                new HolidayObject() { Date = "09-25", Year = "2032"},
            };
            // SukkotDay7 matches AtzeretDay1 entry for entry in all eleven years, starting with
            // 10-16 for 2022. A date check over all lists therefore finds both of them for that
            // day, on top of the overlaps among the Atzeret, Torah, ShminiAtzeret and SimchatTorah
            // lists.
            SukkotDay7 = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-16", Year = "2022"},
                new HolidayObject() { Date = "10-06", Year = "2023"},
                new HolidayObject() { Date = "10-23", Year = "2024"},
                new HolidayObject() { Date = "10-13", Year = "2025"},
                new HolidayObject() { Date = "10-02", Year = "2026"},
                new HolidayObject() { Date = "10-22", Year = "2027"},
                new HolidayObject() { Date = "10-11", Year = "2028"},
                new HolidayObject() { Date = "09-30", Year = "2029"},
                new HolidayObject() { Date = "10-18", Year = "2030"},
                new HolidayObject() { Date = "10-08", Year = "2031"},
                new HolidayObject() { Date = "09-26", Year = "2032"},
            };
            // ShminiAtzeret falls one day after SukkotDay7 for the same year. For example,
            // 2024 is 10-23 then 10-24.
            ShminiAtzeret = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-17", Year = "2022"},
                new HolidayObject() { Date = "10-07", Year = "2023"},
                new HolidayObject() { Date = "10-24", Year = "2024"},
                new HolidayObject() { Date = "10-14", Year = "2025"},
                new HolidayObject() { Date = "10-03", Year = "2026"},
                new HolidayObject() { Date = "10-23", Year = "2027"},
                new HolidayObject() { Date = "10-12", Year = "2028"},
                new HolidayObject() { Date = "10-01", Year = "2029"},
                new HolidayObject() { Date = "10-19", Year = "2030"},
                new HolidayObject() { Date = "10-09", Year = "2031"},
                new HolidayObject() { Date = "09-27", Year = "2032"},
            };
            // SimchatTorah falls one day after ShminiAtzeret. For example, 2025 is 10-14
            // then 10-15.
            SimchatTorah = new List<HolidayObject>()
            {
                new HolidayObject() { Date = "10-18", Year = "2022"},
                new HolidayObject() { Date = "10-08", Year = "2023"},
                new HolidayObject() { Date = "10-25", Year = "2024"},
                new HolidayObject() { Date = "10-15", Year = "2025"},
                new HolidayObject() { Date = "10-04", Year = "2026"},
                new HolidayObject() { Date = "10-24", Year = "2027"},
                new HolidayObject() { Date = "10-13", Year = "2028"},
                new HolidayObject() { Date = "10-02", Year = "2029"},
                new HolidayObject() { Date = "10-20", Year = "2030"},
                new HolidayObject() { Date = "10-10", Year = "2031"},
                new HolidayObject() { Date = "09-28", Year = "2032"},
            };
        }

    }
}
