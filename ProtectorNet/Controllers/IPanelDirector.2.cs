/*
 * Handles one parsed panel header for a session and reports the outcome as a bool.
 */
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    public interface IPanelDirector
    {
        Task<bool> HandleCommand(IGen1PanelSession session, IPanelHeader header);
    }
}
