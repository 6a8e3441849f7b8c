/*
 * Holds the mutable progress of one configuration job and its devices. Nothing here updates the
 * counters, so the code that processes devices must raise Succeeded or Failed for Percent to move.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Biometrics.Abstract
{
    public class JobState
    {
        public Guid JobId { get; set; } = Guid.NewGuid();
        public int IntegationId { get; set; }

        public ConfigurationJobState Status { get; set; } = ConfigurationJobState.InProgress;
        public int Total { get; set; }
        public int Succeeded { get; set; }
        public int Failed { get; set; }
        /// <summary>
        /// Failures count as progress, and a zero Total gives 0. Example: Total 3, Succeeded 1 and
        /// Failed 1 give 2/3*100 = 66.67, floored to 66.
        /// </summary>
        public int Percent => Total == 0 ? 0 : (int)((long)(Succeeded + Failed) * 100 / Total);

        public List<DeviceState> Devices { get; set; } = new();
        public bool CancelRequested { get; set; }
        public DateTime StartedAtUtc { get; set; }
    }

    public class DeviceState
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }

        public DeviceJobState Status { get; set; } = DeviceJobState.Pending;

        public string Error { get; set; }
        public int Order { get; set; }

        public DateTime? StartedOn { get; set; }
        public DateTime? EndedOn { get; set; }
    }
}
