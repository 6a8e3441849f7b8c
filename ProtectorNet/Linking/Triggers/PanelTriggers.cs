/*
 * Panel states, each a distinct bit. The values do not follow declaration order: Updated is 0x10
 * and EmergencyAlarmOff is 0x20.
 */
namespace ProtectorNet.Linking.Triggers;


/// <summary>
/// Panel dependencies.
/// </summary>
public enum PanelTriggers : int
{
	Connected			= 0x01,
	Disconnected		= 0x02,
	TamperSensor		= 0x04,
	EmergencyAlarmOn	= 0x08,
	EmergencyAlarmOff	= 0x20,
	Updated				= 0x10,
	ExternalAlarmOn     = 0x40,
	ExternalAlarmOff    = 0x80,
}
