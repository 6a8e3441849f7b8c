/*
 * A full panel snapshot passed to the web side as an array of partitions.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXSyncPanel
    {
        public RENBELIXAlarmPartition[] Partitions { get; set; }
    }
}
