/*
 * Calendar months with default enum values, from January as 0 to December as 11.
 */
namespace ProtectorNet.Reports
{
    public enum Month
    {
        January,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
