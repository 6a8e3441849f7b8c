/*
 * Opens a communicator session to one panel for a tenant and action context, finding the panel
 * either by MAC address or by numeric panel id; throwException defaults to true.
 */
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.Linking.PanelCommunicator
{
    public interface IPanelCommunicator
    {
        Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, string macAddress, bool throwException = true);
        Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, uint panelId, bool throwException = true);
    }
}
