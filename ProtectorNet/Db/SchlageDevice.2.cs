/*
 * Holds one lock device record for an Engage site and is soft-deleted through DeletedOn.
 * SchlageLock's constructor copies this record's name, references, serial numbers, gateway fields
 * and LinkId into a new lock. It leaves Timestamp, DoorTimeZoneId and HolidayGroupId behind.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Models;
using ProtectorNet.PanelChangeTracker;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class SchlageDevice : ISoftDeletable
    {
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// Id has no DataMember, so it is left out when the device is data-contract serialized.
        /// </summary>
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DeviceReference { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string SerialNumberShort { get; set; }

        [DataMember]
        public string SerialNumberLong { get; set; }

        [DataMember]
        public string SiteReference { get; set; }

        [DataMember]
        public string GatewaySerialNumber { get; set; }

        [DataMember]
        public string GatewayName { get; set; }

        /// <summary>
        /// Kept as a raw string; nothing here parses it as a date.
        /// </summary>
        [DataMember]
        public string Timestamp { get; set; }

        [DataMember]
        public string LinkId { get; set; }

        [DataMember]
        public int DoorTimeZoneId { get; set; }

        [DataMember]
        public int HolidayGroupId { get; set; }
    }
}
