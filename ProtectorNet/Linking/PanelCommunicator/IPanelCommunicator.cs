/*
 * Opens a controller session, located either by MAC address or by numeric panel id, within an
 * action's context.
 */
namespace ProtectorNet.Linking.PanelCommunicator;

using ProtectorNet.ACE.Abstract;

public interface IPanelCommunicator
{
    Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, string macAddress, bool throwException = true);
    Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, uint panelId, bool throwException = true);
}
