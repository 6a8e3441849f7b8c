/*
 * Lists the alarm kinds that can be raised on demand: fire, auxiliary or panic.
 */
namespace ProtectorNet.Alarm.Abstract.Enums
{
    public enum ActivateAlarmType
    {
        Fire = 0,
        Aux = 1,
        Panic = 2,
    }
}
