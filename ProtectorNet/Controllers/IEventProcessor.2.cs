/*
 * Turns a panel event, together with its session, panel and site, into a processable notification.
 * Separately, it handles a panel time request event, which carries a DateTime, into a notification
 * context.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;

namespace ProtectorNet.Controllers
{
    public interface IEventProcessor
    {
        Task<IProcessableNotification> ToNotification(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site);

        Task<CreateNotificationContext> HandleCustomPanelTimeRequestedEvent(IGen1PanelSession session, Site site, HardwarePanel doorPanel, DateTime time);
    }
}
