/*
 * Two notification overloads that take any number of notifications: one addressed through a panel
 * session and panel, the other by tenant, customer and partition ids.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Notifications;

namespace ProtectorNet.Controllers
{
    public interface IEmailNotifier
    {
        Task TrySendNotification(IGen1PanelSession panelSession, HardwarePanel doorPanel, params INotification[] notifications);

        Task TrySendNotification(Guid tenantId, int customerId, int partitionId, params INotification[] notifications);
    }
}
