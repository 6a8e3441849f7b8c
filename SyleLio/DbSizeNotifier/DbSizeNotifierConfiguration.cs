/*
 * Notifier settings as TimeSpan text: a five-minute cache life and a thirty-minute timer by
 * default.
 */
namespace ProtectorNet.DbSizeNotifier
{
    public class DBSizeNotifierConfiguration
    {
        public string CacheLifeSpan { get; set; } = "00:05:00";
        public string TimerInterval { get; set; } = "00:30:00";
    }
}
