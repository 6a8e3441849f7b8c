/*
 * Finishes handling a panel event's notification. When a notification context exists, it links a
 * camera where applicable and then finalizes the context into a processable notification; a null
 * context yields null.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Notifications;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public partial class EventProcessor : IEventProcessor
    {
        public enum AccessDeniedCode : Byte
        {
            FloorUserAccessDenied_None,
            FloorUserAccessDenied_FloorRelaySettingError,
            FloorUserAccessDenied_LowSecurityLevel,
            FloorUserAccessDenied_NotSupervivsorNorSecurity
        }

        private async Task<IProcessableNotification> PostNotificationProcessing(IGen1PanelSession session, IPanelEvent panelEvent, CreateNotificationContext notification)
        {
            if (notification != null)
            {
                // Awaited before Finalize runs, so any association set on the context is already
                // in place.
                await SetCameraAssociationIfApplicable(session, notification);
                return notification.Finalize();
            }

            return default;
        }
    }
}
