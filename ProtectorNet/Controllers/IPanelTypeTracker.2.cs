/*
 * Stores, clears and returns a firmware device type keyed by endpoint string and panel id. A
 * lookup with no match returns null.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    public interface IPanelTypeTracker
    {
        void StorePanelInfo(FirmwareDeviceType firmwareType, string endpoint, uint panelId);

        void ClearValue(string endpoint, uint panelId);

        FirmwareDeviceType? GetPanelType(string endpoint, uint panelId);
    }
}
