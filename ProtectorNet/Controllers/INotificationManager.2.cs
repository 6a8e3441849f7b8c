using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.NCE;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Pushes events and creates notifications for each event
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Sends notifications to the events controller and handles creating
        /// notifications for the notifications.
        /// </summary>
        Task SendNotifications(IGen1PanelSession session, HardwarePanel panel, params IProcessableNotification[] notifications);

        /// <summary>
        /// Assumes notifications are already in the event controller. This
        /// basically sends them for persistence and creates notification events
        /// if appropriate.  Assumes event controller has taken care of everything
        /// </summary>
        Task SendNotifications(Guid tenantId, IExecutableActionPlan actionPlan, params IProcessableNotification[] notifications);

        /// <summary>
        /// Same role as the overload above, but it takes a concrete ActionPlan instead of
        /// IExecutableActionPlan. Because no session is passed, the tenant id has to be given
        /// explicitly.
        /// </summary>
        Task SendNotifications(Guid tenantId, ActionPlan actionPlan, params IProcessableNotification[] notifications);
    }
}
