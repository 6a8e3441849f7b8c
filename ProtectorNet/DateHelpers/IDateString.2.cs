/*
 * Turns a layout name into full and title-style DateTime format strings.
 */
namespace ProtectorNet.DateHelpers
{
    public interface IDateString
    {
        string GetDateFormatString(string DateFormat, bool MilitaryTime);
        string GetTitleDateFormatString(string DateFormat, bool MilitaryTime);
    }
}
