/*
 * Int-backed distinct bits without [Flags]; the listing order differs from the bit order, since
 * Updated is 0x10 while EmergencyAlarmOff is 0x20.
 */
namespace ProtectorNet.Linking.Triggers
{
    public enum PanelTriggers
    {
        Connected = 0x1,
        Disconnected = 0x2,
        TamperSensor = 0x4,
        EmergencyAlarmOn = 0x8,
        EmergencyAlarmOff = 0x20,
        Updated = 0x10,
        ExternalAlarmOn = 0x40,
        ExternalAlarmOff = 0x80

    }
}
