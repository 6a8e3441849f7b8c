/*
 * Declares the contract for starting, stopping, scheduling and cancelling tasks, and the read-only
 * view of a scheduled task that Schedule returns. Overloads without an id get a generated one.
 */
using ProtectorNet.CommonActors;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.TaskManager
{
	/// <summary>
	/// The values are separate bits, so CancelAll can take both types combined (value 3).
	/// </summary>
	public enum TaskType : byte
	{
		System = 1,
		Linking = 2,
	}
	public interface ITaskManager
	{
        Task Start();
		Task Stop();
		/// <summary>
		/// In TaskManagerHandle, a repeatInterval of TimeSpan.Zero runs the task once and then
		/// marks it Executed.
		/// </summary>
		ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
		ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);
        ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction);

        void Cancel(string id);
		void Cancel(ITaskManagerHandle handle);
		void CancelAll(TaskType taskType);
		void CancelAll(ExecutionStatus executionStatus);
    }

	/// <summary>
	/// ScheduledOn and WillExecuteOn are set from UTC time by the handle.
	/// </summary>
	public interface ITaskManagerHandle
	{
		DateTime ScheduledOn { get; }

		DateTime WillExecuteOn { get; }

		string Id { get; }

		TaskType TaskType { get; }

		ExecutionStatus Status { get;}

		DayOfWeekMultiSelection DaysOfWeek { get; }
	}
}
