/*
 * Panel capabilities as bit flags that combine into one value.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.StatusManager.Abstract.Enums;

[Flags]
public enum PanelFeatures
{
    None = 0,
    TamperSensor = 1,
    EmergencyAlarm = 2,
    GlobalBuzzer = 4,
    ExternalAlarm = 8
}
