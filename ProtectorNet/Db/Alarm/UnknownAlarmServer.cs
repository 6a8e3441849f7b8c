/*
 * Standalone record describing an alarm server by address, public key and version, with an
 * out-of-date flag, an optional ExistingId, and creation and update times.
 */
using System;

namespace ProtectorNet.Db.Alarm
{
    public class UnknownAlarmServer
    {
        public int Id { get; set; }
        public string IpAddress { get; set; }
        public string PublicKey { get; set; }
        public string Version { get; set; }
        public bool OutOfDate { get; set; }
        public int? ExistingId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
