/*
 * Public contract of the scheduler, plus a read-only view of each scheduled job. Callers get
 * handles back and observe them, while state changes go through the manager.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.TaskManager
{
    public interface ITaskManager
    {
        Task Start();
        Task Stop();

        /// <summary>
        /// The overloads without an id generate a fresh Guid as the id. Supply an id starting with
        /// a tenant's Guid to have the job cancelled when that tenant is removed.
        /// </summary>
        ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);

        ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);

        void Cancel(string id);
        void Cancel(ITaskManagerHandle handle);
        void CancelAll(TaskType taskType);
        void CancelAll(ExecutionStatus executionStatus);

        List<KeyValuePair<string, ITaskManagerHandle>> GetTasks(string keyword);
    }

    public interface ITaskManagerHandle
    {
        DateTime ScheduledOn { get; }
        /// <summary>
        /// UTC time of the next run, updated after each run of a repeating job.
        /// </summary>
        DateTime WillExecuteOn { get; }
        string Id { get; }
        TaskType TaskType { get; }
        ExecutionStatus Status { get; }
        DayOfWeekMultiSelection DaysOfWeek { get; }
    }
}
