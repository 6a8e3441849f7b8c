/*
 * A zone actor that adds SystemIndex, the integer that connection commands take as zoneIndex.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IAlarmZone : IActor
    {
        int SystemIndex { get; set; }
    }
}
