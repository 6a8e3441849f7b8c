/*
 * Splits a combined AlarmSource value into a list of every member whose bits it contains, in the
 * order Enum.GetValues returns them.
 */
namespace ProtectorNet.Alarm.Abstract.Enums
{
    public static class AlarmSourceExtensions
    {
        public static List<AlarmSource> ToArray(this AlarmSource alarmSource)
        {
            return Enum
                .GetValues(typeof(AlarmSource))
                .Cast<AlarmSource>()
                .Where(e => !e.Equals(default(AlarmSource)) && alarmSource.HasFlag(e))
                .ToList();
        }
    }
}
