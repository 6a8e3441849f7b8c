/*
 * Runs as a hosted background loop that polls a status tracker about every 100 milliseconds and
 * pushes each entity's queued state changes to SignalR groups named by tenant and status id. When
 * an entity's health changed at or after its dequeued update time, a health event goes to its
 * group and then up its parent chain, as long as each parent's health change is also that recent.
 * At most every 30 seconds, a scoped pass over enabled tenants drops expired subscriptions from
 * each realtime connection and removes the connection from the matching hub groups.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.RealTime;

public class SignalRStatusEmitter(IStatusTracker statusTracker, IHubContext<NotificationHub> hubContext, Microsoft.Extensions.DependencyInjection.IServiceScopeFactory serviceScopeFactory, ILogger<SignalRStatusEmitter> logger) : BackgroundService
{
    private readonly IStatusTracker _statusTracker = statusTracker;
    private readonly Microsoft.Extensions.DependencyInjection.IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private readonly IHubContext<NotificationHub> _hubContext = hubContext;
    private readonly ILogger<SignalRStatusEmitter> _logger = logger;
    /// <summary>
    /// Set at construction, so the first cleanup runs about 30 seconds after the service is
    /// created; only a cleanup that completes moves it forward.
    /// </summary>
    private DateTime _lastCleanup = DateTime.UtcNow;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(100);
            // A failure anywhere in a pass ends the rest of that pass, is logged below, and the
            // loop carries on with the next pass.
            try
            {
                // Run cleanup every 30 seconds.
                if (DateTime.UtcNow > _lastCleanup.AddSeconds(30))
                {
                    try
                    {
                        // Cleanup errors are caught here so status emission in the same pass still
                        // runs.
                        await CleanupSubscriptions();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Realtime subscription cleanup failed.");
                    }
                }

                foreach (IStatusEntity entity in _statusTracker.GetUpdatedEntities())
                {
                    // An empty map or a null lastUpdate means there is nothing to send; lastUpdate
                    // is also the time that health changes are compared against below.
                    IReadOnlyDictionary<string, State> updates = entity.DequeueState(out DateTime? lastUpdate);
                    if (updates.Count == 0 || lastUpdate == null)
                    {
                        continue;
                    }

                    // Send everything in a single message
                    Dictionary<string, string> message = new()
                    {
                        ["statusType"] = entity.Category.ToString(),
                        ["statusId"] = entity.StatusId
                    };

                    // Add all state key-values
                    foreach (KeyValuePair<string, State> state in updates)
                    {
                        // State keys are written after the two fixed keys, so a state named
                        // statusType or statusId would replace them.
                        message[state.Key] = state.Value.Value;
                    }

                    // For tenant 7 and status abc the group is tenant::7::status::abc, the same
                    // pattern cleanup uses when removing connections from groups.
                    await _hubContext.Clients.Groups($"tenant::{entity.TenantId}::status::{entity.StatusId}").SendAsync("status", message, stoppingToken);

                    // Emit the health change if one has since occured.
                    if (entity.LastHealthChange >= lastUpdate)
                    {
                        await _hubContext.Clients.Groups($"tenant::{entity.TenantId}::status::{entity.StatusId}").SendAsync("health", new
                        {
                            id = entity.StatusId,
                            health = entity.Health.ToString()
                        }, stoppingToken);

                        // Emit parent health status change, if applicable.

                        IStatusEntity? tempParent = entity.Parent;

                        while (tempParent != null)
                        {
                            // The walk stops at the first ancestor whose health change is older
                            // than lastUpdate, so ancestors above it are not notified even if
                            // their health changed.
                            if (tempParent.LastHealthChange < lastUpdate)
                            {
                                break;
                            }

                            // Each parent's event goes to that parent's own status group, built
                            // with the child entity's tenant id.
                            await _hubContext.Clients.Groups($"tenant::{entity.TenantId}::status::{tempParent.StatusId}").SendAsync("health", new
                            {
                                id = tempParent.StatusId,
                                health = tempParent.Health.ToString()
                            }, stoppingToken);

                            tempParent = tempParent.Parent;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Realtime status emission failed.");
            }
        }
    }

    private async Task CleanupSubscriptions()
    {
        using Microsoft.Extensions.DependencyInjection.IServiceScope scope = _serviceScopeFactory.CreateScope();
        // These services come from a scope created for each cleanup and disposed when it returns,
        // rather than being held by this long-lived service.
        IMultiTenantConfigurationManager multiTenant = scope.ServiceProvider.GetRequiredService<IMultiTenantConfigurationManager>();
        IRealtimeSessionStore sessionStore = scope.ServiceProvider.GetRequiredService<IRealtimeSessionStore>();
        foreach (TenantConfig tenant in multiTenant.GetEnabledTenants())
        {
            IEnumerable<IRealtimeSession> sessions = sessionStore.GetSessionsByTenant(tenant.Id);
            foreach (IRealtimeSession session in sessions)
            {
                foreach (IRealtimeConnection connection in session.Connections)
                {
                    if (connection.Subscriptions.Count() == 0)
                    {
                        continue;
                    }

                    // Expired subscriptions are copied into a list first, so removing them inside
                    // the loop does not act on the sequence being filtered.
                    List<IStatusSubscription> expired = [.. connection.Subscriptions.Where(e => DateTime.UtcNow > e.Expiry)];

                    foreach (IStatusSubscription subscription in expired)
                    {
                        // RemoveSubscription returns status ids, and each one is expanded into the
                        // full tenant group name before the connection leaves it.
                        IEnumerable<string> groups = connection.RemoveSubscription(subscription.Id);
                        foreach (string group in groups)
                            await _hubContext.Groups.RemoveFromGroupAsync(connection.ConnectionId, $"tenant::{connection.Session.TenantId}::status::{group}");
                    }
                }
            }
        }
        _lastCleanup = DateTime.UtcNow;
    }
}
