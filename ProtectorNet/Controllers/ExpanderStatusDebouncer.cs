/*
 * Tracks ten expander positions per panel session from OnlineStatus events, where WParam bits mark
 * present positions and DParam bits mark online ones. Confirmed states live in the session's
 * status store under the keys Expander1 to Expander10. A change to online from a known other state
 * produces a notification context that is returned to the caller at once. A change to offline is
 * held behind a one-shot timer per position; when it fires and its entry is still current, this
 * class sends the notification itself and records the state. One lock serialises every access to
 * the pending slots.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Controllers;

/// <summary>
/// Debounces offline notifications for expanders to reduce redundant notification emission
/// within a configurable time window. Debounced offline notifications are sent when their
/// timer elapses, provided the pending offline was not cancelled in the meantime.
/// </summary>
public class ExpanderStatusDebouncer : IDisposable
{
    private const int ExpanderCount = 10;

    private readonly IGen1PanelSession _session;
    private readonly INotificationManager _notificationManager;
    private readonly NotificationFactory _notificationFactory;
    private readonly ILogger<ExpanderStatusDebouncer> _log;
    private readonly int _debounceMs;

    private readonly object _lock = new();
    /// <summary>
    /// Holds one slot per position; a non-null slot means an offline is waiting, and its object
    /// identity lets a firing timer check that it was not cancelled.
    /// </summary>
    private readonly PendingOffline?[] _pending = new PendingOffline?[ExpanderCount];

    private sealed class PendingOffline
    {
        public int ExpanderIndex { get; set; }
        public IPanelEvent OfflineEvent { get; set; } = null!;
        public Site Site { get; set; } = null!;
        public HardwarePanel Panel { get; set; } = null!;
        public Timer? Timer { get; set; }
    }

    public ExpanderStatusDebouncer(
        IGen1PanelSession session,
        TCPServerConfiguration config,
        INotificationManager notificationManager,
        NotificationFactory notificationFactory,
        ILogger<ExpanderStatusDebouncer> log)
    {
        _session = session;
        _notificationManager = notificationManager;
        _notificationFactory = notificationFactory;
        _log = log;
        _debounceMs = config.ExpanderOfflineDebounceMs;
    }

    /// <summary>
    /// Processes a panel's OnlineStatus event and returns any notification
    /// contexts that should be sent by the caller.
    /// - Online events always apply immediately. If the expander's confirmed status is known
    ///   and not online, emits a reconnect notification.
    /// - Offline events are debounced when debounce is enabled; an already pending offline is kept.
    /// - First event of any state is trusted without notification.
    /// </summary>
    public List<CreateNotificationContext> ProcessOnlineStatusChange(
        IPanelEvent panelEvent,
        Site site,
        HardwarePanel panel)
    {
        List<CreateNotificationContext> contexts = new();
        DateTime evtUtc = panelEvent.EventDate.UtcDateTime;

        lock (_lock)
        {
            for (int i = 0; i < ExpanderCount; i++)
            {
                string stateKey = "Expander" + (i + 1);

                // A cleared bit drops any pending offline and records Disabled without a
                // notification.
                bool positionIsSet = ((panelEvent.WParam) & (1 << i)) == (1 << i);

                if (!positionIsSet)
                {
                    CancelPending(i);
                    _session.Status.UpdateState(stateKey, ExpanderStatus.Disabled, evtUtc);
                }
                else
                {
                    bool isOnline = ((ulong)panelEvent.DParam & (1UL << i)) == (1UL << i);

                    // Null means no state was recorded or the stored value does not parse; the
                    // event is then treated as the first one and stored silently.
                    var confirmedStatus = GetConfirmedStatus(stateKey);

                    if (isOnline)
                    {
                        CancelPending(i);

                        // Notify only when a known, non-online state changes to online.
                        if (confirmedStatus != ExpanderStatus.Online)
                        {
                            // A confirmed Disabled state also counts as known, so an expander that
                            // is enabled again and online notifies.
                            if (confirmedStatus != null)
                                contexts.Add(CreateStatusNotification(panelEvent, site, panel, i, ExpanderStatus.Online));

                            _session.Status.UpdateState(stateKey, ExpanderStatus.Online, evtUtc);
                        }
                    }
                    else
                    {
                        // Already confirmed offline: nothing to do
                        if (confirmedStatus == ExpanderStatus.Offline)
                            continue;

                        if (confirmedStatus == null)
                        {
                            _session.Status.UpdateState(stateKey, ExpanderStatus.Offline, evtUtc);
                            continue;
                        }

                        // A zero or negative debounce setting reports and records the offline at
                        // once.
                        if (_debounceMs <= 0)
                        {
                            contexts.Add(CreateStatusNotification(panelEvent, site, panel, i, ExpanderStatus.Offline));
                            _session.Status.UpdateState(stateKey, ExpanderStatus.Offline, evtUtc);
                            continue;
                        }

                        // Repeated offline events keep the first pending entry, so its timer is
                        // not restarted and the notification uses the first event's date.
                        if (_pending[i] == null)
                            SchedulePendingOffline(i, panelEvent, site, panel);
                    }
                }
            }
        }

        return contexts;
    }

    /// <summary>
    /// Each pending offline still waiting is dropped without a notification.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            for (int i = 0; i < ExpanderCount; i++)
                CancelPending(i);
        }
    }

    private ExpanderStatus? GetConfirmedStatus(string stateKey)
    {
        if (_session.Status.States.TryGetValue(stateKey, out var state))
        {
            if (Enum.TryParse<ExpanderStatus>(state.Value, out var parsed))
                return parsed;
        }
        return null;
    }

    private void SchedulePendingOffline(int index, IPanelEvent panelEvent, Site site, HardwarePanel panel)
    {
        var pending = new PendingOffline
        {
            ExpanderIndex = index,
            OfflineEvent = panelEvent,
            Site = site,
            Panel = panel
        };

        // The timer starts stopped and is armed only after the entry sits in its slot, with the
        // caller holding the lock, so the callback cannot find its slot empty before that.
        pending.Timer = new Timer(OnPendingOfflineElapsed, pending, Timeout.Infinite, Timeout.Infinite);

        _pending[index] = pending;
        pending.Timer.Change(_debounceMs, Timeout.Infinite);
    }

    private void CancelPending(int index)
    {
        var pending = _pending[index];
        if (pending == null) return;

        _pending[index] = null;
        // The slot is cleared before the timer is disposed, so a callback already under way sees
        // another object or null and returns.
        pending.Timer?.Dispose();
    }

    private void OnPendingOfflineElapsed(object? state)
    {
        // Timer callbacks return void, so the task is not awaited; failures are caught and logged
        // inside it.
        FirePendingOfflineAsync((PendingOffline)state!);
    }

    private async Task FirePendingOfflineAsync(PendingOffline pending)
    {
        CreateNotificationContext? context = null;

        try
        {
            lock (_lock)
            {
                // Returns when the entry was cancelled or replaced after its timer was armed.
                if (!ReferenceEquals(_pending[pending.ExpanderIndex], pending))
                    return;

                _pending[pending.ExpanderIndex] = null;

                // For an inactive session the entry is discarded with no notification and no state
                // change.
                if (!_session.Active)
                    return;

                string stateKey = "Expander" + (pending.ExpanderIndex + 1);

                context = CreateStatusNotification(
                    pending.OfflineEvent, pending.Site, pending.Panel,
                    pending.ExpanderIndex, ExpanderStatus.Offline);

                _session.Status.UpdateState(
                    stateKey, ExpanderStatus.Offline,
                    pending.OfflineEvent.EventDate.UtcDateTime);
            }

            // Sending happens outside the lock, so a slow send does not hold up event processing.
            await _notificationManager.SendNotifications(_session, pending.Panel, context.Finalize());
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Failed to emit debounced expander offline notification for panel {0} expander {1}",
                _session.GlobalIdentifier, pending.ExpanderIndex + 1);
        }
        finally
        {
            // Runs on the early returns as well, so every fired timer is released.
            pending.Timer?.Dispose();
        }
    }

    private CreateNotificationContext CreateStatusNotification(
        IPanelEvent panelEvent, Site site, HardwarePanel panel,
        int index, ExpanderStatus status)
    {
        return _notificationFactory.PanelEventNotifications.CreatePanelExpanderStatus(
            panelEvent, site, panel, (index + 1), status);
    }
}
