/*
 * Holds time span strings, hours:minutes:seconds, that the notifier's constructor parses.
 */
namespace ProtectorNet.DbSizeNotifier
{
    public class DBSizeNotifierConfiguration
    {
        public string CacheLifeSpan { get; set; } = "00:05:00";
        public string TimerInterval { get; set; } = "00:30:00";
    }
}
