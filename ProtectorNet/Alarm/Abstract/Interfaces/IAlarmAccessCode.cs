/*
 * An access code actor that adds SystemIndex, the integer index of the code on its panel.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IAlarmAccessCode : IActor
    {
        int SystemIndex { get; set; }
    }
}
