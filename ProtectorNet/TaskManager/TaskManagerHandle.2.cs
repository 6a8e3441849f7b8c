/*
 * Represents one scheduled task that owns a one-shot timer. When the timer fires, the work runs on
 * a thread-pool task, and for repeating tasks the timer is re-armed. Each constructor asks
 * NextOccurenceCalculator for the first run time and turns it into a millisecond delay that cannot
 * go below zero. If no occurrence comes back, no timer is created and the handle stays Waiting. A
 * run moves Waiting to Executing and then back to Waiting, or to Executed when the repeat interval
 * is zero. SetStatus holds a lock and makes Cancelled final.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.TaskManager
{
	public enum ExecutionStatus : byte
	{
		Waiting = 0,
		Executing = 1,
		Executed = 2,
		/// <summary>
		/// Cancelled is treated as a final state by SetStatus.
		/// </summary>
		Cancelled = 99
	}

	public class TaskManagerHandle : ITaskManagerHandle
	{
		private readonly ILogger<ITaskManager> _log;
		private readonly NextOccurenceCalculator _occurenceCalculator;
		private readonly ITimeProvider _timeProvider;
		/// <summary>
		/// The timer stays null when no first occurrence exists. It is always armed with an
		/// infinite period, so each firing has to re-arm it with Change.
		/// </summary>
		readonly Timer timer;

		/// <summary>
		/// Once this is set, every later SetStatus call other than Cancelled is ignored.
		/// </summary>
		private bool isCancelled = false;
		private object statusLock = new object();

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

			// make sure we modify the start time in local time
			if (startTime.Kind == DateTimeKind.Unspecified)
				startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);

			// Only the hour and minute of startTime are used later. For example, 14:30:15 UTC on a
			// machine running at UTC+2 becomes 16:30:15, so hour 16 and minute 30 are passed to
			// the calculator for tz.
			startTime = TimeZoneInfo.ConvertTime(startTime, TimeZoneInfo.Local);

			var local_now = TimeZoneInfo.ConvertTime(_timeProvider.Now(), TimeZoneInfo.Local, tz);
			var cur_date = local_now.Date;
			cur_date = cur_date.AddHours(startTime.Hour);
			cur_date = cur_date.AddMinutes(startTime.Minute);

			// Both the date and the seconds of modStart are dropped, because only its Hour and
			// Minute reach the calculator.
			var modStart = cur_date.AddSeconds(startTime.Second);

			// Calculate the initial start date
			DateTime? newTime = _occurenceCalculator.CalculateNextOccurence(tz, dow, modStart.Hour, modStart.Minute, ts);

			if (newTime == null)
			{
				// The handle is left without a timer, so it never runs and WillExecuteOn keeps its
				// default value.
				return;
			}

			// For example, an occurrence five minutes ahead gives a delay of 300000 ms. An
			// occurrence that is already past is clamped to 0 below, so the timer fires at once.
			long nextOccurence = (long)(newTime.Value - _timeProvider.UtcNow()).TotalMilliseconds;

			if (nextOccurence < 0)
			{
				nextOccurence = 0;
			}

			WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);

			_log.LogInformation("Scheduled {0} task {1} scheduled to execute at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);

			// The timer callback only queues the work on a task, so the timer thread is not held
			// while the work runs. The state argument is never read.
			timer = new Timer(stateInfo =>
			{
				Task.Factory.StartNew(() =>
				{
					// check if task was cancelled, if it was return immediately
					if (Status == ExecutionStatus.Cancelled)
						return;

					// check for a time change, if so sleep for the amount of time to compensate
					TimeSpan difference = DateTime.UtcNow - WillExecuteOn;
					// A negative difference means the clock reads earlier than the planned run
					// time. For example, if it is 1500 ms early, the task sleeps 1500 ms before
					// running.
					if (difference.TotalMilliseconds < 0)
					{
						log.LogWarning("Time has changed on server, waiting {0}ms to compensate.", difference.TotalMilliseconds * -1);
						Thread.Sleep(((int)difference.TotalMilliseconds * -1));
					}

					// If the handle was cancelled after the first check, this call has no effect.
					SetStatus(ExecutionStatus.Executing);

					try
					{
						// An exception from the work is logged, and the task is still rescheduled
						// afterwards.
						executionFunction(this);
					}
					catch(Exception e)
					{
						_log.LogError(e, "Error invoking timer");
					}

					// A zero repeat interval marks a one-time task, which the manager's hourly
					// sweep later removes.
					if (ts == TimeSpan.Zero)
					{
						SetStatus(ExecutionStatus.Executed);
						_log.LogDebug("Scheduled {0} task {1} executed", TaskType, id, WillExecuteOn.ToLocalTime());
						return;
					}
					else
						SetStatus(ExecutionStatus.Waiting);

					// The next run is recomputed from the same hour and minute, not from the
					// previous run time.
					newTime = _occurenceCalculator.CalculateNextOccurence(tz, dow, modStart.Hour, modStart.Minute, ts);

					if (newTime == null)
						return;

					nextOccurence = (long)(newTime.Value.ToUniversalTime() - _timeProvider.UtcNow()).TotalMilliseconds;
					if (nextOccurence < 0)
						nextOccurence = 0;

					WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);
					log.LogInformation("Scheduled {0} task {1} executed and scheduled to execute next at {2} or {3}ms", TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);
					// Re-arms the timer as a one-shot for the new delay.
					timer.Change(nextOccurence, Timeout.Infinite);

				});
			}, this, nextOccurence, Timeout.Infinite);
		}

		/// <summary>
		/// The hour and minute are given directly in tz, so this constructor does no conversion
		/// from a start time.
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

			// Calculate the initial start date
			DateTime? newTime = _occurenceCalculator.CalculateNextOccurence(tz,dow, hour, minute, ts);

			if (newTime == null)
			{
				return;
			}

			// The same delay rule applies: the time until the occurrence in milliseconds, clamped
			// to 0 if it is already past.
			long nextOccurence = (long)(newTime.Value.ToUniversalTime() - _timeProvider.UtcNow()).TotalMilliseconds;

			if (nextOccurence < 0)
			{
				nextOccurence = 0;
			}

			WillExecuteOn = _timeProvider.UtcNow().AddMilliseconds(nextOccurence);

			_log.LogInformation("Scheduled {0} task {1} scheduled to execute at {2} or {3}ms",TaskType, id, WillExecuteOn.ToLocalTime(), nextOccurence);

			timer = new Timer(stateInfo =>
			{
				Task.Factory.StartNew(() =>
				{
					// check if task was cancelled, if it was return immediately
					if (Status == ExecutionStatus.Cancelled)
						return;

					// check for a time change, if so sleep for the amount of time to compensate
					var difference = DateTime.UtcNow - WillExecuteOn;
					if (difference.TotalMilliseconds < 0)
					{
						log.LogWarning("Time has changed on server, waiting {0}ms to compensate.", difference.TotalMilliseconds * -1);
						Thread.Sleep(((int)difference.TotalMilliseconds * -1));
					}

					SetStatus(ExecutionStatus.Executing);
					try
					{
						executionFunction(this);
					}
					catch(Exception e)
					{
						_log.LogError(e,"Error Invoking Timer");
					}

					// A zero repeat interval ends the task after this run; any other value re-arms
					// the timer below.
					if (ts == TimeSpan.Zero)
					{
						SetStatus(ExecutionStatus.Executed);
						_log.LogDebug("Scheduled {0} task {1} executed", TaskType, id, WillExecuteOn);
						return;
					}
					else
						SetStatus(ExecutionStatus.Waiting);

					newTime = _occurenceCalculator.CalculateNextOccurence(tz,dow, hour, minute, ts);
					if (newTime == null)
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
					timer.Change(nextOccurence, Timeout.Infinite);

				});
			}, this, nextOccurence, Timeout.Infinite);
		}

		public string Id { get; }

		public DateTime ScheduledOn { get; }

		/// <summary>
		/// Holds a UTC time that is updated each time the timer is re-armed.
		/// </summary>
		public DateTime WillExecuteOn { get; private set; }

		public TaskType TaskType { get; }

		public ExecutionStatus Status { get; private set; }

		public DayOfWeekMultiSelection DaysOfWeek { get; }

		/// <summary>
		/// Under the lock, Cancelled is always applied, and it stops and disposes the timer. After
		/// that, other statuses are dropped. For example, if the handle is cancelled while its work
		/// is running, the Waiting or Executed status set afterwards is ignored.
		/// </summary>
		public void SetStatus(ExecutionStatus status)
		{
			lock (statusLock)
			{
				if (status == ExecutionStatus.Cancelled)
				{
					Status = status;
					isCancelled = true;
					// The timer is null-checked because it is never created when no first
					// occurrence exists.
					timer?.Change(-1, -1);
					timer?.Dispose();
				}

				if (isCancelled)
					return;
				Status = status;
			}
		}
	}
}
