/*
 * Tracks connected panel sessions, listed per tenant or across all tenants. It adds them, and
 * removes them with a reason for each removal. It also exposes a Disconnected event, hands out
 * ushort session ids, and finds a panel by tenant plus either MAC address or panel id.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelStateManager
{
    Task<IEnumerable<IPanelSession>> AllConnected();
    Task<IEnumerable<IPanelSession>> Connected(Guid tenantId);
    IEnumerable<IPanelSession> ConnectedSync(Guid tenantId);

    event EventHandler<PanelDisconnectedEventArgs> Disconnected;

    Task<bool> AddConnection(IPanelSession panel);
    Task<bool> RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason);
    Task<ushort> GetNextSessionId();

    Task<T> FindPanel<T>(Guid tenantId, string macAddress) where T : IPanelSession;
    Task<T> FindPanel<T>(Guid tenantId, uint panelId) where T : IPanelSession;

    Task<bool> IsLoggedIn(string macAddress);

    /// <summary>
    /// Returns a concrete List, whereas the Connected overloads return IEnumerable.
    /// </summary>
    Task<List<IPanelSession>> FindAllPanelsByTenant(Guid tenantId);
}
