/*
 * Turns a layout name into a .NET custom DateTime format string. There are two forms: a full one
 * with seconds, and a title one that has no slashes, colons or spaces before the time. Slashes in
 * the layout names become dashes in the output.
 */
namespace ProtectorNet.DateHelpers
{
    public class DateFormatString : IDateString
    {
        public string GetDateFormatString(string DateFormat, bool MilitaryTime)
        {
            // MilitaryTime selects 24-hour HH; otherwise 12-hour hh plus the AM/PM designator tt.
            string timeFormat = MilitaryTime ? "HH:mm:ss" : "hh:mm:ss tt";
            switch (DateFormat)
            {
                case "DD/MM/YYYY": return "dd-MM-yyyy " + timeFormat;
                case "MM/DD/YYYY": return "MM-dd-yyyy " + timeFormat;
                case "YYYY/MM/DD": return "yyyy-MM-dd " + timeFormat;
                case "YYYY/DD/MM": return "yyyy-dd-MM " + timeFormat;
                case "dddd, MM/DD/YYYY": return "dddd, MM-dd-yyyy " + timeFormat;
                case "dddd, DD/MM/YYYY": return "dddd, dd-MM-yyyy " + timeFormat;
                // Unknown or null names fall back to month-day-year. For example, "YYYY/MM/DD"
                // without MilitaryTime gives "yyyy-MM-dd hh:mm:ss tt".
                default: return "MM-dd-yyyy " + timeFormat;
            }
        }

        public string GetTitleDateFormatString(string DateFormat, bool MilitaryTime)
        {
            // For example, "DD/MM/YYYY" with MilitaryTime gives "dd-MM-yyyy--HH-mm".
            string timeFormat = MilitaryTime ? "HH-mm" : "hh-mm-tt";
            switch (DateFormat)
            {
                case "DD/MM/YYYY": return "dd-MM-yyyy--" + timeFormat;
                case "MM/DD/YYYY": return "MM-dd-yyyy--" + timeFormat;
                case "YYYY/MM/DD": return "yyyy-MM-dd--" + timeFormat;
                case "YYYY/DD/MM": return "yyyy-dd-MM--" + timeFormat;
                case "dddd, MM/DD/YYYY": return "dddd, MM-dd-yyyy--" + timeFormat;
                case "dddd, DD/MM/YYYY": return "dddd, dd-MM-yyyy--" + timeFormat;
                default: return "MM-dd-yyyy--" + timeFormat;
            }
        }
    }
}
