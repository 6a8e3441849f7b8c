/*
 * Keeps one health issue per enabled tenant and issue type, runs the configured actions when an
 * issue changes status, and repeats those actions hourly while the issue stays unhealthy. Start
 * loads every concrete health action and health issue type found by reflection in the loaded
 * assemblies. It creates the issues per tenant, subscribes to each issue's Changed event and
 * stores the issue under a tenant::type key. Status changes and the hourly timer both go through
 * ExecuteActions. ExecuteActions picks the warning or critical action flags and throttles
 * notifying actions by the last-notify time kept in the tenant's settings.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ProtectorNet.Health
{
    public class HealthTracker : Abstract.IHealthTracker, IDisposable
    {
        private readonly Microsoft.Extensions.Logging.ILogger<HealthTracker> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly CommonActors.IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly Abstract.IHealthSettingsManager _settingsManager;
        private readonly DateHelpers.ITimeProvider _timeProvider;

        private readonly System.Timers.Timer _notifyTimer = new System.Timers.Timer();
        /// <summary>
        /// Keyed by the action's own Type, so a second action type reporting the same Type makes
        /// Add throw. Start's catch then logs the error, and the timer is never started.
        /// </summary>
        private readonly Dictionary<Abstract.HealthActionFlags, Abstract.IHealthAction> _actions = new Dictionary<Abstract.HealthActionFlags, Abstract.IHealthAction>();
        /// <summary>
        /// Keyed by GetKey. This is a concurrent map because GetIssues and the timer can read it
        /// while LoadIssues is still adding issues.
        /// </summary>
        private readonly ConcurrentDictionary<string, Abstract.IHealthIssue> _items = new ConcurrentDictionary<string, Abstract.IHealthIssue>();
        public HealthTracker(Microsoft.Extensions.Logging.ILogger<HealthTracker> logger,
            Abstract.IHealthSettingsManager settingsManager,
            IServiceScopeFactory serviceScopeFactory,
            DateHelpers.ITimeProvider timeProvider,
            CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _timeProvider = timeProvider;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Yields nothing for any tenant until LoadIssues has added that tenant's issues.
        /// </summary>
        public IEnumerable<Abstract.IHealthIssue> GetIssues(Guid tenantId)
            => _items.Values.Where(e => e.TenantId == tenantId);

        public bool TryGetIssue(Guid tenantId, Abstract.HealthIssueType type, out Abstract.IHealthIssue issue)
            => _items.TryGetValue(GetKey(tenantId, type), out issue);

        public async Task Start()
        {
            try
            {
                await LoadIssues();

                var time = _timeProvider.Now();
                // Sets the first tick to the next full hour. At 14:20:30, Date plus 15 hours is
                // 15:00:00, which gives 39m30s or 2,370,000 ms. At exactly 14:00:00 the interval
                // is a full 3,600,000 ms. During hour 23 the tick falls on the next midnight.
                _notifyTimer.Interval = time.Date.AddHours(time.Hour + 1).Subtract(time).TotalMilliseconds;
                _notifyTimer.Elapsed += _notifyTimer_Elapsed;
                _notifyTimer.Start();
            }
            catch (Exception ex)
            {
                // Issues added before the failure stay tracked, but the hourly timer stays off.
                _logger.LogError("Failed to load health issues: {0}", ex.Message);
            }
        }

        private async Task LoadIssues()
        {
            // Actions and issues are all built from this scope's provider.
            var scope = _serviceScopeFactory.CreateScope();
            var dbLocator = scope.ServiceProvider.GetRequiredService<MultiTenant.Database.ITenantDatabaseLocator>();

            // Load actions
            var actionTypes = AppDomain.CurrentDomain.GetAssemblies()
                                .SelectMany(x => x.GetTypes())
                                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(Abstract.IHealthAction).IsAssignableFrom(x))
                                .Distinct();

            // Each action is built through DI with its constructor dependencies resolved from the
            // scope.
            foreach (var actionType in actionTypes)
            {
                var action = ActivatorUtilities.CreateInstance(scope.ServiceProvider, actionType) as Abstract.IHealthAction;
                _actions.Add(action.Type, action);
            }

            var issueTypes = AppDomain.CurrentDomain.GetAssemblies()
                                            .SelectMany(x => x.GetTypes())
                                            .Where(x => !x.IsInterface && !x.IsAbstract && typeof(Abstract.IHealthIssue).IsAssignableFrom(x))
                                            .Distinct();

            var tenants = _multiTenantConfigurationManager.GetEnabledTenants();

            foreach (var tenant in tenants)
            {
                // The located database is not used below.
                var db = await dbLocator.LocateDatabase(tenant.Id);
                foreach (var tenantType in issueTypes)
                {
                    // tenant.Id is passed as an extra constructor argument, so each issue type
                    // needs a constructor that accepts the tenant's Guid.
                    var issue = ActivatorUtilities.CreateInstance(scope.ServiceProvider, tenantType, tenant.Id) as Abstract.IHealthIssue;
                    if (issue == null)
                    {
                        _logger.LogWarning("Unable to create instance of {0}", tenantType.Name);
                        continue;
                    }
                    // Subscribing before StartAsync and RefreshAsync lets status changes raised
                    // during startup already reach ExecuteActions.
                    issue.Changed += Issue_Changed;
                    await issue.StartAsync();
                    await issue.RefreshAsync();

                    _logger.LogInformation("Health issue {0} started {1}: {2}", GetKey(tenant.Id, issue.Type), issue.Status, issue.GetLocalizedMessage(null));

                    // If two issue types report the same Type for a tenant, TryAdd keeps the first
                    // one. The second stays subscribed but is not tracked.
                    _items.TryAdd(GetKey(tenant.Id, issue.Type), issue);
                }
            }
        }

        /// <summary>
        /// Produces the tenant Guid and the enum name joined by "::". TryGetIssue, LoadIssues and
        /// the logs all use this same format.
        /// </summary>
        private string GetKey(Guid tenantId, Abstract.HealthIssueType type)
            => $"{tenantId}::{type}";

        /// <summary>
        /// An event handler, so it is async void. Issues with no stored settings for their tenant
        /// and type are ignored.
        /// </summary>
        private async void Issue_Changed(object sender, Abstract.HealthIssueChangedEventArgs e)
        {
            if (sender is Abstract.IHealthIssue tenantIssue)
            {
                if (!_settingsManager.TryGetSettings(tenantIssue.TenantId, tenantIssue.Type, out var settings)) return;
                await ExecuteActions(settings, tenantIssue, e.NewStatus, e.Value);
            }
        }

        private async Task ExecuteActions(Abstract.IHealthSettings settings, Abstract.IHealthIssue issue, Abstract.HealthStatus status, string value)
        {
            if (!settings.Enabled) return;
            // For any status other than Warning or Critical the flags stay null, so no action runs
            // and no timestamp is written.
            Abstract.HealthActionFlags? healthFlags = null;
            DateTime? lastNotified = null;
            int frequency = 0;

            if (status == Abstract.HealthStatus.Warning)
            {
                healthFlags = settings.WarningActions;
                lastNotified = settings.LastWarningNotify;
                frequency = settings.WarningFrequency;
            }
            else if (status == Abstract.HealthStatus.Critical)
            {
                healthFlags = settings.CriticalActions;
                lastNotified = settings.LastCritcalNotify;
                frequency = settings.CriticalFrequency;
            }
            bool notified = false;
            foreach (var action in _actions.Values)
            {
                if (healthFlags.HasValue && healthFlags.Value.HasFlag(action.Type))
                {
                    // Throttles only notifying actions; other actions run on every call. With the
                    // last warning at 10:00 UTC and a frequency of 4, notifications are skipped
                    // until after 14:00 UTC. A frequency of 0 never skips, and a null last-notify
                    // time never skips.
                    if (action.Notify && lastNotified.HasValue && lastNotified.Value.AddHours(frequency) > _timeProvider.UtcNow())
                    {
                        // Do not notify
                        continue;
                    }
                    _logger.LogDebug("Executing {0} for {1}::{2} changing to {3}", action.Type, issue.TenantId, issue.Type, status);
                    try
                    {
                        // One failing action is logged and does not stop the remaining actions.
                        var success = await action.Execute(issue, settings, status, value);
                        // The last-notify time moves only when at least one notifying action
                        // reports success.
                        if (success && action.Notify)
                            notified = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Failed to execute {0} for {1}::{2}: {3}", action.Type, issue.TenantId, issue.Type, ex.Message);
                    }
                }
            }
            // The timestamp is written into the settings object before saving. If UpdateSettings
            // fails, the in-memory object already holds the new time.
            if (notified)
            {
                if (status == Abstract.HealthStatus.Warning)
                    settings.LastWarningNotify = _timeProvider.UtcNow();
                else if (status == Abstract.HealthStatus.Critical)
                    settings.LastCritcalNotify = _timeProvider.UtcNow();
                else
                    return;

                try
                {
                    await _settingsManager.UpdateSettings(issue.TenantId, settings);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to update settings for {0}:{1}: {2}", issue.TenantId, issue.Type, ex.Message);
                }
            }
        }

        private async void _notifyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // After the first tick, which is aligned to the hour, the timer switches to a
                // fixed one-hour period.
                _notifyTimer.Interval = TimeSpan.FromHours(1).TotalMilliseconds;
                // Skips issues with no status yet and healthy ones. Each remaining issue re-runs
                // its actions with its current value, subject to the frequency throttle.
                var tenantIssues = _items.Values.Where(x => x.Status.HasValue && x.Status != Abstract.HealthStatus.Healthy);

                foreach (var issue in tenantIssues)
                {
                    if (!_settingsManager.TryGetSettings(issue.TenantId, issue.Type, out var settings)) continue;

                    await ExecuteActions(settings, issue, issue.Status.Value, issue.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to notify about health actions: {0}", ex.Message);
            }
        }
        #region IDisposable
        private bool disposedValue;

        /// <summary>
        /// Only the timer is released. disposedValue makes repeated calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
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
        #endregion
    }
}
