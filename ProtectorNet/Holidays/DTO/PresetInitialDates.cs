/*
 * Pairs an integer holiday type with an optional initial date, and both properties stay settable
 * after construction.
 */
using System;

namespace ProtectorNet.Holidays.DTO
{
    public class PresetInitialDates
    {
        public int HolidayType { get; set; }
        public DateTime? InitialDate { get; set; }

        public PresetInitialDates(int holidayType, DateTime? initialDate)
        {
            HolidayType = holidayType;
            InitialDate = initialDate;
        }
    }
}
