/*
 * Panel-level trigger record. Its only constructor requires the AlarmPanelTriggers value, so one
 * is always supplied.
 */
namespace ProtectorNet.Alarm.Abstract.Triggers
{
    public class AlarmPanelTrigger : AlarmTriggerBase
    {
        public AlarmPanelTrigger(AlarmPanelTriggers type)
        {
            TriggerType = type;
        }
        public AlarmPanelTriggers TriggerType { get; set; }
    }
}
