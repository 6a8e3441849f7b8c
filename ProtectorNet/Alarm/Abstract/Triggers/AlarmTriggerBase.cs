/*
 * Fields that every alarm trigger carries: panel id, panel name and start time.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public class AlarmTriggerBase
    {
        public int AlarmPanelId { get; set; }
        public string AlarmPanelName { get; set; }
        public DateTime StartedOn { get; set; }
    }
}
