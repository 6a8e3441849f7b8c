/*
 * Tracks one panel's table-update state, when it last changed and whether it may start or send an
 * update. The Set methods and Cancel move the state and stamp LastUpdate from the time provider,
 * and each returns an already completed task. A panel left in any state for more than 900 seconds
 * counts as expired, which makes CanUpdate and CanSend true again. State, Priority and LastUpdate
 * are read and written under one shared lock.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    internal class PanelUpdateContext : IPanelUpdateContext
    {
        private readonly ILogger<PanelUpdateContext> _log;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// 900 seconds is 15 minutes after the last state change.
        /// </summary>
        const int SecondsBeforeStateStale = 900; //seconds

        private PanelUpdateState state;
        private PanelUpdatePriority priority;
        private DateTime lastUpdate;
        private readonly object _safetyLock = new object();

        public PanelUpdateContext(ILogger<PanelUpdateContext> log, ITimeProvider timeProvider, string macAddress, int panelId, bool firmwareOutOfDate)
        {
            _log = log;
            _timeProvider = timeProvider;

            MacAddress = macAddress;
            PanelId = panelId;
            // LastUpdate is not set here, so it stays at DateTime.MinValue and UpdateTimeExpired
            // is true until the first state change.
            FirmwareUpToDate = !firmwareOutOfDate;
            State = PanelUpdateState.Idle;
        }



        public string MacAddress { get; }

        public int PanelId { get; set; }

        public bool FirmwareUpToDate { get; set; }

        public bool ForceSend { get; set; }

        /// <summary>
        /// An update may begin only from Idle, or from any state whose last change is more than 900
        /// seconds old.
        /// </summary>
        public bool CanUpdate { get => State == PanelUpdateState.Idle || UpdateTimeExpired; }

        /// <summary>
        /// Sending is also allowed while tables are being processed, but not while they are being
        /// generated or sent, unless the state has expired.
        /// </summary>
        public bool CanSend { get => (State == PanelUpdateState.Idle || State == PanelUpdateState.ProcessingTables) || UpdateTimeExpired; }

        public PanelUpdateState State
        {
            get
            {
                lock (_safetyLock)
                {
                    return state;
                }
            }
            private set
            {
                lock (_safetyLock)
                {
                    state = value;
                }
            }
        }

        public PanelUpdatePriority Priority
        {
            get
            {
                lock (_safetyLock)
                {
                    return priority;
                }
            }
            private set
            {
                lock (_safetyLock)
                {
                    priority = value;
                }
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                lock (_safetyLock)
                {
                    return lastUpdate;
                }
            }
            private set
            {
                lock (_safetyLock)
                {
                    lastUpdate = value;
                }
            }
        }

        /// <summary>
        /// Compares now with LastUpdate converted to UTC. For example, a state set 901 seconds ago
        /// counts as expired, and one set 900 seconds ago does not.
        /// </summary>
        public bool UpdateTimeExpired => (_timeProvider.UtcNow() - LastUpdate.ToUniversalTime()).TotalSeconds > SecondsBeforeStateStale;



        public Task SetSending()
        {
            _log.LogDebug("Setting Panel {0} to Sending Mode", MacAddress);
            State = PanelUpdateState.SendingTables;
            LastUpdate = _timeProvider.UtcNow();
            return Task.CompletedTask;
        }

        public Task SetComplete()
        {
            _log.LogDebug("Setting Panel {0} to Complete Mode", MacAddress);
            State = PanelUpdateState.Idle;
            LastUpdate = _timeProvider.UtcNow();
            return Task.CompletedTask;
        }

        public Task SetGenerating()
        {
            _log.LogDebug("Setting Panel {0} to Generating Mode", MacAddress);
            State = PanelUpdateState.GeneratingTables;
            LastUpdate = _timeProvider.UtcNow();
            return Task.CompletedTask;
        }

        public Task SetProcessing()
        {
            _log.LogDebug("Setting Panel {0} to Processing Mode", MacAddress);
            State = PanelUpdateState.ProcessingTables;
            LastUpdate = _timeProvider.UtcNow();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the panel to Idle and restarts the 900-second timer, the same end state as
        /// SetComplete.
        /// </summary>
        public Task Cancel()
        {
            _log.LogDebug("Setting Panel {0} to Cancel Mode", MacAddress);
            state = PanelUpdateState.Idle;
            LastUpdate = _timeProvider.UtcNow();
            return Task.CompletedTask;
        }
    }
}
