/*
 * Converts a time span's hour and minute fields into a count of minutes since midnight.
 */
using ProtectorNet.ByteTable;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    public static class TimeZoneSpanExtensions
    {
        public static int GetMinutesFromMidnight(this ITimezoneSpan tz)
        {
            // For example, 13:45 gives 13 * 60 + 45 = 825.
            return (tz.Hour * 60) + tz.Min;
        }
    }
}
