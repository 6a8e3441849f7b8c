/*
 * Plain record holding StartMin, Duration and DayOfWeek integers, with no logic or range checks.
 */
using System;

namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    public class TimeZoneOnSpan
    {
        public int StartMin { get; set; }
        public int Duration { get; set; }
        public int DayOfWeek { get; set; }
    }
}
