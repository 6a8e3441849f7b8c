/*
 * Returns a single MAC for the panel currently updating, and TryUpdatePanel reports through a bool
 * whether an update went ahead.
 */
namespace ProtectorNet.Controllers
{
    public interface IPanelFirmwareUpdateManager
    {
        void PanelLoggedIn(IGen1PanelSession panel);
        string GetCurrentlyUpdatingMac();

        bool TryUpdatePanel(IGen1PanelSession panel);
    }
}
