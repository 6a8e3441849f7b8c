/*
 * A panel actor that adds its make and IntegrationId, the read-only string that IDSCConnection
 * commands use to name the panel.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IAlarmPanel : IActor
    {
        AlarmPanelType Type { get; set; }
        string IntegrationId { get; }
    }
}
