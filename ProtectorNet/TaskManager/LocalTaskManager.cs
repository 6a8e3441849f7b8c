/*
 * Keeps scheduled jobs in memory in a concurrent dictionary keyed by handle id, and lets callers
 * add, list and cancel them. Each TaskManagerHandle owns its own timer and runs itself. This class
 * only tracks handles and moves them to Cancelled, which stops their timers. Start sets IsRunning
 * and arms an hourly sweep that drops finished or cancelled handles. While IsRunning is false
 * every Schedule and Cancel call is a no-op, except the tenant-remove handler, which cancels every
 * handle whose id begins with that tenant's Guid.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using System.Collections.Concurrent;

namespace ProtectorNet.TaskManager;

internal class LocalTaskManager : ITaskManager
{
    private readonly ILogger<LocalTaskManager> _log;
    private readonly ITimeProvider _timeProvider;
    private readonly NextOccurenceCalculator _occurenceCalculator;

    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;

    /// <summary>
    /// The key always equals the handle's Id. The cancel methods cast values back to
    /// TaskManagerHandle, so only that type is stored.
    /// </summary>
    private readonly ConcurrentDictionary<string, ITaskManagerHandle> storage = new();

    private Timer cleanupTimer = default!;

    public LocalTaskManager(ILogger<LocalTaskManager> log, ITimeProvider timeProvider, NextOccurenceCalculator occurenceCalculator, IMultiTenantConfigurationManager multiTenantConfigurationManager)
    {
        _log = log;
        _timeProvider = timeProvider;
        _occurenceCalculator = occurenceCalculator;
        _multiTenantConfigurationManager = multiTenantConfigurationManager;

        // Subscribed for the life of the manager, so removing a tenant cancels its jobs even while
        // the manager is stopped.
        _multiTenantConfigurationManager.OnTenantRemove += CancelAllByTenant;
    }

    public bool IsRunning { get; private set; } = false;

    public List<KeyValuePair<string, ITaskManagerHandle>> GetTasks(string keyword)
    {
        // Walks a live enumeration of the concurrent dictionary, so handles added or removed
        // meanwhile may or may not appear. Matching is an ordinal substring test on the id: an
        // empty keyword returns every task and a null one throws.
        var enumerator = storage.GetEnumerator();
        List<KeyValuePair<string, ITaskManagerHandle>> ret = new();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Value.Id.Contains(keyword))
            {
                ret.Add(enumerator.Current);
            }
        }
        return ret;
    }

    public void CancelAll(TaskType taskType)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"CancelAll ignored as TaskManager is not running");
            return;
        }

        var idStorage = storage.Keys;
        foreach (var id in storage.Keys)
        {
            // Each entry is read first and removed only when it matches, so a matching handle is
            // cancelled only by the caller that removed it. Flags combine:
            // passing Linking | System (value 3) cancels both kinds.
            if (storage.TryGetValue(id, out var handle))
            {
                //Apply filters for task type to execute
                if ((((taskType & TaskType.Linking) == TaskType.Linking) && handle.TaskType == TaskType.Linking
                    || ((taskType & TaskType.System) == TaskType.System) && handle.TaskType == TaskType.System)
                    && storage.TryRemove(new KeyValuePair<string, ITaskManagerHandle>(id, handle)))
                    ((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
                // Any other handle is left in storage untouched, we didn't cancel it.
            }
        }
    }

    public void CancelAll(ExecutionStatus executionStatus)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"CancelAll ignored as TaskManager is not running");
            return;
        }
        var idStorage = storage.Keys;
        foreach (var id in storage.Keys)
        {
            if (storage.TryGetValue(id, out var handle))
            {
                // Only exact status equality counts, so passing Waiting skips handles that are
                // executing at that moment. Other handles are not removed from storage, we didn't
                // cancel them.
                if (executionStatus == handle.Status && storage.TryRemove(new KeyValuePair<string, ITaskManagerHandle>(id, handle)))
                {
                    ((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
                }
            }
        }
    }

    public void Cancel(ITaskManagerHandle handle)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"Cancel ignored as TaskManager is not running");
            return;
        }

        // The status is set on the handle passed in. If no handle with its id is stored, nothing
        // changes.
        if (storage.TryRemove(handle.Id, out var removed))
            ((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
    }

    public void Cancel(string id)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"Cancel ignored as TaskManager is not running");
            return;
        }

        if (storage.TryRemove(id, out var removed))
            ((TaskManagerHandle)removed).SetStatus(ExecutionStatus.Cancelled);
    }

    public void CancelAllByTenant(object? sender, Guid tenantId)
    {
        // Ids are matched by case-insensitive prefix against the tenant Guid in its default
        // hyphenated form, so tenant jobs must be scheduled with ids that start with it. The
        // matches are copied to a list first, so removing entries does not disturb the query.
        var tenantHandles = storage.Where(e => e.Key.StartsWith(tenantId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
        foreach ( var handle in tenantHandles )
        {
            if (storage.TryRemove(handle.Key, out var removed))
                ((TaskManagerHandle)removed).SetStatus(ExecutionStatus.Cancelled);
        }
    }

    public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
    {
        // A fresh Guid becomes the id, so the job carries no tenant prefix.
        var id = Guid.NewGuid().ToString();
        return Schedule(id, tz, dow, hour, minute, repeatInterval, taskType, execFunction);
    }

    public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
    {
        var id = Guid.NewGuid().ToString();
        return Schedule(id, tz, dow, startTime, repeatInterval, taskType, execFunction);
    }

    public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"Schedule ignored as TaskManager is not running");
            return null;
        }

        var newHandle = new TaskManagerHandle(_log, _timeProvider, _occurenceCalculator, id, tz, dow, hour, minute, repeatInterval, taskType, execFunction);
        // When the id already exists, GetOrAdd returns the stored handle. The new handle then
        // differs from it, so the call throws and the earlier job stays in place.
        var storeHandle = storage.GetOrAdd(newHandle.Id, newHandle);
        if (newHandle != storeHandle)
            throw new Exception($"Handle with id {id} not found");

        return newHandle;
    }

    public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
    {
        if (!IsRunning)
        {
            _log.LogWarning($"Schedule ignored as TaskManager is not running");
            return null;
        }

        var newHandle = new TaskManagerHandle(_log, _timeProvider, _occurenceCalculator, id, tz, dow, startTime, repeatInterval, taskType, execFunction);
        var storeHandle = storage.GetOrAdd(newHandle.Id, newHandle);
        if (newHandle != storeHandle)
            throw new Exception($"Handle with id {id} not found");

        return newHandle;
    }

    public Task Start()
    {
        if (IsRunning)
        {
            _log.LogWarning($"Start ignored as TaskManager is already running");
            return Task.FromResult(false);
        }

        _log.LogInformation("Starting Task Manager");
        IsRunning = true;

        // Fires every 60 minutes, the first time 60 minutes after Start. Handles with status
        // Executed or Cancelled are removed and set to Cancelled, which stops and disposes their
        // timers; waiting and running handles stay.
        cleanupTimer = new Timer((state) =>
        {
            foreach (var handle in storage)
            {
                if (handle.Value.Status == ExecutionStatus.Executed || handle.Value.Status == ExecutionStatus.Cancelled)
                {
                    if (storage.TryRemove(handle.Key, out var removed))
                        ((TaskManagerHandle)removed).SetStatus(ExecutionStatus.Cancelled);
                }
            }
        }, null, (long)TimeSpan.FromMinutes(60).TotalMilliseconds, (long)TimeSpan.FromMinutes(60).TotalMilliseconds);

        return Task.FromResult(false);
    }

    public Task Stop()
    {
        if (!IsRunning)
        {
            _log.LogWarning($"Stop ignored as TaskManager is not running");
            return Task.FromResult(false);
        }

        _log.LogInformation("Stopping Task Manager");

        // Called before IsRunning is cleared, because CancelAll does nothing once the manager is
        // stopped.
        CancelAll(TaskType.Linking | TaskType.System);
        IsRunning = false;

        try
        {
            // Exceptions from disposing the cleanup timer are ignored so Stop still completes.
            cleanupTimer.Dispose();
        }
        catch (Exception) { }
        cleanupTimer = null;
        return Task.FromResult(false);
    }
}
