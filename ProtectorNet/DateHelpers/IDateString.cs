/*
 * Turns an admin's date-order and 24-hour preferences into .NET format strings.
 */
namespace ProtectorNet.DateHelpers;

public interface IDateString
{
    string GetDateFormatString(string DateFormat, bool MilitaryTime);
    string GetTitleDateFormatString(string DateFormat, bool MilitaryTime);
}
