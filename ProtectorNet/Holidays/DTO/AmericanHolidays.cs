/*
 * Supplies fixed, precomputed dates of United States federal holidays for the years 2022 through
 * 2032, with one list per holiday. Every entry is a HolidayObject whose Date holds month and day
 * as "MM-dd" and whose Year holds the four-digit year, so a full date comes from joining the two.
 * Nothing here computes a date at run time. Weekday-based and weekend-shifted holidays carry the
 * already-adjusted day for that year. Each list has eleven entries in ascending year order, and no
 * list holds a year outside that range. The lists are public instance fields built by field
 * initializers, so each new AmericanHolidays gets its own lists, and callers can modify them.
 */
using System.Collections.Generic;

namespace ProtectorNet.Holidays.DTO
{
    /// <summary>
    /// The class has no methods or constructor logic, and consumers read the list fields directly.
    /// </summary>
    public class AmericanHolidays
    {
        /// <summary>
        /// Martin Luther King Jr. Day is the third Monday of January, so its day moves between the
        /// 15th and the 21st. For example, January 1, 2029 is a Monday, which puts the third Monday
        /// on 01-15.
        /// </summary>
        public List<HolidayObject> MLKHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                // Month comes first, zero-padded to two digits, so this entry is January 17 of the
                // year below and not the 1st of some month.
                Date = "01-17",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "01-16",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "01-15",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "01-20",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "01-19",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "01-18",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "01-17",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "01-15",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "01-21",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "01-20",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "01-19",
                Year = "2032"
            }

        };

        /// <summary>
        /// Presidents' Day values stay between 02-15 and 02-21, the only span a third Monday can
        /// fall in. February 2027 starts on a Monday and so gets the earliest possible day, 02-15.
        /// </summary>
        public List<HolidayObject> PresidentsDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                // Each value is a third-Monday-in-February date that changes from year to year. Keep entries
                // as one per year, so that index order matches year order like the other lists.
                Date = "02-21",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "02-20",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "02-19",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "02-17",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "02-16",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "02-15",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "02-21",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "02-19",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "02-18",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "02-17",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "02-16",
                Year = "2032"
            }
        };



/// <summary>
/// Memorial Day is the last Monday of May, so values run from 05-25 to 05-31. In 2027 and 2032 May
/// 31 is itself a Monday and becomes the entry.
/// </summary>
public List<HolidayObject> MemorialDayHolidays = new List<HolidayObject>
{
    new HolidayObject
    {
        Date = "05-30",
        Year = "2022"
    },
    new HolidayObject
    {
        Date = "05-29",
        Year = "2023"
    },
    new HolidayObject
    {
        Date = "05-27",
        Year = "2024"
    },
    new HolidayObject
    {
        Date = "05-26",
        Year = "2025"
    },
    new HolidayObject
    {
        Date = "05-25",
        Year = "2026"
    },
    new HolidayObject
    {
        Date = "05-31",
        Year = "2027"
    },
    new HolidayObject
    {
        Date = "05-29",
        Year = "2028"
    },
    new HolidayObject
    {
        Date = "05-28",
        Year = "2029"
    },
    new HolidayObject
    {
        Date = "05-27",
        Year = "2030"
    },
    new HolidayObject
    {
        Date = "05-26",
        Year = "2031"
    },
    new HolidayObject
    {
        Date = "05-31",
        Year = "2032"
    }
};

        /// <summary>
        /// Juneteenth holds the observed day and not June 19 itself. A Saturday 19th moves back to
        /// Friday and a Sunday 19th moves forward to Monday. June 19, 2022 was a Sunday, which
        /// gives 06-20. In 2027 and 2032 it falls on a Saturday, which gives 06-18.
        /// </summary>
        public List<HolidayObject> JuneteenthHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "06-20",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "06-18",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "06-19",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "06-18",
                Year = "2032"
            }
        };

        /// <summary>
        /// Independence Day follows the same weekend shift as the Juneteenth list. July 4, 2026 is
        /// a Saturday, so the entry is 07-03. In 2027 and 2032 it is a Sunday, so the entry is
        /// 07-05. A match on "07-04" alone would miss those three years.
        /// </summary>
        public List<HolidayObject> IndependenceDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "07-04",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "07-03",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "07-05",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "07-04",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "07-05",
                Year = "2032"
            }
        };

        /// <summary>
        /// Columbus Day is the second Monday of October, which gives values from 10-08 to 10-14.
        /// These dates match CanadianHolidays.ThanksgivingHolidays entry for entry. The two lists
        /// are separate objects, so a correction made to one must also be made to the other.
        /// </summary>
        public List<HolidayObject> ColumbusDayHolidays = new List<HolidayObject>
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

        /// <summary>
        /// Veterans Day uses the observed-date shift too. November 11 falls on a Saturday in 2023
        /// and 2028, which gives 11-10, and on a Sunday in 2029, which gives 11-12. Every other
        /// year in the list keeps 11-11.
        /// </summary>
        public List<HolidayObject> VeteransDayHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                // Years that keep 11-11 are years in which November 11 falls on a weekday, so no
                // entry in this list lands on a Saturday or Sunday.
                Date = "11-11",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "11-10",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "11-10",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "11-12",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "11-11",
                Year = "2032"
            }
        };

        /// <summary>
        /// Thanksgiving is the fourth Thursday of November, so its day lies between 11-22 and
        /// 11-28. November 2029 opens on a Thursday, which places the fourth one on 11-22.
        /// CanadianHolidays has a field with the same name that holds October dates, so the owning
        /// class decides which holiday is meant.
        /// </summary>
        public List<HolidayObject> ThanksgivingHolidays = new List<HolidayObject>
        {
            new HolidayObject
            {
                Date = "11-24",
                Year = "2022"
            },
            new HolidayObject
            {
                Date = "11-23",
                Year = "2023"
            },
            new HolidayObject
            {
                Date = "11-28",
                Year = "2024"
            },
            new HolidayObject
            {
                Date = "11-27",
                Year = "2025"
            },
            new HolidayObject
            {
                Date = "11-26",
                Year = "2026"
            },
            new HolidayObject
            {
                Date = "11-25",
                Year = "2027"
            },
            new HolidayObject
            {
                Date = "11-23",
                Year = "2028"
            },
            new HolidayObject
            {
                Date = "11-22",
                Year = "2029"
            },
            new HolidayObject
            {
                Date = "11-28",
                Year = "2030"
            },
            new HolidayObject
            {
                Date = "11-27",
                Year = "2031"
            },
            new HolidayObject
            {
                Date = "11-25",
                Year = "2032"
            }
        };
    }
}
