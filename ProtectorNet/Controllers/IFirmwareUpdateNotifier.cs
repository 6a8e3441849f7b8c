/*
 * Reports a session's firmware state. Connected passes whether the firmware is out of date,
 * NeedsUpdate answers asynchronously, and the two Notify methods return nothing.
 */
using System.Threading.Tasks;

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
