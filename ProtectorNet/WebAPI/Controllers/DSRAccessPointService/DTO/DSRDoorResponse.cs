/*
 * Carries one door as shown to the client. It has the same identity, online, sync, partition and
 * site fields as a listed access point, plus its time zone, holiday group, inside reader and
 * battery status. It also holds the parent router as both an id and a HardwarePanel object, along
 * with door timing values and an event-display flag.
 */
using ProtectorNet.Db;
using System;

namespace ProtectorNet.WebAPI.Controllers.DSRAccessPointService.DTO
{
    public class DSRDoorResponse
    {
        /// <summary>
        /// Unlike the list shape, Id is not nullable here, so every door carries an Id, and it is
        /// zero when unset.
        /// </summary>
        public int Id { get; set; }
        public string SerialNumber { get; set; }
        public string AccessPointId { get; set; }
        public string AccessPointType { get; set; }
        public bool Online { get; set; }
        public bool Confirmed { get; set; }
        public string SyncStatus { get; set; }
        public DateTime LastSeen { get; set; }
        public int PartitionId { get; set; }
        public int SiteId { get; set; }
        public int ParentDSRId { get; set; }
        public string Name { get; set; }
        public int DoorTimeZoneId { get; set; }
        public int HolidayGroupId { get; set; }
        public int InsideReaderId { get; set; }
        public string BatteryStatus { get; set; }
        /// <summary>
        /// Nothing in this class keeps this object in step with ParentDSRId; each is set on its
        /// own.
        /// </summary>
        public HardwarePanel ParentDSR { get; set; }
        public int UnlockTime { get; set; }
        public int AllowHeldOpenTime { get; set; }
        public int REXTimeout { get; set; }
        public int ExtendedUnlockTime { get; set; }
        public bool ShowEvents { get; set; }
    }
}
