/*
 * A partition actor that adds SystemIndex, the integer that IDSCConnection commands take as
 * partitionIndex.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IAlarmPartition : IActor
    {
        int SystemIndex { get; set; }
    }
}
