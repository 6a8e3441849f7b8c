/*
 * Turns action-plan lifecycle events and log messages into notifications and hands them to the
 * notification processor. Each public method formats the text and cuts it to 512 characters. It
 * then builds one notification stamped with both UTC and local time from the time provider and
 * passes it through SendNotifications. Debug messages go out only when the context's logging level
 * is Debug. Info, success, started and finished go out at Debug or Info, while errors and
 * invalid-plan reports are sent at any level. Only notifications that are StoredNotification
 * instances reach the processor.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.CommonActors;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace ProtectorNet.ACE.Logging
{
    public class LinkingLoggingManager : ILinkingLoggingManager
    {
        /// <summary>
        /// Receives, per tenant, every notification that passes the StoredNotification filter in
        /// SendNotifications.
        /// </summary>
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Supplies both timestamps given to each notification, UtcNow first and then local Now.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public LinkingLoggingManager(INotificationProcessor notificationProcessor, ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
            _notificationProcessor = notificationProcessor;
        }

        /// <summary>
        /// Reports a plan that could not be used and sends at any logging level, tagged
        /// ACTIONPLAN_STATE with state FAILED; it takes the plan itself instead of an action
        /// context.
        /// </summary>
        public async Task ActionPlanInvalid(Guid tenantId, int customerId, int partitionId, IActionPlan invalidPlan, string message)
        {
            // Construct log message
            string msg = String.Format(LinkingMessages.ActionPlanInvalid, invalidPlan.Name, message);
            // Caps the text at 512 characters, so a 600-character message keeps only its first
            // 512; every method here applies the same cap.
            if (msg.Length > 512) msg = msg.Substring(0, 512);

            // Construct notification
            IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_STATE")
                .WithStateVal("FAILED")
                .AddActionPlan(invalidPlan)
                .AddMessage(msg)
                .Finalize();

            // The array fills the params parameter; the overload that runs is picked by the
            // compile-time type of the plan argument, here IActionPlan.
            await this.SendNotifications(tenantId, invalidPlan, new IProcessableNotification[] { notification });
        }

        public async Task MessageDebug(IActionContext context, int customerId, int partitionId, string message)
        {
            // Only the Debug level lets this through; at any other level the method returns
            // without building a notification.
            if (context.Logging == ACELogLevel.Debug)
            {
                // Construct log message
                string msg = message;
                // message must not be null, because its Length is read before anything else.
                if (msg.Length > 512) msg = msg.Substring(0, 512);

                // Construct notification
                IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_MESSAGE")
                    .WithStateVal("DEBUG")
                    .AddMessage(msg)
                    .AddActionPlan(context.Plan.Id, context.Plan.Name)
                    .Finalize();

                await this.SendNotifications(context.TenantId, context.Plan, new IProcessableNotification[] { notification });
            }
        }

        public async Task MessageInfo(IActionContext context, int customerId, int partitionId, string message)
        {
            // Info-grade output is emitted at both Debug and Info, so Debug also includes
            // everything Info shows.
            if (context.Logging == ACELogLevel.Debug || context.Logging == ACELogLevel.Info)
            {
                // Construct log message
                string msg = message;
                if (msg.Length > 512) msg = msg.Substring(0, 512);

                // Construct notification
                IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_MESSAGE")
                    .WithStateVal("INFO")
                    .AddMessage(msg)
                    .AddActionPlan(context.Plan.Id, context.Plan.Name)
                    .Finalize();

                await this.SendNotifications(context.TenantId, context.Plan, new IProcessableNotification[] { notification });
            }
        }

        public async Task MessageSuccess(IActionContext context, int customerId, int partitionId, string message)
        {
            // Uses the same level gate as MessageInfo; only the state value SUCCESS tells the two
            // apart.
            if (context.Logging == ACELogLevel.Debug || context.Logging == ACELogLevel.Info)
            {
                // Construct log message
                string msg = message;
                if (msg.Length > 512) msg = msg.Substring(0, 512);

                // Construct notification
                IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_MESSAGE")
                    .WithStateVal("SUCCESS")
                    .AddMessage(msg)
                    .AddActionPlan(context.Plan.Id, context.Plan.Name)
                    .Finalize();

                await this.SendNotifications(context.TenantId, context.Plan, new IProcessableNotification[] { notification });
            }
        }

        /// <summary>
        /// Has no level check, so errors are sent whatever context.Logging holds.
        /// </summary>
        public async Task MessageError(IActionContext context, int customerId, int partitionId, string message)
        {
            // Construct log message
            string msg = message;
            if (msg.Length > 512) msg = msg.Substring(0, 512);

            // Construct notification
            IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_MESSAGE")
                .WithStateVal("ERROR")
                .AddMessage(msg)
                .AddActionPlan(context.Plan.Id, context.Plan.Name)
                .Finalize();

            await this.SendNotifications(context.TenantId, context.Plan, new IProcessableNotification[] { notification });
        }

        public async Task ActionPlanStarted(IActionContext context, int customerId, int partitionId)
        {
            // Start and finish are state events (ACTIONPLAN_STATE) rather than messages, but they
            // share the Debug-or-Info gate.
            if (context.Logging == ACELogLevel.Debug || context.Logging == ACELogLevel.Info)
            {
                // Construct log message
                string msg = String.Format(LinkingMessages.ActionPlanStarted, context.Plan.Name);
                if (msg.Length > 512) msg = msg.Substring(0, 512);

                // Construct notification
                IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_STATE")
                    .WithStateVal("STARTED")
                    .AddActionPlan(context.Plan.Id, context.Plan.Name)
                    .AddMessage(msg)
                    .Finalize();

                // The implicitly typed array becomes IProcessableNotification[] because that is
                // the declared type of notification.
                await this.SendNotifications(context.TenantId, context.Plan, new[] { notification });
            }
        }

        public async Task ActionPlanFinished(IActionContext context, int customerId, int partitionId)
        {
            if (context.Logging == ACELogLevel.Debug || context.Logging == ACELogLevel.Info)
            {
                // Construct log message
                string msg = String.Format(LinkingMessages.ActionPlanFinished, context.Plan.Name);
                if (msg.Length > 512) msg = msg.Substring(0, 512);

                // Construct notification
                IProcessableNotification notification = NotificationHelpers.CreateNotification(customerId, partitionId, _timeProvider.UtcNow(), _timeProvider.Now(), "ACTIONPLAN_STATE")
                    .WithStateVal("FINISHED")
                    .AddActionPlan(context.Plan.Id, context.Plan.Name)
                    .AddMessage(msg)
                    .Finalize();

                await this.SendNotifications(context.TenantId, context.Plan, new IProcessableNotification[] { notification });
            }
        }

        /// <summary>
        /// Keeps only items that are StoredNotification; any other IProcessableNotification
        /// implementation is dropped without error, and if none match, the processor receives an
        /// empty sequence.
        /// </summary>
        private async Task SendNotifications(Guid tenantId, IActionPlan actionPlan, params IProcessableNotification[] notifications)
        {
            await _notificationProcessor.Process(tenantId, notifications.OfType<StoredNotification>());
        }

        /// <summary>
        /// Has the same body as the IActionPlan overload and is chosen when the caller's plan is
        /// statically an IExecutableActionPlan.
        /// </summary>
        private async Task SendNotifications(Guid tenantId, IExecutableActionPlan actionPlan, params IProcessableNotification[] notifications)
        {
            await _notificationProcessor.Process(tenantId, notifications.OfType<StoredNotification>());
        }
    }
}
