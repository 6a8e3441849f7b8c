/*
 * Returns the command service that drives a given alarm panel type.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;

namespace ProtectorNet.Alarm.Abstract
{
    public interface IAlarmFactory
    {
        IIxroViamandService GetIxroViamand(AlarmPanelType type);
    }
}
