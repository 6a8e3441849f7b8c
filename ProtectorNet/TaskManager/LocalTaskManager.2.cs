/*
 * Keeps scheduled task handles in a concurrent dictionary keyed by id. Every public operation
 * except Start does nothing while IsRunning is false, and only Start and Stop change that flag.
 * Scheduling builds a TaskManagerHandle, which arms its own timer in its constructor, and then
 * stores it. Cancelling removes the handle from the dictionary and sets its status to Cancelled,
 * which stops and disposes that handle's timer. Start also creates an hourly sweep that removes
 * finished or cancelled handles, and Stop cancels every handle before disposing the sweep timer.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.TaskManager
{
	class LocalTaskManager : ITaskManager
	{
		private readonly ILogger<LocalTaskManager> _log;
		private readonly ITimeProvider _timeProvider;
		private readonly NextOccurenceCalculator _occurenceCalculator;
		/// <summary>
		/// Maps a task id to its handle. An entry stays here until a cancel call removes it or the
		/// hourly sweep finds it Executed or Cancelled.
		/// </summary>
		private readonly ConcurrentDictionary<string, ITaskManagerHandle> storage = new ConcurrentDictionary<string, ITaskManagerHandle>();
		public bool IsRunning { get; private set; }

		public LocalTaskManager(ILogger<LocalTaskManager> log, ITimeProvider timeProvider, NextOccurenceCalculator occurenceCalculator)
		{
			_log = log;
			_timeProvider = timeProvider;
			_occurenceCalculator = occurenceCalculator;
		}

		/// <summary>
		/// taskType is read as bit flags and each handle's own type is compared exactly. For
		/// example, Linking | System (value 3) cancels handles of both types, while System (1)
		/// leaves Linking handles stored.
		/// </summary>
		public void CancelAll(TaskType taskType)
		{
			if (!IsRunning)
			{
				_log.LogWarning("CancelAll ignored as TaskManager is not running");
				return;
			}

			foreach (var key in storage.Keys)
			{
				// A handle is read first and removed only when it matches, so a non-matching one
				// stays stored and a Cancel on its id still finds it.
				if (storage.TryGetValue(key, out ITaskManagerHandle handle))
				{
					// The key/value overload of TryRemove removes the entry only if the key still
					// maps to this same handle instance. If another thread already removed or
					// replaced the entry, the handle is not marked here.
					if (((taskType & TaskType.Linking) == TaskType.Linking && handle.TaskType == TaskType.Linking
						|| (taskType & TaskType.System) == TaskType.System && handle.TaskType == TaskType.System)
						&& storage.TryRemove(new KeyValuePair<string, ITaskManagerHandle>(key, handle)))
						((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
				}
			}
		}

		/// <summary>
		/// Cancels only the handles whose status equals the argument at the moment they are read.
		/// For example, passing Waiting skips a handle that is running its work at that instant.
		/// </summary>
		public void CancelAll(ExecutionStatus executionStatus)
		{
			if (!IsRunning)
			{
				_log.LogWarning("CancelAll ignored as TaskManager is not running");
				return;
			}

			foreach (var key in storage.Keys)
			{
				if (storage.TryGetValue(key, out ITaskManagerHandle handle))
				{
					if (executionStatus == handle.Status && storage.TryRemove(new KeyValuePair<string, ITaskManagerHandle>(key, handle)))
						((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
				}
			}
		}

		public void Cancel(ITaskManagerHandle handle)
		{
			if (!IsRunning)
			{
				_log.LogWarning("Cancel ignored as TaskManager is not running");
				return;
			}

			// The status is set only when the removal succeeds, so a handle that is no longer
			// stored keeps its current status.
			if (storage.TryRemove(handle.Id, out var _))
				((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
		}

		public void Cancel(string id)
		{
			if (!IsRunning)
			{
				_log.LogWarning("Cancel ignored as TaskManager is not running");
				return;
			}

			if (storage.TryRemove(id, out var handle))
				((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
		}

		public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
		{
			// A new GUID string is used as the id, so these overloads never collide with an
			// existing id.
			return Schedule(Guid.NewGuid().ToString(), tz, dow, hour, minute, repeatInterval, taskType, execFunction);
		}

		public ITaskManagerHandle Schedule(TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
		{
			return Schedule(Guid.NewGuid().ToString(),tz, dow, startTime, repeatInterval, taskType, execFunction);
		}

		/// <summary>
		/// Returns null while not running. The handle's timer is armed inside its constructor,
		/// before the handle is stored here.
		/// </summary>
		public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, int hour, int minute, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
		{
			if (!IsRunning)
			{
				_log.LogWarning("Schedule ignored as TaskManager is not running");
				return null;
			}
			TaskManagerHandle handle = new TaskManagerHandle(_log, _timeProvider, _occurenceCalculator, id, tz, dow, hour, minute, repeatInterval, taskType, execFunction);

			// GetOrAdd returns the entry that is already stored when the id is taken. In that case
			// the stored handle is kept and an exception is thrown instead of returning the new
			// handle.
			var added_handle = storage.GetOrAdd(handle.Id, handle);
			if (added_handle != handle)
				throw new Exception($"Handle with id {id} not found");

			return handle;
		}

		/// <summary>
		/// Works the same way as the hour/minute overload, except that the handle takes its hour
		/// and minute from startTime.
		/// </summary>
		public ITaskManagerHandle Schedule(string id, TimeZoneInfo tz, DayOfWeekMultiSelection dow, DateTime startTime, TimeSpan repeatInterval, TaskType taskType, Action<ITaskManagerHandle> execFunction)
		{
			if (!IsRunning)
			{
				_log.LogWarning("Schedule ignored as TaskManager is not running");
				return null;
			}
			TaskManagerHandle handle = new TaskManagerHandle(_log, _timeProvider, _occurenceCalculator, id, tz, dow, startTime, repeatInterval, taskType, execFunction);

			var added_handle = storage.GetOrAdd(handle.Id, handle);
			if (added_handle != handle)
				throw new Exception($"Handle with id {id} not found");

			return handle;
		}

		/// <summary>
		/// The returned task is already complete because all the work here is synchronous. A second
		/// call only logs a warning.
		/// </summary>
		public Task Start()
		{
			if (IsRunning)
			{
				_log.LogWarning("Start ignored as TaskManager is already running");
				return Task.FromResult(false);
			}

			_log.LogInformation("Starting Task Manager");
			IsRunning = true;

			// Create a cleanup job
			cleanupTimer = new Timer((state) =>
			{
				// The sweep first runs 60 minutes after Start and then every 60 minutes (3,600,000
				// ms). Marking an Executed handle as Cancelled while removing it also disposes its
				// timer.
				foreach (KeyValuePair<string,ITaskManagerHandle> kp in storage)
				{
					if (kp.Value.Status == ExecutionStatus.Executed || kp.Value.Status == ExecutionStatus.Cancelled)
					{
						if (storage.TryRemove(kp.Key, out var handle))
						{
							((TaskManagerHandle)handle).SetStatus(ExecutionStatus.Cancelled);
						}
					}
				}

			}, null, (long)TimeSpan.FromMinutes(60d).TotalMilliseconds, (long)TimeSpan.FromMinutes(60d).TotalMilliseconds);

			return Task.FromResult(false);
		}

		/// <summary>
		/// The sweep timer is null before Start and after Stop.
		/// </summary>
		System.Threading.Timer cleanupTimer;

		public Task Stop()
		{
			if (!IsRunning)
			{
				_log.LogWarning("Stop ignored as TaskManager is not running");
				return Task.FromResult(false);
			}

			_log.LogInformation("Stopping Task Manager");

			// The cancel has to happen before IsRunning is cleared, because CancelAll returns
			// early when the manager is not running.
			CancelAll(TaskType.Linking | TaskType.System);
			IsRunning = false;
			try
			{
				// Any exception from Dispose is swallowed so that Stop always finishes and clears
				// the field.
				cleanupTimer.Dispose();
			}
			catch { }

			cleanupTimer = null;

			return Task.FromResult(false);
		}
	}
}
