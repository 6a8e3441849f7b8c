/*
 * Sends notifications that are located either through a live panel session and its hardware panel
 * or through tenant, customer and partition ids. Both overloads accept several notifications at
 * once.
 */
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public interface IEmailNotifier
    {
        Task TrySendNotification(IGen1PanelSession panelSession, HardwarePanel doorPanel, params INotification[] notifications);
        Task TrySendNotification(System.Guid tenantId, int customerId, int partitionId, params INotification[] notifications);
    }
}
