/*
 * Synchronous hooks that record a panel login, return one MAC string, and attempt a panel update
 * with a bool result.
 */
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    public interface IPanelFirmwareUpdateManager
    {
        void PanelLoggedIn(IGen1PanelSession panel);

        string GetCurrentlyUpdatingMac();

        bool TryUpdatePanel(IGen1PanelSession panel);
    }
}
