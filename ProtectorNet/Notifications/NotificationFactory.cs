/*
 * Groups four notification builders behind one object. Each builder is created once in the
 * constructor with the same time provider, so every notification they build takes its time from
 * one source.
 */
using Newtonsoft.Json;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Notifications
{
    public class NotificationFactory
    {
        private readonly ITimeProvider _timeProvider;

        public NotificationFactory(ITimeProvider timeProvider)
        {
            this._timeProvider = timeProvider;

            this.PanelEventNotifications = new PanelEventNotificationFactory(timeProvider);
            this.CommServerNotifications = new CommServerNotificationFactory(timeProvider);
            this.AperioNotifications = new AperioNotificationFactory(timeProvider);
            ElevatorNotifications = new ElevatorNotifications(timeProvider);
        }

        public PanelEventNotificationFactory PanelEventNotifications { get; }
        public CommServerNotificationFactory CommServerNotifications { get; }
        public AperioNotificationFactory AperioNotifications { get; }
        public ElevatorNotifications ElevatorNotifications { get; }
    }
}
