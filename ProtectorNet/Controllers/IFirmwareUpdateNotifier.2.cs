/*
 * Reports a panel's connection with an out-of-date flag and asynchronously decides whether it
 * needs an update. The two notify calls are synchronous.
 */
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    public interface IFirmwareUpdateNotifier
    {
        Task Connected(IGen1PanelSession session, bool outOfDate);

        Task<bool> NeedsUpdate(IGen1PanelSession session);

        void NotifyLiveUpdate(IGen1PanelSession panel);

        void NotifyFirmwareUpdate(IGen1PanelSession panel);
    }
}
