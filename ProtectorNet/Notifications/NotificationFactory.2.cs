/*
 * Bundles four notification sub-factories behind one object, building each in the constructor from
 * the same ITimeProvider and exposing them as get-only properties so callers reach all of them
 * through one instance.
 */
using ProtectorNet.ACE;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Notifications
{
    public class NotificationFactory
    {
        /// <summary>
        /// Stored here as well; each sub-factory below also receives this same instance when it is
        /// built.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public NotificationFactory(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
            this.PanelEventNotifications = new PanelEventNotificationFactory(timeProvider);
            this.CommServerNotifications = new CommServerNotificationFactory(timeProvider);
            this.AperioNotifications = new AperioNotificationFactory(timeProvider);
            this.ElevatorNotifications = new ElevatorNotifications(timeProvider);
        }

        public PanelEventNotificationFactory PanelEventNotifications { get; }

        public CommServerNotificationFactory CommServerNotifications { get; }

        public AperioNotificationFactory AperioNotifications { get; }

        public ElevatorNotifications ElevatorNotifications { get; }


    }
}
