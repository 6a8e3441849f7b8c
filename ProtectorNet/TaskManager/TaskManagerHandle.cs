/*
 * Represents one scheduled job and drives it with a one-shot timer. A constructor computes the
 * first run time through NextOccurenceCalculator (a job given a start time and no repeat runs at
 * that date and time) and arms the timer. Each firing runs the job on a
 * task, then either marks it Executed when the repeat interval is zero, or asks the calculator
 * again and re-arms the timer. Status changes go through SetStatus under a lock, where Cancelled
 * is final and stops the timer, so the manager cancels a job by calling it.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.TaskManager;
public class TaskManagerHandle : ITaskManagerHandle
{
    private readonly ILogger<ITaskManager> _log;
    private readonly NextOccurenceCalculator _occurenceCalculator;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// The period is always -1, so the timer fires once per arming and each repeat is re-armed with
    /// Change.
    /// </summary>
    private readonly Timer timer;
    /// <summary>
    /// Set only by SetStatus(Cancelled). After that, every other status update is dropped.
    /// </summary>
    private bool isCancelled = false;
    private readonly object statusLock = new object();

    internal TaskManagerHandle(ILogger<ITaskManager> log, ITimeProvider timeProvider, NextOccurenceCalculator occurenceCalculator, string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan ts, TaskType taskType, Action<ITaskManagerHandle> executionFunction)
    {
        _timeProvider = timeProvider;
        _log = log;
        _occurenceCalculator = occurenceCalculator;
        Id = id;
        DaysOfWeek = dow;
        TaskType = taskType;
        ScheduledOn = timeProvider.UtcNow();
        Status = ExecutionStatus.Waiting;

        // normalize our start time to UTC
        if (startTime.Kind == DateTimeKind.Unspecified)
            startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
        // An unspecified kind is treated as UTC, and UTC is converted to the server's local zone;
        // a Local value is left as is. Example: 14:30:45 UTC on a server at UTC+2 becomes
        // 16:30:45.
        if (startTime.Kind == DateTimeKind.Utc)
            startTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, TimeZoneInfo.Local);

        // cover our time
        var nowLocal = TimeZoneInfo.ConvertTime(_timeProvider.Now(), TimeZoneInfo.Local, tz);
        // Today's date in tz plus the start time's clock, but only the hour and minute reach the
        // calculator, so seconds are dropped: 16:30:45 schedules at 16:30. A job that runs once
        // (zero repeat) keeps the start time's own date and runs at that time in tz, whatever the
        // days of the week: a visit's check-in two days ahead runs on that day.
        DateTime tempTime = ts == TimeSpan.Zero ? startTime.Date : nowLocal.Date;
        tempTime = tempTime.AddHours(startTime.Hour);
        tempTime = tempTime.AddMinutes(startTime.Minute);
        var modStart = tempTime.AddSeconds(startTime.Second);

        var newTime = ts == TimeSpan.Zero ? TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(tempTime, DateTimeKind.Unspecified), tz)
            : _occurenceCalculator.CalculateNextOccurence(tz, dow, modStart.Hour, modStart.Minute, ts);
        // With no next occurrence the handle gets no timer, so the job never runs.
        if (!newTime.HasValue) return;
        var nextOccurence = (long)(newTime.Value - _timeProvider.UtcNow()).TotalMilliseconds;
        // A time already past is clamped to zero, which fires the timer at once.
        if (nextOccurence < 0)
            nextOccurence = 0;

        WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);
        log.LogInformation("Scheduled {0} task {1} scheduled to execute at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);
        timer = new Timer((stateInfo) =>
        {
            Task.Factory.StartNew(() =>
            { //Check to see if we had our schedule cancelled before executing the task
                if (Status == ExecutionStatus.Cancelled) return;

                var offset = DateTime.UtcNow - WillExecuteOn;

                // If the clock reads earlier than WillExecuteOn, the thread sleeps the difference
                // before running. Example: WillExecuteOn at 12:00:00.500 and a current time of
                // 12:00:00.200 sleeps 300 ms.
                if (offset.TotalMilliseconds < 0)
                {
                    log.LogWarning("Time has changed on server, waiting {0}ms to compensate.", offset.TotalMilliseconds * -1);
                    Thread.Sleep((int)offset.TotalMilliseconds * -1);
                }

                SetStatus(ExecutionStatus.Executing);
                try
                {
                    // Exceptions from the job are logged and do not stop the rescheduling below.
                    executionFunction((ITaskManagerHandle)this);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error invoking timer");
                }

                //if no repeat, mark as completed
                if (ts == TimeSpan.Zero)
                {
                    // A zero repeat interval makes the job one-shot, and the hourly sweep later
                    // removes Executed handles.
                    SetStatus(ExecutionStatus.Executed);
                    log.LogDebug("Scheduled {0} task {1} executed", TaskType, id, WillExecuteOn.ToLocalTime());
                    return;
                }
                // Returns to Waiting before the next time is computed. If a cancel came in
                // meanwhile, this update is ignored.
                SetStatus(ExecutionStatus.Waiting);

                //Update our scheduling
                newTime = _occurenceCalculator.CalculateNextOccurence(tz, dow, modStart.Hour, modStart.Minute, ts);
                // Recomputed from the same hour and minute. No result ends the schedule with the
                // status left at Waiting.
                if (!newTime.HasValue)
                {
                    return;
                }
                nextOccurence = (long)(newTime.Value.ToUniversalTime() - _timeProvider.UtcNow()).TotalMilliseconds;

                if (nextOccurence < 0)
                {
                    nextOccurence = 0;
                }

                WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);

                log.LogInformation("Scheduled {0} task {1} executed and scheduled to execute next at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);
                // Re-arms the one-shot timer for the next run.
                timer.Change(nextOccurence, -1);
            });
        }, this, nextOccurence, -1);
    }
    /// <summary>
    /// Same flow as the DateTime constructor, but the hour and minute go to the calculator as
    /// given, with no start-time normalisation.
    /// </summary>
    internal TaskManagerHandle(ILogger<ITaskManager> log, ITimeProvider timeProvider, NextOccurenceCalculator occurenceCalculator, string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan ts, TaskType taskType, Action<ITaskManagerHandle> executionFunction)
    {
        _timeProvider = timeProvider;
        _log = log;
        _occurenceCalculator = occurenceCalculator;
        Id = id;
        DaysOfWeek = dow;
        TaskType = taskType;
        ScheduledOn = _timeProvider.UtcNow();
        Status = ExecutionStatus.Waiting;

        var newTime = _occurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);
        if (!newTime.HasValue) return;
        var nextOccurence = (long)(newTime.Value.ToUniversalTime() - _timeProvider.UtcNow()).TotalMilliseconds;

        if (nextOccurence < 0)
            nextOccurence = 0;

        WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);
        log.LogInformation("Scheduled {0} task {1} scheduled to execute at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);
        timer = new Timer((stateInfo) =>
        {
            Task.Factory.StartNew(() =>
            { //Check to see if we had our schedule cancelled before executing the task
                if (Status == ExecutionStatus.Cancelled) return;

                var offset = DateTime.UtcNow - WillExecuteOn;

                if (offset.TotalMilliseconds < 0)
                {
                    log.LogWarning("Time has changed on server, waiting {0}ms to compensate.", offset.TotalMilliseconds * -1);
                    Thread.Sleep((int)offset.TotalMilliseconds * -1);
                }

                SetStatus(ExecutionStatus.Executing);
                try
                {
                    executionFunction((ITaskManagerHandle)this);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error Invoking Timer");
                }


                //if no repeat, maek as completed
                if (ts == TimeSpan.Zero)
                {
                    SetStatus(ExecutionStatus.Executed);
                    log.LogDebug("Scheduled {0} task {1} executed", TaskType, id, WillExecuteOn);
                    return;
                }
                SetStatus(ExecutionStatus.Waiting);

                //Update our scheduling
                newTime = _occurenceCalculator.CalculateNextOccurence(tz, dow, hour, minute, ts);
                if (!newTime.HasValue)
                {
                    return;
                }
                nextOccurence = (long)(newTime.Value.ToUniversalTime() - _timeProvider.UtcNow()).TotalMilliseconds;

                if (nextOccurence < 0)
                {
                    nextOccurence = 0;
                }

                WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);

                log.LogInformation("Scheduled {0} task {1} executed and scheduled to execute next at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);
                timer.Change(nextOccurence, -1);
            });
        }, this, nextOccurence, -1);
    }

    public string Id { get; }
    public DateTime ScheduledOn { get; }
    public DateTime WillExecuteOn { get; private set; }
    public TaskType TaskType { get; }
    public ExecutionStatus Status { get; private set; }
    public DayOfWeekMultiSelection DaysOfWeek { get; }

    /// <summary>
    /// Runs under statusLock, so a cancel and a status change from the running job cannot
    /// interleave. Cancelled stops and disposes the timer and sets isCancelled. After that, calls
    /// with any other status return without changing Status.
    /// </summary>
    public void SetStatus (ExecutionStatus status)
    {
        lock(statusLock)
        {
            if (status == ExecutionStatus.Cancelled)
            {
                Status = status;
                isCancelled = true;
                timer?.Change(-1, -1);
                timer?.Dispose();
            }

            if (isCancelled)
                return;

            Status = status;
        }
    }
}
