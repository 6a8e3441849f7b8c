/*
 * Makes the E-Plex event source (the MQTT connection) of one tenant's integration config session.
 */
using ProtectorNet.Lockset.Abstract.Events;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

public interface IDormaEventSourceFactory
{
    IIntegrationEventSource Create(DormaTenantSession session);
}
