/*
 * Passes notifications to the injected notification processor under a tenant id. All three
 * overloads forward only the items that are Db.StoredNotification, dropping other notification
 * types through OfType. None of them uses the panel, hardware panel or action plan argument. The
 * first overload takes the tenant from the panel session.
 */
using Db = ProtectorNet.Db;
using NCEP = ProtectorNet.NCE;
using System;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.Controllers
{
    public class NotificationManager : INotificationManager
    {
        private readonly NCEP.INotificationProcessor _notificationProcessor;

        public NotificationManager(NCEP.INotificationProcessor notificationProcessor)
        {
            this._notificationProcessor = notificationProcessor;
        }

        public async Task SendNotifications(IGen1PanelSession panelSession, Db.HardwarePanel doorPanel, params CommonActors.IProcessableNotification[] notifications)
        {
            // With no stored notifications, the processor is still called with an empty sequence.
            await this._notificationProcessor.Process<Db.StoredNotification>(panelSession.TenantId, notifications.OfType<Db.StoredNotification>());
        }

        public async Task SendNotifications(Guid tenantId, Db.ActionPlan actionPlan, params CommonActors.IProcessableNotification[] notifications)
        {
            await this._notificationProcessor.Process<Db.StoredNotification>(tenantId, notifications.OfType<Db.StoredNotification>());
        }

        public async Task SendNotifications(Guid tenantId, IExecutableActionPlan actionPlan, params CommonActors.IProcessableNotification[] notifications)
        {
            await this._notificationProcessor.Process<Db.StoredNotification>(tenantId, notifications.OfType<Db.StoredNotification>());
        }
    }
}
