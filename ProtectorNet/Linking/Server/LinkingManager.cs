/*
 * The dispatcher of the linking engine: every event source reports here (door controllers, users,
 * timers and manual runs, sign-ins, alarm panels, cameras, intercoms, web triggers, alerts). For a
 * panel-device event, listeners waiting for it (WaitFor actions) are told first. Then the
 * triggers set up for the source are looked up through the trigger cache; each enabled one whose
 * State has the event's bit runs its action plan. The plan comes from the plan cache (parsed,
 * decrypted); a plan that cannot be made ready is logged as invalid. The run gets a context with
 * the trigger's details as trigger variables (and, where the trigger is an action result, as the
 * last result), the plan's initial variables and any session variables, at the trigger's log
 * level, and is handed to the action scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// Each public Trigger method has the same shape. It fetches the matching triggers from the
    /// cache, then calls RunTriggers with a lambda that builds the trigger details. Building them
    /// inside a lambda means no trigger object is allocated when nothing matches. The class holds
    /// no mutable state of its own, only the injected services.
    /// </summary>
    public class LinkingManager : ILinkingManager
    {
        /// <summary>
        /// Used for both the trigger lookups (Triggers) and the plan lookup (ActionPlans.FindById),
        /// so every event is resolved from this cache rather than from the database directly.
        /// </summary>
        private readonly ILinkingCachedDataManager _cachedDataManager;
        private readonly IActionScheduler _actionScheduler;
        /// <summary>
        /// Used in two places: reporting plans that cannot be loaded, and as the logger handed to
        /// every ActionContext, so each run logs through it.
        /// </summary>
        private readonly ILinkingLoggingManager _loggingManager;
        private readonly IVariableParser _variableParser;
        /// <summary>
        /// Only the panel-device methods (input, output, door, floor, reader, panel) call this.
        /// Each awaits it before the trigger lookup, so a slow or throwing listener delays or stops
        /// the rule plans for that event.
        /// </summary>
        private readonly ISubscribedTriggerManager _subscribedTriggerManager;
        private readonly ILogger<LinkingManager> _log;

        public LinkingManager(ILinkingCachedDataManager cachedDataManager, IActionScheduler actionScheduler, ILinkingLoggingManager loggingManager, IVariableParser variableParser, ISubscribedTriggerManager subscribedTriggerManager, ILogger<LinkingManager> log)
        {
            _cachedDataManager = cachedDataManager;
            _actionScheduler = actionScheduler;
            _loggingManager = loggingManager;
            _variableParser = variableParser;
            _subscribedTriggerManager = subscribedTriggerManager;
            _log = log;
        }

        public async Task TriggerInput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status)
        {
            // The partition comes from session.PartitionId, not from a parameter, so a null
            // session throws before any trigger runs.
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, device, status);
            var triggers = await _cachedDataManager.Triggers.InputAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            // The status is cast to int for the bit test in RunTriggers. For example, a trigger
            // with State 6 (binary 110) matches status 2, because 6 & 2 = 2, but not status 1,
            // because 6 & 1 = 0. A status value of 0 never matches any trigger.
            await RunTriggers(tenantId, triggers, (int)status, () => new InputTrigger(session, device.Id, device.Id, device.Name, status, OccurredOn(panelEvent)));
        }

        public async Task TriggerOutput(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, device, status);
            var triggers = await _cachedDataManager.Triggers.OutputAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            await RunTriggers(tenantId, triggers, (int)status, () => new OutputTrigger(session, device.Id, device.Id, device.Name, status, OccurredOn(panelEvent)));
        }

        public async Task TriggerDoor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, device, status);
            var triggers = await _cachedDataManager.Triggers.DoorAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            // A DoorTrigger is built from the whole panel event when one exists. With no event it
            // gets DateTime.Now instead, which matches what OccurredOn does for the other device
            // kinds.
            await RunTriggers(tenantId, triggers, (int)status, () => panelEvent != null
                ? new DoorTrigger(session, device.Id, device.Id, device.Name, status, panelEvent)
                : new DoorTrigger(session, device.Id, device.Id, device.Name, status, DateTime.Now));
        }

        public async Task TriggerFloor(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, device, status);
            var triggers = await _cachedDataManager.Triggers.FloorAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            await RunTriggers(tenantId, triggers, (int)status, () => new FloorTrigger(session, device.Id, device.Id, device.Name, status, OccurredOn(panelEvent)));
        }

        public async Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User? user = null, Card? card = null)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, door, device, status, user, card);
            var triggers = await _cachedDataManager.Triggers.ReaderAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            // Both reader overloads use the same ReaderAction lookup. They differ only in whether
            // the door or the elevator is passed into the ReaderTrigger and the subscriber call.
            await RunTriggers(tenantId, triggers, (int)status, () => new ReaderTrigger(session, device.Id, device.Id, device.Name, status, OccurredOn(panelEvent), door, user, card));
        }

        public async Task TriggerReader(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User? user = null, Card? card = null)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, elevator, device, status, user, card);
            var triggers = await _cachedDataManager.Triggers.ReaderAction(tenantId, session.PartitionId, site.Id, panel.Id, device.Id, status);
            await RunTriggers(tenantId, triggers, (int)status, () => new ReaderTrigger(session, device.Id, device.Id, device.Name, status, OccurredOn(panelEvent), elevator, user, card));
        }

        public async Task TriggerPanel(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status)
        {
            await _subscribedTriggerManager.Send(tenantId, panelEvent, session, site, panel, status);
            // Panel triggers are looked up by session and status alone; the site and panel ids are
            // used only for the subscriber call and the trigger details.
            var triggers = await _cachedDataManager.Triggers.PanelAction(session, status);
            await RunTriggers(tenantId, triggers, (int)status, () => new PanelTrigger(session, panel.Id, panel.Id, panel.Name, status, OccurredOn(panelEvent)));
        }

        public async Task TriggerDbUser(Guid tenantId, IAdminSession session, MainDatabaseContext db, int customerId, int partitionId, User user, UserDbTriggers triggerType, string? opType = null, int? opId = null)
        {
            var triggers = await _cachedDataManager.Triggers.UserDbAction(tenantId, partitionId, triggerType);
            // Added and Deleted get their own trigger types, and every other UserDbTriggers value
            // falls to UpdateDbUserTrigger along with opType and opId. The cast to object gives
            // the three arms a common type.
            await RunTriggers(tenantId, triggers, (int)triggerType, () => triggerType switch
            {
                UserDbTriggers.Added => new AddDbUserTrigger(tenantId, partitionId, user, session),
                UserDbTriggers.Deleted => new DeleteDbUserTrigger(tenantId, partitionId, user, session),
                _ => (object)new UpdateDbUserTrigger(tenantId, partitionId, user, session, opType, opId)
            });
        }

        public async Task TriggerUserInArea(Guid tenantId, IPanelSession session, int customerId, int partitionId, User user, Area? area = null)
        {
            // The area change reuses the user-database trigger lookup with AreaChanged. A null
            // area is reported as id 0 with a null name.
            var triggers = await _cachedDataManager.Triggers.UserDbAction(tenantId, partitionId, UserDbTriggers.AreaChanged);
            await RunTriggers(tenantId, triggers, (int)UserDbTriggers.AreaChanged, () => new UserAreaChangedTrigger(tenantId, partitionId, user, area?.Id ?? 0, area?.Name));
        }

        public Task TriggerSystem(Guid tenantId, int customerId, int partitionId, int actionPlanId, ACELogLevel logLevel, SystemTriggers triggerType, Dictionary<string, object>? sessionVariables = null)
        {
            // Forwards with a null admin session, so the SystemTrigger carries no session.
            return TriggerSystem(tenantId, null, customerId, partitionId, actionPlanId, logLevel, triggerType, sessionVariables);
        }

        public async Task TriggerSystem(Guid tenantId, IAdminSession session, int customerId, int partitionId, int actionPlanId, ACELogLevel logLevel, SystemTriggers triggerType, Dictionary<string, object>? sessionVariables = null)
        {
            // Unlike the other entry points, this one skips the trigger lookup and the Disabled
            // and State checks. The given plan id and log level go straight to RunActionPlan,
            // along with any session variables.
            await RunActionPlan(tenantId, customerId, actionPlanId, logLevel, new SystemTrigger(session, triggerType), sessionVariables);
        }

        public async Task TriggerLogin(Guid tenantId, Administrator administrator, LoginTriggers status)
        {
            var triggers = await _cachedDataManager.Triggers.LoginAction(tenantId, administrator, status);
            // Login trigger details are a plain dictionary rather than a trigger class. StartedOn
            // is UTC, whereas panel-device triggers carry local time.
            await RunTriggers(tenantId, triggers, (int)status, () => new Dictionary<string, object>
            {
                { "TriggerType", status },
                { "AdminId", administrator.Id },
                { "AdminFirstName", administrator.FirstName },
                { "AdminLastName", administrator.LastName },
                { "StartedOn", DateTime.UtcNow }
            });
        }

        public async Task TriggerAlarmPanel(Guid tenantId, int customerId, int partitionId, Site site, AlarmPanel alarmPanel, AlarmPanelTriggers status)
        {
            var triggers = await _cachedDataManager.Triggers.AlarmPanelAction(tenantId, partitionId, alarmPanel.Id, site.Id, status);
            // StartedOn is the UTC time when the details are built, not the time of the panel's
            // own event.
            await RunTriggers(tenantId, triggers, (int)status, () => new AlarmPanelTrigger(status) { AlarmPanelId = alarmPanel.Id, AlarmPanelName = alarmPanel.Name, StartedOn = DateTime.UtcNow });
        }

        public async Task TriggerAlarmPartition(Guid tenantId, int customerId, int partitionId, Site site, AlarmPartition alarmPartition, AlarmPartitionTriggers status, AlarmSource[] alarmTypes, string user)
        {
            var triggers = await _cachedDataManager.Triggers.AlarmPartitionAction(tenantId, partitionId, alarmPartition.Id, site.Id, status);
            // AlarmTypes becomes a comma-joined list of the sources' enum names. A null array
            // gives an empty string instead of throwing.
            await RunTriggers(tenantId, triggers, (int)status, () => new AlarmPartitionTrigger(status)
            {
                AlarmPartitionId = alarmPartition.Id,
                AlarmPartitionName = alarmPartition.Name,
                AlarmTypes = string.Join(",", alarmTypes ?? Array.Empty<AlarmSource>()),
                ArmingUser = user,
                StartedOn = DateTime.UtcNow
            });
        }

        public async Task TriggerAlarmZone(Guid tenantId, int customerId, int partitionId, Site site, AlarmZone alarmZone, AlarmZoneTriggers status, AlarmSource[] alarmTypes)
        {
            var triggers = await _cachedDataManager.Triggers.AlarmZoneAction(tenantId, partitionId, alarmZone.Id, site.Id, status);
            await RunTriggers(tenantId, triggers, (int)status, () => new AlarmZoneTrigger(status)
            {
                AlarmZoneId = alarmZone.Id,
                AlarmZoneName = alarmZone.Name,
                AlarmTypes = string.Join(",", alarmTypes ?? Array.Empty<AlarmSource>()),
                StartedOn = DateTime.UtcNow
            });
        }

        public async Task TriggerAlarmServers(IDSCSession session, AlarmServerTriggers status, IProcessableNotification notification)
        {
            // Keyed by the session's tenant and RENBELIXServerId, so the caller passes no tenant
            // separately.
            var triggers = await _cachedDataManager.Triggers.AlarmServerAction(session.TenantId, session.RENBELIXServerId, status);
            await RunTriggers(session.TenantId, triggers, (int)status, () => new AlarmServerTrigger(session, status, notification));
        }

        public async Task TriggerCameraIntegrator(IRecordingSession session, CameraIntegratorTriggers status, IProcessableNotification notification)
        {
            var triggers = await _cachedDataManager.Triggers.CameraIntegratorAction(session.TenantId, session.PartitionId, session.Id, status);
            // Looked up by the integrator session's own Id together with its tenant and partition.
            await RunTriggers(session.TenantId, triggers, (int)status, () => new CameraIntegratorTrigger(session, status, notification));
        }

        public async Task TriggerCamera(IRecordingSession session, Camera camera, CameraTriggers status, IProcessableNotification notification)
        {
            var triggers = await _cachedDataManager.Triggers.CameraAction(session.TenantId, session.PartitionId, camera.Id, status);
            await RunTriggers(session.TenantId, triggers, (int)status, () => new CameraTrigger(session, camera, status, notification));
        }

        public async Task TriggerWeb(Guid tenantId, string route, HttpRequestType requestType, WebTrigger triggerParams)
        {
            // A route and method name one trigger; the controller has already checked its allow
            // list and authentication.
            var trigger = await _cachedDataManager.Triggers.WebAction(tenantId, route, requestType);
            // A missing or disabled web trigger returns without logging. There is no State bit
            // test here, because the route alone selects the trigger.
            if (trigger == null || trigger.Disabled)
                return;
            // The caller's WebTrigger object becomes the trigger details unchanged, and no session
            // variables are passed.
            await RunActionPlan(tenantId, trigger.CustomerId, trigger.ActionPlanId, trigger.Logging, triggerParams, null);
        }

        public async Task TriggerAlert(Guid tenantId, int partitionId, AlertTriggers status, string message, IAdminSession session, IProcessableNotification notification, string notificationMsg)
        {
            var triggers = await _cachedDataManager.Triggers.AlertAction(tenantId, partitionId, status);
            // With no admin session, AdminId is 0 and the names are null. With no notification,
            // NotificationId is 0 and NotificationTime falls back to local DateTime.Now.
            await RunTriggers(tenantId, triggers, (int)status, () => new AlertTrigger
            {
                TriggerType = status,
                AdminId = session?.AdministratorId ?? 0,
                AdminFirstName = session?.FirstName,
                AdminLastName = session?.LastName,
                Message = message,
                NotificationId = notification?.Id ?? 0,
                NotificationTime = notification?.OccuredOnLocal ?? DateTime.Now,
                Notification = notificationMsg
            });
        }

        public async Task TriggerIntercom(IRecordingSession session, IntercomTriggers status, ICallSession callSession = null)
        {
            // With no call session, triggers are looked up with source id 0.
            var triggers = await _cachedDataManager.Triggers.IntercomAction(session.TenantId, session.PartitionId, callSession?.SourceId ?? 0, status);
            await RunTriggers(session.TenantId, triggers, (int)status, () => new IntercomTrigger(session, status, callSession));
        }

        private static DateTime OccurredOn(IPanelEvent panelEvent)
        {
            // Converts the event's offset time to local time. A null event gives the current local
            // time, so callers may pass null.
            return panelEvent?.EventDate.LocalDateTime ?? DateTime.Now;
        }

        /// <summary>
        /// Runs the plan of each enabled trigger whose State has the event's bit; the trigger
        /// details are made once, for the first plan that runs.
        /// </summary>
        private async Task RunTriggers(Guid tenantId, IEnumerable<ActionPlanTrigger> triggers, int state, Func<object> makeTrigger)
        {
            // Starts null so the ??= below calls makeTrigger at most once. If no trigger passes
            // the filter, makeTrigger is never called. Every plan that runs for this event shares
            // the same trigger object.
            object triggerInfo = null;
            // A null trigger list is treated as empty. The filter keeps triggers that are enabled
            // and share at least one bit with the state.
            foreach (var trigger in (triggers ?? Enumerable.Empty<ActionPlanTrigger>()).Where(a => !a.Disabled && (a.State & state) != 0))
            {
                triggerInfo ??= makeTrigger();
                // Plans are awaited one after another in list order. An exception other than
                // FailedToGetActionPlanException escapes and stops the remaining triggers for this
                // event.
                await RunActionPlan(tenantId, trigger.CustomerId, trigger.ActionPlanId, trigger.Logging, triggerInfo, null);
            }
        }

        /// <summary>
        /// Loads the plan, builds its run context and hands it to the scheduler. Returns without
        /// scheduling when the plan cannot be loaded or is null.
        /// </summary>
        private async Task RunActionPlan(Guid tenantId, int customerId, int actionPlanId, ACELogLevel logLevel, object triggerInfo, Dictionary<string, object>? sessionVariables)
        {
            IExecutableActionPlan plan;
            try
            {
                // The plan comes from the plan cache; a load failure arrives as
                // FailedToGetActionPlanException, which is handled below.
                plan = await _cachedDataManager.ActionPlans.FindById(tenantId, actionPlanId);
            }
            catch (FailedToGetActionPlanException ex)
            {
                // Logs the inner exception when there is one, so the warning shows the underlying
                // cause rather than the wrapper.
                _log.LogWarning(ex.InnerException ?? ex, "Action plan {0} could not be run", actionPlanId);
                // The partition and plan reported come from the exception's ActionPlan, because
                // this method receives no partition id of its own.
                await _loggingManager.ActionPlanInvalid(tenantId, customerId, ex.ActionPlan.PartitionId, ex.ActionPlan, (ex.InnerException ?? ex).Message);
                return;
            }
            // A null plan from the cache ends the run silently, with no log entry.
            if (plan == null)
                return;

            // Session variables given with the run (a manual run's, say) win over the plan's own
            // initial variables of the same name.
            var variables = new Dictionary<string, object>(plan.InitialVariables ?? new Dictionary<string, object>());
            // A copy of the plan's initial variables is written into, so the cached plan's
            // dictionary is not changed by these overrides.
            if (sessionVariables != null)
                foreach (var variable in sessionVariables)
                    variables[variable.Key] = variable.Value;

            // The log level comes from the caller (for triggers, the trigger's Logging) and is set
            // on the context, not taken from the plan.
            var context = new ActionContext(_loggingManager, _variableParser, tenantId, customerId, plan, triggerInfo, variables)
            {
                Logging = logLevel
            };
            // When the trigger details are themselves an action result, they also become the
            // context's last result, so the first action can read them as the previous outcome.
            if (triggerInfo is IActionResult triggerResult)
                context.SetLastResult(triggerResult);

            // Scheduled under the plan's own PartitionId, which may differ from the partition the
            // event arrived with. This method returns once the scheduler accepts the plan.
            await _actionScheduler.ScheduleAction(tenantId, customerId, plan.PartitionId, plan, context);
        }
    }
}
