/*
 * Stores each panel's firmware type and MAC address, keyed by the pair of endpoint and panel id.
 * GetPanelType has a nullable return and may return null.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers
{
    public interface IPanelTypeTracker
    {
        void StorePanelInfo(FirmwareDeviceType firmwareType, string endpoint, uint panelId, string macAddress);
        void ClearValue(string endpoint, uint panelId);
        FirmwareDeviceType? GetPanelType(string endpoint, uint panelId);
        string GetPanelMacAddress(string endpoint, uint panelId);
    }
}
