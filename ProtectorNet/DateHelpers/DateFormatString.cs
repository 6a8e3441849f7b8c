/*
 * Implements IDateString by mapping six recognised date-order preferences to .NET date patterns
 * and appending a time pattern; unrecognised preferences fall back to month-first order.
 */
namespace ProtectorNet.DateHelpers;

public class DateFormatString : IDateString
{
    /// <summary>
    /// The date patterns match ToAdminDateFormat, with a time pattern appended after a single
    /// space.
    /// </summary>
    public string GetDateFormatString(string DateFormat, bool MilitaryTime)
    {
        string fmtTime = MilitaryTime ? "HH:mm:ss" : "hh:mm:ss tt";

        switch (DateFormat)
        {
            case "DD/MM/YYYY":
                return "dd-MM-yyyy " + fmtTime;
            case "MM/DD/YYYY":
                return "MM-dd-yyyy " + fmtTime;
            case "YYYY/MM/DD":
                return "yyyy-MM-dd " + fmtTime;
            case "YYYY/DD/MM":
                return "yyyy-dd-MM " + fmtTime;
            case "dddd, MM/DD/YYYY":
                return "dddd, MM-dd-yyyy " + fmtTime;
            case "dddd, DD/MM/YYYY":
                return "dddd, dd-MM-yyyy " + fmtTime;
            // Null or unrecognised preferences get month-first order rather than an exception.
            default:
                return "MM-dd-yyyy " + fmtTime;
        }
    }

    /// <summary>
    /// Used to affix a file name with the date to the second
    /// Titles are hyphenated instead of seperated with a colon
    /// This is to support the MAC OS User suggestion so when machine returns it's date it always sees a constant date
    /// </summary>
    public string GetTitleDateFormatString(string DateFormat, bool MilitaryTime)
    {
        // The title form has no colons and no seconds, and the 12-hour form joins the AM/PM
        // designator with a hyphen.
        string fmtTime = MilitaryTime ? "HH-mm" : "hh-mm-tt";

        switch (DateFormat)
        {
            case "DD/MM/YYYY":
                // A double hyphen separates date from time; for example, "DD/MM/YYYY" with a
                // 24-hour clock gives "dd-MM-yyyy--HH-mm".
                return "dd-MM-yyyy--" + fmtTime;
            case "MM/DD/YYYY":
                return "MM-dd-yyyy--" + fmtTime;
            case "YYYY/MM/DD":
                return "yyyy-MM-dd--" + fmtTime;
            case "YYYY/DD/MM":
                return "yyyy-dd-MM--" + fmtTime;
            case "dddd, MM/DD/YYYY":
                return "dddd, MM-dd-yyyy--" + fmtTime;
            case "dddd, DD/MM/YYYY":
                return "dddd, dd-MM-yyyy--" + fmtTime;
            default:
                return "MM-dd-yyyy--" + fmtTime;
        }
    }
}
