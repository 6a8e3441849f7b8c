/*
 * Dispatches processable notifications in batches. The source is either a panel session with its
 * panel, or a tenant with either an executable action plan or an ActionPlan.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public interface INotificationManager
    {
        Task SendNotifications(IGen1PanelSession session, HardwarePanel panel, params IProcessableNotification[] notifications);
        Task SendNotifications(System.Guid tenantId, IExecutableActionPlan actionPlan, params IProcessableNotification[] notifications);
        Task SendNotifications(System.Guid tenantId, ActionPlan actionPlan, params IProcessableNotification[] notifications);
    }
}
