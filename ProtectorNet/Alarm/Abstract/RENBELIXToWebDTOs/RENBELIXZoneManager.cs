/*
 * Wraps the array of zones that belong to one partition.
 */
namespace ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs
{
    public class RENBELIXZoneManager
    {
        public RENBELIXAlarmZone[] Zones { get; set; }
    }
}
