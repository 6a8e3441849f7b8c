/*
 * Supplies fixed dates of Canadian holidays for 2022 through 2032 in the same HolidayObject shape
 * as the American lists: Date as "MM-dd" and Year as a four-digit string. Each of the six lists
 * has eleven entries in ascending year order, and no date is calculated at run time. The
 * Easter-based holidays vary the most from year to year, so Good Friday and Easter Monday entries
 * can fall in March or April. The lists are public instance fields set by initializers, so each
 * CanadianHolidays instance starts with its own lists, and callers can modify them.
 */
using System.Collections.Generic;

namespace ProtectorNet.Holidays.DTO
{
    /// <summary>
    /// The class has no methods, and consumers read the list fields directly.
    /// </summary>
    public class CanadianHolidays
    {
        /// <summary>
        /// Good Friday is two days before Easter Sunday, so it moves by weeks between years. In
        /// 2024 Easter fell on March 31, which puts Good Friday on 03-29.
        /// </summary>
        public List<HolidayObject> GoodFridayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                // Only one month-day repeats in this list, 03-26, which appears in both 2027 and
                // 2032.
                Date = "04-15",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "04-07",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "03-29",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "04-18",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "04-03",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "03-26",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "04-14",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "03-30",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "04-19",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "04-11",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "03-26",
                Year = "2032"
            }
        };

        /// <summary>
        /// Easter Monday is three days after the Good Friday entry at the same index. For 2024,
        /// 03-29 plus three days gives 04-01. Keep the two lists in step when either one changes.
        /// </summary>
        public List<HolidayObject> EasterMondayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "04-18",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "04-10",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "04-01",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "04-21",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "04-06",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "03-29",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "04-17",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "04-02",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "04-22",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "04-14",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "03-29",
                Year = "2032"
            }
        };

        /// <summary>
        /// Victoria Day is the last Monday before May 25, so values lie between 05-18 and 05-24. In
        /// 2027 and 2032 May 24 is itself a Monday and becomes the entry.
        /// </summary>
        public List<HolidayObject> VictoriaDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "05-23",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "05-22",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "05-20",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "05-19",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "05-18",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "05-24",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "05-22",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "05-21",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "05-20",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "05-19",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "05-24",
                Year = "2032"
            }
        };

        /// <summary>
        /// Canada Day entries move off weekends. July 1 falls on a Saturday in 2023 and 2028, which
        /// gives 06-30, and on a Sunday in 2029, which gives 07-02. Because the Saturday shift
        /// lands in June, the month of an entry here is not always 07.
        /// </summary>
        public List<HolidayObject> CanadaDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "07-01",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "06-30",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "06-30",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "07-02",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "07-01",
                Year = "2032"
            }
        };

        /// <summary>
        /// Labour Day is the first Monday of September, so values run from 09-01 to 09-07.
        /// September 2026 begins on a Tuesday, which pushes the first Monday to 09-07.
        /// </summary>
        public List<HolidayObject> LabourDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "09-05",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "09-04",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "09-02",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "09-01",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "09-07",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "09-06",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "09-04",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "09-03",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "09-02",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "09-01",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "09-06",
                Year = "2032"
            }
        };

        /// <summary>
        /// Canadian Thanksgiving is the second Monday of October. This field shares its name with
        /// the American November list, and its dates are identical to
        /// AmericanHolidays.ColumbusDayHolidays, so the two lists must be edited separately to stay
        /// matched.
        /// </summary>
        public List<HolidayObject> ThanksgivingHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "10-10",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "10-09",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "10-14",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "10-13",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "10-12",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "10-11",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "10-09",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "10-08",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "10-14",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "10-13",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "10-11",
                Year = "2032"
            }
        };
    }
}
