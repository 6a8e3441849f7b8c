/*
 * Builds a fixed table in which each public list stands for one named day of a festival or fast
 * and holds one entry per Gregorian year. Each entry pairs a zero-padded "MM-dd" text with a
 * four-digit year text. Nothing is computed: the constructor fills every list from literals each
 * time an instance is made. Within a festival, the lists run in the order the days fall, so Day1,
 * Day2 and so on step forward one calendar day at a time for the same year. A day counts as listed
 * only when a caller formats it the same way and finds an entry whose month-day text and year text
 * both match.
 */
using System.Collections.Generic;

namespace ProtectorNet.Holidays.DTO
{
    /// <summary>
    /// Exposes its data only as public, writable fields, so any holder of an instance can read,
    /// replace or edit a list. Each instance gets its own freshly built lists, so changes made
    /// through one instance are not seen by another.
    /// </summary>
    public class JewishHolidays
    {
        /// <summary>
        /// The three Rosh Hashana lists each hold eleven entries, one per year from 2022 to 2032,
        /// in ascending year order. Row for row, Day2 is the day after Day1 and Day3 is the day
        /// after Day2.
        /// </summary>
        public List<HolidayObject> RoshHashanaDay1;
        public List<HolidayObject> RoshHashanaDay2;
        public List<HolidayObject> RoshHashanaDay3;
        /// <summary>
        /// These two lists are consecutive days. In every row, YomKippurDay1 falls nine days after
        /// RoshHashanaDay1 of the same year; for 2023, 09-15 plus nine days gives 09-24.
        /// </summary>
        public List<HolidayObject> YomKippurDay1;
        public List<HolidayObject> YomKippurDay2;
        /// <summary>
        /// Hannuka is stored as eight consecutive days, with HannukaDay8Day as the day after
        /// HannukaDay8. When the run passes December 31, the January day is filed under the
        /// following year. Those lists can therefore hold two entries with the same year text and
        /// none for the year the festival began.
        /// </summary>
        public List<HolidayObject> HannukaDay1;
        public List<HolidayObject> HannukaDay2;
        public List<HolidayObject> HannukaDay3;
        public List<HolidayObject> HannukaDay4;
        public List<HolidayObject> HannukaDay5;
        public List<HolidayObject> HannukaDay6;
        public List<HolidayObject> HannukaDay7;
        public List<HolidayObject> HannukaDay8;
        /// <summary>
        /// Holds the day after HannukaDay8, so it shares the same rollover into January and the
        /// same doubled and missing year texts.
        /// </summary>
        public List<HolidayObject> HannukaDay8Day;
        /// <summary>
        /// Three consecutive days, with ShavuotDay2 and ShavuotDay3 each one day after the list
        /// before them in the same year.
        /// </summary>
        public List<HolidayObject> ShavuotDay1;
        public List<HolidayObject> ShavuotDay2;
        public List<HolidayObject> ShavuotDay3;
        /// <summary>
        /// Nine consecutive days, each list one day after the one before it for the same year.
        /// Where the run crosses from March into April, the April dates are written out in full in
        /// the later lists.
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
        /// Three consecutive days: Purim is the day after ErevPurim, and ShushanPurim is the day
        /// after Purim, all in the same year.
        /// </summary>
        public List<HolidayObject> ErevPurim;
        public List<HolidayObject> Purim;
        public List<HolidayObject> ShushanPurim;

        /// <summary>
        /// ErevTishaBAv holds the day before TishaBAv for the same year.
        /// </summary>
        public List<HolidayObject> ErevTishaBAv;
        public List<HolidayObject> TishaBAv;

        /// <summary>
        /// The Sukkot group runs as consecutive days: ErevSukkot, seven Sukkot days, then
        /// ShminiAtzeret and SimchatTorah, eleven days per year in all.
        /// </summary>
        public List<HolidayObject> ErevSukkot;
        public List<HolidayObject> SukkotDay1;
        public List<HolidayObject> SukkotDay2;
        public List<HolidayObject> SukkotDay3;
        public List<HolidayObject> SukkotDay4;
        public List<HolidayObject> SukkotDay5;
        public List<HolidayObject> SukkotDay6;
        public List<HolidayObject> SukkotDay7;
        public List<HolidayObject> ShminiAtzeret; // - 8th day of Sukkot
        public List<HolidayObject> SimchatTorah;

