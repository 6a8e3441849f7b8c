/*
 * Turns one panel event into a list of processable notifications, since a single event may yield
 * several. A separate method handles a panel's time request and returns a notification context.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public interface IEventProcessor
    {
        Task<List<IProcessableNotification>> ToNotification(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site);
        Task<CreateNotificationContext> HandleCustomPanelTimeRequestedEvent(IGen1PanelSession session, Site site, HardwarePanel doorPanel, System.DateTime time);
    }
}
