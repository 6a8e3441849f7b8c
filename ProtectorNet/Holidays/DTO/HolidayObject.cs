/*
 * Holds one holiday date as separate month-day and year strings.
 */
namespace ProtectorNet.Holidays.DTO
{
    public class HolidayObject
    {
        public string Date { get; set; }
        public string Year { get; set; }
    }
}