        /// <summary>
        /// Takes no input and reads nothing from outside. It allocates 41 lists of eleven entries
        /// each, 451 entries in all, on every call, so a caller that checks many days can build one
        /// instance and reuse it. Extending the calendar past 2032 means adding a row to every
        /// list. A day that falls in January must be filed under the next year, as the Hannuka
        /// lists already do.
        /// </summary>
        public JewishHolidays()
        {
            // Entries must keep the two-digit, zero-padded "MM-dd" form, because a string
            // comparison treats "09-05" and "9-5" as different days. With that form, ordinal order
            // of the texts within one year also matches calendar order. For example, 2022 gives
            // 09-25 here, 09-26 in RoshHashanaDay2 and 09-27 in RoshHashanaDay3.
            RoshHashanaDay1 = new List<HolidayObject>() {
                new HolidayObject() { Date="09-25",Year="2022"},
                new HolidayObject() { Date="09-15",Year="2023"},
                new HolidayObject() { Date="10-02",Year="2024"},
                new HolidayObject() { Date="09-22",Year="2025"},
                new HolidayObject() { Date="09-11",Year="2026"},
                new HolidayObject() { Date="10-01",Year="2027"},
                new HolidayObject() { Date="09-20",Year="2028"},
                new HolidayObject() { Date="09-09",Year="2029"},
                new HolidayObject() { Date="09-27",Year="2030"},
                new HolidayObject() { Date="09-17",Year="2031"},
                new HolidayObject() { Date="09-05",Year="2032"}};

            // Each row is the day after the RoshHashanaDay1 row of the same year. For 2024, 10-02
            // becomes 10-03, and for 2032, 09-05 becomes 09-06.
            RoshHashanaDay2 = new List<HolidayObject>() {
                    new HolidayObject() { Date="09-26",Year="2022"},
                    new HolidayObject() { Date="09-16",Year="2023"},
                    new HolidayObject() { Date="10-03",Year="2024"},
                    new HolidayObject() { Date="09-23",Year="2025"},
                    new HolidayObject() { Date="09-12",Year="2026"},
                    new HolidayObject() { Date="10-02",Year="2027"},
                    new HolidayObject() { Date="09-21",Year="2028"},
                    new HolidayObject() { Date="09-10",Year="2029"},
                    new HolidayObject() { Date="09-28",Year="2030"},
                    new HolidayObject() { Date="09-18",Year="2031"},
                    new HolidayObject() { Date="09-06",Year="2032"}};

            // Each row is the day after the RoshHashanaDay2 row of the same year. For 2032 the
            // three days read 09-05, 09-06 and 09-07.
            RoshHashanaDay3 = new List<HolidayObject>() {
                    new HolidayObject() { Date="09-27",Year="2022"},
                    new HolidayObject() { Date="09-17",Year="2023"},
                    new HolidayObject() { Date="10-04",Year="2024"},
                    new HolidayObject() { Date="09-24",Year="2025"},
                    new HolidayObject() { Date="09-13",Year="2026"},
                    new HolidayObject() { Date="10-03",Year="2027"},
                    new HolidayObject() { Date="09-22",Year="2028"},
                    new HolidayObject() { Date="09-11",Year="2029"},
                    new HolidayObject() { Date="09-29",Year="2030"},
                    new HolidayObject() { Date="09-19",Year="2031"},
                    new HolidayObject() { Date="09-07",Year="2032"}};

            // Each row is nine days after RoshHashanaDay1 for the same year. Month ends are rolled
            // over by hand. For 2025, 09-22 plus nine days is 10-01, not 09-31, because September
            // has thirty days. Likewise 2030 goes from 09-27 to 10-06.
            YomKippurDay1 = new List<HolidayObject>() {
             new HolidayObject() { Date="10-04",Year="2022"},
             new HolidayObject() { Date="09-24",Year="2023"},
             new HolidayObject() { Date="10-11",Year="2024"},
             new HolidayObject() { Date="10-01",Year="2025"},
             new HolidayObject() { Date="09-20",Year="2026"},
             new HolidayObject() { Date="10-10",Year="2027"},
             new HolidayObject() { Date="09-29",Year="2028"},
             new HolidayObject() { Date="09-18",Year="2029"},
             new HolidayObject() { Date="10-06",Year="2030"},
             new HolidayObject() { Date="09-26",Year="2031"},
             new HolidayObject() { Date="09-14",Year="2032"}};

            // Each row is the day after the YomKippurDay1 row of the same year. For 2028, 09-29
            // becomes 09-30, and for 2025, 10-01 becomes 10-02.
            YomKippurDay2 = new List<HolidayObject>() {
                new HolidayObject() { Date="10-05",Year="2022"},
                new HolidayObject() { Date="09-25",Year="2023"},
                new HolidayObject() { Date="10-12",Year="2024"},
                new HolidayObject() { Date="10-02",Year="2025"},
                new HolidayObject() { Date="09-21",Year="2026"},
                new HolidayObject() { Date="10-11",Year="2027"},
                new HolidayObject() { Date="09-30",Year="2028"},
                new HolidayObject() { Date="09-19",Year="2029"},
                new HolidayObject() { Date="10-07",Year="2030"},
                new HolidayObject() { Date="09-27",Year="2031"},
                new HolidayObject() { Date="09-15",Year="2032"}};

            // First of the eight Hannuka days. Every row is in December except 2032, which starts
            // at 11-27. The later Hannuka lists add one day per list to the same row, so for 2032
            // the run crosses into December partway through.
            HannukaDay1 =     new List<HolidayObject>() {
             new HolidayObject() { Date="12-18",Year="2022"},
             new HolidayObject() { Date="12-07",Year="2023"},
             new HolidayObject() { Date="12-25",Year="2024"},
             new HolidayObject() { Date="12-14",Year="2025"},
             new HolidayObject() { Date="12-04",Year="2026"},
             new HolidayObject() { Date="12-24",Year="2027"},
             new HolidayObject() { Date="12-12",Year="2028"},
             new HolidayObject() { Date="12-01",Year="2029"},
             new HolidayObject() { Date="12-20",Year="2030"},
             new HolidayObject() { Date="12-09",Year="2031"},
             new HolidayObject() { Date="11-27",Year="2032"}};

            // Each row is one day after HannukaDay1 for the same year. For 2032, 11-27 becomes
            // 11-28, and for 2024, 12-25 becomes 12-26.
            HannukaDay2 = new List<HolidayObject>() {
             new HolidayObject() { Date="12-19",Year="2022"},
             new HolidayObject() { Date="12-08",Year="2023"},
             new HolidayObject() { Date="12-26",Year="2024"},
             new HolidayObject() { Date="12-15",Year="2025"},
             new HolidayObject() { Date="12-05",Year="2026"},
             new HolidayObject() { Date="12-25",Year="2027"},
             new HolidayObject() { Date="12-13",Year="2028"},
             new HolidayObject() { Date="12-02",Year="2029"},
             new HolidayObject() { Date="12-21",Year="2030"},
             new HolidayObject() { Date="12-10",Year="2031"},
             new HolidayObject() { Date="11-28",Year="2032"}};

            // Each row is one day after HannukaDay2 for the same year. For 2032 this gives 11-29,
            // and for 2029 it gives 12-03.
            HannukaDay3 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-20",Year="2022"},
                new HolidayObject() { Date="12-09",Year="2023"},
                new HolidayObject() { Date="12-27",Year="2024"},
                new HolidayObject() { Date="12-16",Year="2025"},
                new HolidayObject() { Date="12-06",Year="2026"},
                new HolidayObject() { Date="12-26",Year="2027"},
                new HolidayObject() { Date="12-14",Year="2028"},
                new HolidayObject() { Date="12-03",Year="2029"},
                new HolidayObject() { Date="12-22",Year="2030"},
                new HolidayObject() { Date="12-11",Year="2031"},
                new HolidayObject() { Date="11-29",Year="2032"}};

