/*
 * Keeps one health issue instance per enabled tenant and issue type, and runs the configured
 * actions when an issue's status changes. Start must be called once. It finds all action and issue
 * implementations in the loaded assemblies, starts and refreshes each issue, and arms a timer
 * aligned to the next full hour. Each issue's Changed event and each timer tick lead into
 * ExecuteActions. That method picks the warning or critical action flags from the tenant's
 * settings, throttles notifying actions by their frequency and saves the last notify time.
 * Removing a tenant stops and drops that tenant's issues.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using TenantType = ProtectorNet.CommonActors.TenantConfig;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ProtectorNet.Health
{
    public class HealthTracker : IHealthTracker, IDisposable
    {
        /// <summary>
        /// One shared instance per action flag; Add throws if a second action class reports the
        /// same Type, which aborts loading and is logged by Start.
        /// </summary>
        private readonly Dictionary<HealthActionFlags, IHealthAction> _actions = new Dictionary<HealthActionFlags, IHealthAction>();
        private readonly ILogger<HealthTracker> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly IHealthSettingsManager _settingsManager;
        /// <summary>
        /// Keyed by GetKey, so each tenant holds at most one issue per HealthIssueType; read by the
        /// timer and the event handlers while tenants may be removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, IHealthIssue> _items = new ConcurrentDictionary<string, IHealthIssue>();
        private readonly Timer _notifyTimer = new Timer();
        private readonly ITimeProvider _timeProvider;

        public HealthTracker(ILogger<HealthTracker> logger, IHealthSettingsManager settingsManager, IServiceScopeFactory serviceScopeFactory, ITimeProvider timeProvider, IMultiTenantConfigurationManager multiTenantConfigurationManager)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _timeProvider = timeProvider;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _settingsManager = settingsManager;
            _multiTenantConfigurationManager.OnTenantRemove += RemoveIssuesOnTenantDelete;
        }

        public IEnumerable<IHealthIssue> GetIssues(Guid tenantId)
        {
            return _items.Values.Where(e => e.TenantId == tenantId);
        }

        /// <summary>
        /// Each matching issue is stopped before it is removed, so it no longer reacts to status
        /// events or its own timer.
        /// </summary>
        public async void RemoveIssuesOnTenantDelete(object sender, Guid tenantId)
        {
            var issues = _items.Where(e => e.Value.TenantId == tenantId);
            foreach (var issue in issues)
            {
                await issue.Value.StopAsync();
                _items.TryRemove(issue.Key, out var _issues);
            }
        }

        public bool TryGetIssue(Guid tenantId, HealthIssueType type, out IHealthIssue issue)
        {
            return _items.TryGetValue(GetKey(tenantId, type), out issue);
        }

        public async Task Start()
        {
            try
            {
                await LoadIssues();

                var time = _timeProvider.Now();

                // Delay until the next full hour, e.g. at 14:20:30 the target is 15:00 and the
                // interval is 2,370,000 ms; the Elapsed handler then switches to one hour.
                _notifyTimer.Interval = (time.Date.AddHours(time.Hour + 1) - time).TotalMilliseconds;
                _notifyTimer.Elapsed += _notifyTimer_Elapsed;
                _notifyTimer.Start();
            }
            catch (Exception e)
            {
                // If loading fails the notify timer is never started, so no hourly re-notification
                // occurs, though issues already started keep raising Changed.
                _logger.LogError("Failed to load health issues: {0}", e.Message);
            }
        }

        private async Task LoadIssues()
        {
            var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

            // Every concrete type implementing IHealthAction in any loaded assembly is created
            // once, with constructor arguments resolved from the scope.
            var actionTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => x.GetTypes())
                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(IHealthAction).IsAssignableFrom(x))
                .Distinct();

            foreach (var actionType in actionTypes)
            {
                var action = ActivatorUtilities.CreateInstance(scope.ServiceProvider, actionType) as IHealthAction;
                _actions.Add(action.Type, action);
            }

            var issueTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => x.GetTypes())
                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(IHealthIssue).IsAssignableFrom(x))
                .Distinct();

            var tenants = _multiTenantConfigurationManager.GetEnabledTenants();

            foreach (var tenant in tenants)
            {
                // The disposable returned by LocateDatabase is held while this tenant's issues are
                // created, started and refreshed.
                using (await dbLocator.LocateDatabase(tenant.Id))
                {
                    foreach (var tenantType in issueTypes)
                    {
                        // The tenant id is supplied to a Guid constructor parameter, alongside
                        // services resolved from the scope.
                        var issue = ActivatorUtilities.CreateInstance(scope.ServiceProvider, tenantType, tenant.Id) as IHealthIssue;

                        if (issue is null)
                        {
                            _logger.LogWarning("Unable to create instance of {0}", tenantType.Name);
                            continue;
                        }

                        // Subscribed before StartAsync and RefreshAsync so that the first status
                        // set by the initial refresh already runs actions.
                        issue.Changed += Issue_Changed;

                        await issue.StartAsync();
                        await issue.RefreshAsync();

                        _logger.LogInformation("Health issue {0} started {1}: {2}", GetKey(tenant.Id, issue.Type), issue.Status, issue.GetLocalizedMessage());
                        // TryAdd keeps the first issue for a key; a later one with the same tenant
                        // and type is not stored.
                        _items.TryAdd(GetKey(tenant.Id, issue.Type), issue);
                    }
                }
            }
        }

        private string GetKey(Guid tenantId, HealthIssueType type)
        {
            // A tenant id followed by '::' and the enum name of the type; used both for storing
            // issues and for TryGetIssue lookups.
            return $"{tenantId}::{type}";
        }

        private async void Issue_Changed(object sender, HealthIssueChangedEventArgs e)
        {
            // Changes for issues that have no stored settings for their tenant and type are
            // ignored.
            if (sender is IHealthIssue tenantIssue && _settingsManager.TryGetSettings(tenantIssue.TenantId, tenantIssue.Type, out var settings))
            {
                await ExecuteActions(settings, tenantIssue, e.NewStatus, e.Value);
            }
        }

        /// <summary>
        /// Only WARNING and CRITICAL select action flags; for any other status no action runs and
        /// nothing is saved. A notifying action is skipped while its last notify time plus the
        /// frequency in hours is still in the future. For example, a last warning at 10:00 UTC with
        /// frequency 4 suppresses it until 14:00, and a frequency of 0 never suppresses. Actions
        /// with Notify false always run.
        /// </summary>
        private async Task ExecuteActions(IHealthSettings settings, IHealthIssue issue, HealthStatus status, string value)
        {
            if (!settings.Enabled)
                return;

            HealthActionFlags? healthFlags = null;
            DateTime? lastNotified = null;
            var frequency = 0;

            if (status == HealthStatus.Warning)
            {
                healthFlags = settings.WarningActions;
                lastNotified = settings.LastWarningNotify;
                frequency = settings.WarningFrequency;
            }
            else if (status == HealthStatus.Critical)
            {
                healthFlags = settings.CriticalActions;
                lastNotified = settings.LastCritcalNotify;
                frequency = settings.CriticalFrequency;
            }

            var notified = false;
            foreach (var action in _actions.Values)
            {
                if (healthFlags.HasValue && healthFlags.Value.HasFlag(action.Type))
                {
                    if (action.Notify && lastNotified is not null && lastNotified.Value.AddHours(frequency) > _timeProvider.UtcNow())
                    {
                        continue;
                    }

                    _logger.LogDebug("Executing {0} for {1}::{2} changing to {3}", action.Type, issue.TenantId, issue.Type, status);

                    try
                    {
                        var success = await action.Execute(issue, settings, status, value);

                        if (success && action.Notify)
                            notified = true;
                    }
                    catch (Exception e)
                    {
                        // A failing action is logged, the rest still run, and the failure does not
                        // count as a notification.
                        _logger.LogError("Failed to execute {0} for {1}::{2}: {3}", action.Type, issue.TenantId, issue.Type, e.Message);
                    }
                }
            }

            // The timestamp is written only when at least one notifying action succeeded, so a
            // failed notification is tried again on the next change or hourly tick.
            if (notified && status == HealthStatus.Warning)
                settings.LastWarningNotify = _timeProvider.UtcNow();
            else if (notified && status == HealthStatus.Critical)
                settings.LastCritcalNotify = _timeProvider.UtcNow();
            else
                return;

            try
            {
                // The new timestamp is saved through the settings manager; a failure here is only
                // logged.
                await _settingsManager.UpdateSettings(issue.TenantId, settings);
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to update settings for {0}:{1}: {2}", issue.TenantId, issue.Type, e.Message);
            }
        }

        private async void _notifyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _notifyTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;

                // Re-runs actions for every issue with a known status, so a lasting warning or
                // critical state is reported again once its throttle window has passed; issues
                // with no status or UNKNOWN are skipped.
                foreach (var issue in _items.Values.Where(x => x.Status.HasValue && x.Status != HealthStatus.Unknown))
                {
                    if (!_settingsManager.TryGetSettings(issue.TenantId, issue.Type, out var settings))
                    {
                        continue;
                    }

                    await ExecuteActions(settings, issue, issue.Status.Value, issue.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to notify about health actions: {0}", ex.Message);
            }
        }
        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                if (disposing)
                {
                    _notifyTimer?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private bool disposedValue;
        #endregion
    }
}
