/*
 * One DSR access point's status as IDSRAccessPointLink.GetLockStatus reads it from the access
 * point's attributes: online and synchronized, lock and door state, battery and tamper.
 */
namespace ProtectorNet.Locksets.SolriRex.Common.DTO
{
    public class AssaLockStatus
    {
        public bool IsOnline { get; set; }
        public string LockState { get; set; }
        public string DoorState { get; set; }
        public string BatteryStatus { get; set; }
        public string BatteryLevel { get; set; }
        public string Tampered { get; set; }
        public string SyncStatus { get; set; }
    }
}