            // Each row is one day after HannukaDay3 for the same year. For 2032 this gives 11-30,
            // the last day of November, so the 2032 row in HannukaDay5 must roll over to 12-01.
            HannukaDay4 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-21",Year="2022"},
                new HolidayObject() { Date="12-10",Year="2023"},
                new HolidayObject() { Date="12-28",Year="2024"},
                new HolidayObject() { Date="12-17",Year="2025"},
                new HolidayObject() { Date="12-07",Year="2026"},
                new HolidayObject() { Date="12-27",Year="2027"},
                new HolidayObject() { Date="12-15",Year="2028"},
                new HolidayObject() { Date="12-04",Year="2029"},
                new HolidayObject() { Date="12-23",Year="2030"},
                new HolidayObject() { Date="12-12",Year="2031"},
                new HolidayObject() { Date="11-30",Year="2032"}};

            // Each row is one day after HannukaDay4 for the same year. The 2032 row is 12-01
            // because November has thirty days, which follows 11-30 in HannukaDay4.
            HannukaDay5 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-22",Year="2022"},
                new HolidayObject() { Date="12-11",Year="2023"},
                new HolidayObject() { Date="12-29",Year="2024"},
                new HolidayObject() { Date="12-18",Year="2025"},
                new HolidayObject() { Date="12-08",Year="2026"},
                new HolidayObject() { Date="12-28",Year="2027"},
                new HolidayObject() { Date="12-16",Year="2028"},
                new HolidayObject() { Date="12-05",Year="2029"},
                new HolidayObject() { Date="12-24",Year="2030"},
                new HolidayObject() { Date="12-13",Year="2031"},
                new HolidayObject() { Date="12-01",Year="2032"}};

            // Each row is one day after HannukaDay5 for the same year. For 2024 this gives 12-30,
            // which leaves only one more December day for that year's run.
            HannukaDay6 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-23",Year="2022"},
                new HolidayObject() { Date="12-12",Year="2023"},
                new HolidayObject() { Date="12-30",Year="2024"},
                new HolidayObject() { Date="12-19",Year="2025"},
                new HolidayObject() { Date="12-09",Year="2026"},
                new HolidayObject() { Date="12-29",Year="2027"},
                new HolidayObject() { Date="12-17",Year="2028"},
                new HolidayObject() { Date="12-06",Year="2029"},
                new HolidayObject() { Date="12-25",Year="2030"},
                new HolidayObject() { Date="12-14",Year="2031"},
                new HolidayObject() { Date="12-02",Year="2032"}};

            // Each row is one day after HannukaDay6 for the same year. The 2024 row reaches 12-31,
            // so the next day of that run falls in January and is filed under the following year
            // in HannukaDay8.
            HannukaDay7 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-24",Year="2022"},
                new HolidayObject() { Date="12-13",Year="2023"},
                new HolidayObject() { Date="12-31",Year="2024"},
                new HolidayObject() { Date="12-20",Year="2025"},
                new HolidayObject() { Date="12-10",Year="2026"},
                new HolidayObject() { Date="12-30",Year="2027"},
                new HolidayObject() { Date="12-18",Year="2028"},
                new HolidayObject() { Date="12-07",Year="2029"},
                new HolidayObject() { Date="12-26",Year="2030"},
                new HolidayObject() { Date="12-15",Year="2031"},
                new HolidayObject() { Date="12-03",Year="2032"}};

            // The third entry is 01-01 filed under "2025" because it follows 2024's 12-31. As a
            // result, this list has no "2024" entry and two "2025" entries, "01-01" and "12-21".
            // Selecting a row by year alone would find two matches for 2025 and none for 2024.
            // Matching both texts gives exactly one result per day, and the rows stay in ascending
            // calendar order.
            HannukaDay8 = new List<HolidayObject>() {
                new HolidayObject() { Date="12-25",Year="2022"},
                new HolidayObject() { Date="12-14",Year="2023"},
                new HolidayObject() { Date="01-01",Year="2025"},
                new HolidayObject() { Date="12-21",Year="2025"},
                new HolidayObject() { Date="12-11",Year="2026"},
                new HolidayObject() { Date="12-31",Year="2027"},
                new HolidayObject() { Date="12-19",Year="2028"},
                new HolidayObject() { Date="12-08",Year="2029"},
                new HolidayObject() { Date="12-27",Year="2030"},
                new HolidayObject() { Date="12-16",Year="2031"},
                new HolidayObject() { Date="12-04",Year="2032"}};

            // Each row is one day after HannukaDay8 for the same run, and two runs cross New Year
            // here. The 2024 run ends at 01-02 under "2025". The 2027 run's HannukaDay8 is 12-31,
            // so its next day is 01-01 under "2028". The list therefore has no "2024" or "2027"
            // entry and two entries each for "2025" and "2028".
            HannukaDay8Day = new List<HolidayObject>() {
                new HolidayObject() { Date="12-26",Year="2022"},
                new HolidayObject() { Date="12-15",Year="2023"},
                new HolidayObject() { Date="01-02",Year="2025"},
                new HolidayObject() { Date="12-22",Year="2025"},
                new HolidayObject() { Date="12-12",Year="2026"},
                new HolidayObject() { Date="01-01",Year="2028"},
                new HolidayObject() { Date="12-20",Year="2028"},
                new HolidayObject() { Date="12-09",Year="2029"},
                new HolidayObject() { Date="12-28",Year="2030"},
                new HolidayObject() { Date="12-17",Year="2031"},
                new HolidayObject() { Date="12-05",Year="2032"}};

            // Each row falls fifty days after PassoverDay1 of the same year. For 2023, 04-05 plus
            // thirty days is 05-05, and twenty more gives 05-25. For 2032, 03-26 plus fifty days
            // gives 05-15. This holds in every row.
            ShavuotDay1 = new List<HolidayObject>() {
             new HolidayObject() { Date="06-04",Year="2022"},
             new HolidayObject() { Date="05-25",Year="2023"},
             new HolidayObject() { Date="06-11",Year="2024"},
             new HolidayObject() { Date="06-01",Year="2025"},
             new HolidayObject() { Date="05-21",Year="2026"},
             new HolidayObject() { Date="06-10",Year="2027"},
             new HolidayObject() { Date="05-30",Year="2028"},
             new HolidayObject() { Date="05-19",Year="2029"},
             new HolidayObject() { Date="06-06",Year="2030"},
             new HolidayObject() { Date="05-27",Year="2031"},
             new HolidayObject() { Date="05-15",Year="2032"}};

            // Each row is one day after ShavuotDay1 for the same year. For 2028, 05-30 becomes
            // 05-31, and for 2032, 05-15 becomes 05-16.
            ShavuotDay2 = new List<HolidayObject>() {
                new HolidayObject() { Date="06-05",Year="2022"},
                new HolidayObject() { Date="05-26",Year="2023"},
                new HolidayObject() { Date="06-12",Year="2024"},
                new HolidayObject() { Date="06-02",Year="2025"},
                new HolidayObject() { Date="05-22",Year="2026"},
                new HolidayObject() { Date="06-11",Year="2027"},
                new HolidayObject() { Date="05-31",Year="2028"},
                new HolidayObject() { Date="05-20",Year="2029"},
                new HolidayObject() { Date="06-07",Year="2030"},
                new HolidayObject() { Date="05-28",Year="2031"},
                new HolidayObject() { Date="05-16",Year="2032"}};

            // Each row is one day after ShavuotDay2 for the same year. For 2028 the day after
            // 05-31 is 06-01, because May has thirty-one days, and the next month is written out
            // here.
            ShavuotDay3 = new List<HolidayObject>() {
               new HolidayObject() { Date="06-06",Year="2022"},
               new HolidayObject() { Date="05-27",Year="2023"},
               new HolidayObject() { Date="06-13",Year="2024"},
               new HolidayObject() { Date="06-03",Year="2025"},
               new HolidayObject() { Date="05-23",Year="2026"},
               new HolidayObject() { Date="06-12",Year="2027"},
               new HolidayObject() { Date="06-01",Year="2028"},
               new HolidayObject() { Date="05-21",Year="2029"},
               new HolidayObject() { Date="06-08",Year="2030"},
               new HolidayObject() { Date="05-29",Year="2031"},
               new HolidayObject() { Date="05-17",Year="2032"}};

            // First of nine consecutive Passover days. Most rows fall in April, but 2029 starts at
            // 03-30 and 2032 at 03-26, so their later days cross into April in the lists below.
            PassoverDay1 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-15",Year="2022"},
                new HolidayObject() { Date="04-05",Year="2023"},
                new HolidayObject() { Date="04-22",Year="2024"},
                new HolidayObject() { Date="04-12",Year="2025"},
                new HolidayObject() { Date="04-01",Year="2026"},
                new HolidayObject() { Date="04-21",Year="2027"},
                new HolidayObject() { Date="04-10",Year="2028"},
                new HolidayObject() { Date="03-30",Year="2029"},
                new HolidayObject() { Date="04-17",Year="2030"},
                new HolidayObject() { Date="04-07",Year="2031"},
                new HolidayObject() { Date="03-26",Year="2032"}};

            // Each row is one day after PassoverDay1 for the same year. For 2029, 03-30 becomes
            // 03-31, and for 2032, 03-26 becomes 03-27.
            PassoverDay2 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-16",Year="2022"},
                new HolidayObject() { Date="04-06",Year="2023"},
                new HolidayObject() { Date="04-23",Year="2024"},
                new HolidayObject() { Date="04-13",Year="2025"},
                new HolidayObject() { Date="04-02",Year="2026"},
                new HolidayObject() { Date="04-22",Year="2027"},
                new HolidayObject() { Date="04-11",Year="2028"},
                new HolidayObject() { Date="03-31",Year="2029"},
                new HolidayObject() { Date="04-18",Year="2030"},
                new HolidayObject() { Date="04-08",Year="2031"},
                new HolidayObject() { Date="03-27",Year="2032"}};

            // Each row is one day after PassoverDay2 for the same year. The 2029 row crosses into
            // April at 04-01 because March has thirty-one days, while 2032 is still in March at
            // 03-28.
            PassoverDay3 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-17",Year="2022"},
                new HolidayObject() { Date="04-07",Year="2023"},
                new HolidayObject() { Date="04-24",Year="2024"},
                new HolidayObject() { Date="04-14",Year="2025"},
                new HolidayObject() { Date="04-03",Year="2026"},
                new HolidayObject() { Date="04-23",Year="2027"},
                new HolidayObject() { Date="04-12",Year="2028"},
                new HolidayObject() { Date="04-01",Year="2029"},
                new HolidayObject() { Date="04-19",Year="2030"},
                new HolidayObject() { Date="04-09",Year="2031"},
                new HolidayObject() { Date="03-28",Year="2032"}};

            // Each row is one day after PassoverDay3 for the same year. For 2032 this gives 03-29,
            // and for 2029 it gives 04-02.
            PassoverDay4 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-18",Year="2022"},
                new HolidayObject() { Date="04-08",Year="2023"},
                new HolidayObject() { Date="04-25",Year="2024"},
                new HolidayObject() { Date="04-15",Year="2025"},
                new HolidayObject() { Date="04-04",Year="2026"},
                new HolidayObject() { Date="04-24",Year="2027"},
                new HolidayObject() { Date="04-13",Year="2028"},
                new HolidayObject() { Date="04-02",Year="2029"},
                new HolidayObject() { Date="04-20",Year="2030"},
                new HolidayObject() { Date="04-10",Year="2031"},
                new HolidayObject() { Date="03-29",Year="2032"}};

            // Each row is one day after PassoverDay4 for the same year. For 2032 this gives 03-30,
            // and for 2024 it gives 04-26.
            PassoverDay5 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-19",Year="2022"},
                new HolidayObject() { Date="04-09",Year="2023"},
                new HolidayObject() { Date="04-26",Year="2024"},
                new HolidayObject() { Date="04-16",Year="2025"},
                new HolidayObject() { Date="04-05",Year="2026"},
                new HolidayObject() { Date="04-25",Year="2027"},
                new HolidayObject() { Date="04-14",Year="2028"},
                new HolidayObject() { Date="04-03",Year="2029"},
                new HolidayObject() { Date="04-21",Year="2030"},
                new HolidayObject() { Date="04-11",Year="2031"},
                new HolidayObject() { Date="03-30",Year="2032"}};

            // Each row is one day after PassoverDay5 for the same year. For 2032 this gives 03-31,
            // the last March day, so the 2032 row in PassoverDay7 must move to April.
            PassoverDay6 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-20",Year="2022"},
                new HolidayObject() { Date="04-10",Year="2023"},
                new HolidayObject() { Date="04-27",Year="2024"},
                new HolidayObject() { Date="04-17",Year="2025"},
                new HolidayObject() { Date="04-06",Year="2026"},
                new HolidayObject() { Date="04-26",Year="2027"},
                new HolidayObject() { Date="04-15",Year="2028"},
                new HolidayObject() { Date="04-04",Year="2029"},
                new HolidayObject() { Date="04-22",Year="2030"},
                new HolidayObject() { Date="04-12",Year="2031"},
                new HolidayObject() { Date="03-31",Year="2032"}};

            // Each row is one day after PassoverDay6 for the same year. The 2032 row is 04-01,
            // which follows 03-31, and the remaining 2032 rows continue in April.
            PassoverDay7 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-21",Year="2022"},
                new HolidayObject() { Date="04-11",Year="2023"},
                new HolidayObject() { Date="04-28",Year="2024"},
                new HolidayObject() { Date="04-18",Year="2025"},
                new HolidayObject() { Date="04-07",Year="2026"},
                new HolidayObject() { Date="04-27",Year="2027"},
                new HolidayObject() { Date="04-16",Year="2028"},
                new HolidayObject() { Date="04-05",Year="2029"},
                new HolidayObject() { Date="04-23",Year="2030"},
                new HolidayObject() { Date="04-13",Year="2031"},
                new HolidayObject() { Date="04-01",Year="2032"}};

            // Each row is one day after PassoverDay7 for the same year. For 2032 this gives 04-02,
            // and for 2024 it gives 04-29.
            PassoverDay8 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-22",Year="2022"},
                new HolidayObject() { Date="04-12",Year="2023"},
                new HolidayObject() { Date="04-29",Year="2024"},
                new HolidayObject() { Date="04-19",Year="2025"},
                new HolidayObject() { Date="04-08",Year="2026"},
                new HolidayObject() { Date="04-28",Year="2027"},
                new HolidayObject() { Date="04-17",Year="2028"},
                new HolidayObject() { Date="04-06",Year="2029"},
                new HolidayObject() { Date="04-24",Year="2030"},
                new HolidayObject() { Date="04-14",Year="2031"},
                new HolidayObject() { Date="04-02",Year="2032"}};

            // Last of the nine Passover days, one day after PassoverDay8 for the same year. For
            // 2024 this reaches 04-30, the last day of April, and for 2032 it gives 04-03.
            PassoverDay9 = new List<HolidayObject>() {
                new HolidayObject() { Date="04-23",Year="2022"},
                new HolidayObject() { Date="04-13",Year="2023"},
                new HolidayObject() { Date="04-30",Year="2024"},
                new HolidayObject() { Date="04-20",Year="2025"},
                new HolidayObject() { Date="04-09",Year="2026"},
                new HolidayObject() { Date="04-29",Year="2027"},
                new HolidayObject() { Date="04-18",Year="2028"},
                new HolidayObject() { Date="04-07",Year="2029"},
                new HolidayObject() { Date="04-25",Year="2030"},
                new HolidayObject() { Date="04-15",Year="2031"},
                new HolidayObject() { Date="04-03",Year="2032"}};

            // First of three consecutive Purim days. From 2022 on, the rows fall in late February
            // or March. For 2029 the row is 02-28, the last day of February in a year that is not
            // a leap year, so the 2029 Purim row must be 03-01.
            ErevPurim = new List<HolidayObject>() {
                new HolidayObject() { Date="03-16",Year="2022"},
                new HolidayObject() { Date="03-06",Year="2023"},
                new HolidayObject() { Date="03-23",Year="2024"},
                new HolidayObject() { Date="03-13",Year="2025"},
                new HolidayObject() { Date="03-02",Year="2026"},
                new HolidayObject() { Date="03-22",Year="2027"},
                new HolidayObject() { Date="03-11",Year="2028"},
                new HolidayObject() { Date="02-28",Year="2029"},
                new HolidayObject() { Date="03-18",Year="2030"},
                new HolidayObject() { Date="03-08",Year="2031"},
                new HolidayObject() { Date="02-25",Year="2032"}};

            // Each row is the day after ErevPurim for the same year. The 2029 row is 03-01 because
            // February 2029 has twenty-eight days. In 2032, a leap year, all three days stay in
            // February: 02-25, 02-26 and 02-27.
            Purim = new List<HolidayObject>() {
                new HolidayObject() { Date="03-17",Year="2022"},
                new HolidayObject() { Date="03-07",Year="2023"},
                new HolidayObject() { Date="03-24",Year="2024"},
                new HolidayObject() { Date="03-14",Year="2025"},
                new HolidayObject() { Date="03-03",Year="2026"},
                new HolidayObject() { Date="03-23",Year="2027"},
                new HolidayObject() { Date="03-12",Year="2028"},
                new HolidayObject() { Date="03-01",Year="2029"},
                new HolidayObject() { Date="03-19",Year="2030"},
                new HolidayObject() { Date="03-09",Year="2031"},
                new HolidayObject() { Date="02-26",Year="2032"}};

            // Each row is the day after Purim for the same year. For 2023, 03-07 becomes 03-08,
            // and for 2032, 02-26 becomes 02-27.
            ShushanPurim = new List<HolidayObject>() {
                new HolidayObject() { Date="03-18",Year="2022"},
                new HolidayObject() { Date="03-08",Year="2023"},
                new HolidayObject() { Date="03-25",Year="2024"},
                new HolidayObject() { Date="03-15",Year="2025"},
                new HolidayObject() { Date="03-04",Year="2026"},
                new HolidayObject() { Date="03-24",Year="2027"},
                new HolidayObject() { Date="03-13",Year="2028"},
                new HolidayObject() { Date="03-02",Year="2029"},
                new HolidayObject() { Date="03-20",Year="2030"},
                new HolidayObject() { Date="03-10",Year="2031"},
                new HolidayObject() { Date="02-27",Year="2032"}};

            // Each row is the day before TishaBAv for the same year. From 2022 on, every row falls
            // in late July or August. For 2028 the row is 07-31, the last July day.
            ErevTishaBAv = new List<HolidayObject>() {
                new HolidayObject() { Date="08-06",Year="2022"},
                new HolidayObject() { Date="07-26",Year="2023"},
                new HolidayObject() { Date="08-12",Year="2024"},
                new HolidayObject() { Date="08-02",Year="2025"},
                new HolidayObject() { Date="07-22",Year="2026"},
                new HolidayObject() { Date="08-11",Year="2027"},
                new HolidayObject() { Date="07-31",Year="2028"},
                new HolidayObject() { Date="07-21",Year="2029"},
                new HolidayObject() { Date="08-07",Year="2030"},
                new HolidayObject() { Date="07-28",Year="2031"},
                new HolidayObject() { Date="07-17",Year="2032"}};

            // Each row is the day after ErevTishaBAv for the same year. For 2028, the day after
            // 07-31 is 08-01, so the two lists can fall in different months. For 2023, 07-26
            // becomes 07-27.
            TishaBAv = new List<HolidayObject>() {
                new HolidayObject() { Date="08-07",Year="2022"},
                new HolidayObject() { Date="07-27",Year="2023"},
                new HolidayObject() { Date="08-13",Year="2024"},
                new HolidayObject() { Date="08-03",Year="2025"},
                new HolidayObject() { Date="07-23",Year="2026"},
                new HolidayObject() { Date="08-12",Year="2027"},
                new HolidayObject() { Date="08-01",Year="2028"},
                new HolidayObject() { Date="07-22",Year="2029"},
                new HolidayObject() { Date="08-08",Year="2030"},
                new HolidayObject() { Date="07-29",Year="2031"},
                new HolidayObject() { Date="07-18",Year="2032"}};
            // Each row is the day before SukkotDay1 for the same year. For 2023, 09-29 comes
            // before 09-30, and for 2024, 10-16 comes before 10-17.
            ErevSukkot = new List<HolidayObject>() {
                new HolidayObject() { Date="10-09",Year="2022"},
                new HolidayObject() { Date="09-29",Year="2023"},
                new HolidayObject() { Date="10-16",Year="2024"},
                new HolidayObject() { Date="10-06",Year="2025"},
                new HolidayObject() { Date="09-25",Year="2026"},
                new HolidayObject() { Date="10-15",Year="2027"},
                new HolidayObject() { Date="10-04",Year="2028"},
                new HolidayObject() { Date="09-23",Year="2029"},
                new HolidayObject() { Date="10-11",Year="2030"},
                new HolidayObject() { Date="10-01",Year="2031"},
                new HolidayObject() { Date="09-19",Year="2032"}};

            // From 2022 on, each row falls fifteen days after RoshHashanaDay1 of the same year.
            // For 2025, 09-22 plus eight days reaches 09-30, and seven more gives 10-07. For 2032,
            // 09-05 plus fifteen days gives 09-20.
            SukkotDay1 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-10",Year="2022"},
                new HolidayObject() { Date="09-30",Year="2023"},
                new HolidayObject() { Date="10-17",Year="2024"},
                new HolidayObject() { Date="10-07",Year="2025"},
                new HolidayObject() { Date="09-26",Year="2026"},
                new HolidayObject() { Date="10-16",Year="2027"},
                new HolidayObject() { Date="10-05",Year="2028"},
                new HolidayObject() { Date="09-24",Year="2029"},
                new HolidayObject() { Date="10-12",Year="2030"},
                new HolidayObject() { Date="10-02",Year="2031"},
                new HolidayObject() { Date="09-20",Year="2032"}};

            // Each row is one day after SukkotDay1 for the same year. For 2023, 09-30 is the last
            // September day, so the row here is 10-01.
            SukkotDay2 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-11",Year="2022"},
                new HolidayObject() { Date="10-01",Year="2023"},
                new HolidayObject() { Date="10-18",Year="2024"},
                new HolidayObject() { Date="10-08",Year="2025"},
                new HolidayObject() { Date="09-27",Year="2026"},
                new HolidayObject() { Date="10-17",Year="2027"},
                new HolidayObject() { Date="10-06",Year="2028"},
                new HolidayObject() { Date="09-25",Year="2029"},
                new HolidayObject() { Date="10-13",Year="2030"},
                new HolidayObject() { Date="10-03",Year="2031"},
                new HolidayObject() { Date="09-21",Year="2032"}};

            // Each row is one day after SukkotDay2 for the same year. For 2029 this gives 09-26,
            // and for 2024 it gives 10-19.
            SukkotDay3 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-12",Year="2022"},
                new HolidayObject() { Date="10-02",Year="2023"},
                new HolidayObject() { Date="10-19",Year="2024"},
                new HolidayObject() { Date="10-09",Year="2025"},
                new HolidayObject() { Date="09-28",Year="2026"},
                new HolidayObject() { Date="10-18",Year="2027"},
                new HolidayObject() { Date="10-07",Year="2028"},
                new HolidayObject() { Date="09-26",Year="2029"},
                new HolidayObject() { Date="10-14",Year="2030"},
                new HolidayObject() { Date="10-04",Year="2031"},
                new HolidayObject() { Date="09-22",Year="2032"}};

            // Each row is one day after SukkotDay3 for the same year. For 2026 this gives 09-29,
            // and for 2032 it gives 09-23.
            SukkotDay4 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-13",Year="2022"},
                new HolidayObject() { Date="10-03",Year="2023"},
                new HolidayObject() { Date="10-20",Year="2024"},
                new HolidayObject() { Date="10-10",Year="2025"},
                new HolidayObject() { Date="09-29",Year="2026"},
                new HolidayObject() { Date="10-19",Year="2027"},
                new HolidayObject() { Date="10-08",Year="2028"},
                new HolidayObject() { Date="09-27",Year="2029"},
                new HolidayObject() { Date="10-15",Year="2030"},
                new HolidayObject() { Date="10-05",Year="2031"},
                new HolidayObject() { Date="09-23",Year="2032"}};

            // Each row is one day after SukkotDay4 for the same year. For 2026 this gives 09-30,
            // the last September day, so the 2026 row in SukkotDay6 moves to October.
            SukkotDay5 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-14",Year="2022"},
                new HolidayObject() { Date="10-04",Year="2023"},
                new HolidayObject() { Date="10-21",Year="2024"},
                new HolidayObject() { Date="10-11",Year="2025"},
                new HolidayObject() { Date="09-30",Year="2026"},
                new HolidayObject() { Date="10-20",Year="2027"},
                new HolidayObject() { Date="10-09",Year="2028"},
                new HolidayObject() { Date="09-28",Year="2029"},
                new HolidayObject() { Date="10-16",Year="2030"},
                new HolidayObject() { Date="10-06",Year="2031"},
                new HolidayObject() { Date="09-24",Year="2032"}};

            // Each row is one day after SukkotDay5 for the same year. The 2026 row is 10-01
            // because September has thirty days. For 2029 the row stays in September at 09-29.
            SukkotDay6 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-15",Year="2022"},
                new HolidayObject() { Date="10-05",Year="2023"},
                new HolidayObject() { Date="10-22",Year="2024"},
                new HolidayObject() { Date="10-12",Year="2025"},
                new HolidayObject() { Date="10-01",Year="2026"},
                new HolidayObject() { Date="10-21",Year="2027"},
                new HolidayObject() { Date="10-10",Year="2028"},
                new HolidayObject() { Date="09-29",Year="2029"},
                new HolidayObject() { Date="10-17",Year="2030"},
                new HolidayObject() { Date="10-07",Year="2031"},
                new HolidayObject() { Date="09-25",Year="2032"}};

            // Each row is one day after SukkotDay6 for the same year. For 2029 this gives 09-30,
            // which pushes the 2029 row in ShminiAtzeret to 10-01.
            SukkotDay7 =     new List<HolidayObject>() {
                new HolidayObject() { Date="10-16",Year="2022"},
                new HolidayObject() { Date="10-06",Year="2023"},
                new HolidayObject() { Date="10-23",Year="2024"},
                new HolidayObject() { Date="10-13",Year="2025"},
                new HolidayObject() { Date="10-02",Year="2026"},
                new HolidayObject() { Date="10-22",Year="2027"},
                new HolidayObject() { Date="10-11",Year="2028"},
                new HolidayObject() { Date="09-30",Year="2029"},
                new HolidayObject() { Date="10-18",Year="2030"},
                new HolidayObject() { Date="10-08",Year="2031"},
                new HolidayObject() { Date="09-26",Year="2032"}};

            // Each row is one day after SukkotDay7 for the same year. For 2029 the day after 09-30
            // is 10-01, and for 2032 the day after 09-26 is 09-27.
            ShminiAtzeret = new List<HolidayObject>() { // - 8th day of Sukkot
                new HolidayObject() { Date="10-17",Year="2022"},
                new HolidayObject() { Date="10-07",Year="2023"},
                new HolidayObject() { Date="10-24",Year="2024"},
                new HolidayObject() { Date="10-14",Year="2025"},
                new HolidayObject() { Date="10-03",Year="2026"},
                new HolidayObject() { Date="10-23",Year="2027"},
                new HolidayObject() { Date="10-12",Year="2028"},
                new HolidayObject() { Date="10-01",Year="2029"},
                new HolidayObject() { Date="10-19",Year="2030"},
                new HolidayObject() { Date="10-09",Year="2031"},
                new HolidayObject() { Date="09-27",Year="2032"}};

            // Each row is the day after ShminiAtzeret for the same year, which makes it the
            // eleventh and last day of the Sukkot group. For 2029 this gives 10-02, and for 2032
            // it gives 09-28.
            SimchatTorah =   new List<HolidayObject>() {
                new HolidayObject() { Date="10-18",Year="2022"},
                new HolidayObject() { Date="10-08",Year="2023"},
                new HolidayObject() { Date="10-25",Year="2024"},
                new HolidayObject() { Date="10-15",Year="2025"},
                new HolidayObject() { Date="10-04",Year="2026"},
                new HolidayObject() { Date="10-24",Year="2027"},
                new HolidayObject() { Date="10-13",Year="2028"},
                new HolidayObject() { Date="10-02",Year="2029"},
                new HolidayObject() { Date="10-20",Year="2030"},
                new HolidayObject() { Date="10-10",Year="2031"},
                new HolidayObject() { Date="09-28",Year="2032"}};

        }
    }
}
