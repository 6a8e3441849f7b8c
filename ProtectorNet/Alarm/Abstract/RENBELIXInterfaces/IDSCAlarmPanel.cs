/*
 * Panel contract that is also an actor, exposing master, installer and integration codes as
 * read-only properties.
 */
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Alarm.Abstract.RENBELIXInterfaces
{
    public interface IDSCAlarmPanel : IAlarmPanel, IActor
    {
        string MasterCode { get; }
        string InstallerCode { get; }
        string IntegrationAccessCode { get; }
    }
}
