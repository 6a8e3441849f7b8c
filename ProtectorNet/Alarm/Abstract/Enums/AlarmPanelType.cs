/*
 * Names the make of an alarm panel; RENBELIX, value 0, is the only one.
 */
namespace ProtectorNet.Alarm.Abstract.Enums;

public enum AlarmPanelType
{
    RENBELIX,
    RenbelixWithIt100 = RENBELIX,
}
