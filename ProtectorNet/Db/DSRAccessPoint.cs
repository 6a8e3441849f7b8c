/*
 * Extends Door with the status an access point reports: identity, connectivity, firmware, tamper
 * state, battery and power, lock and door state, network settings and reload details. It also
 * holds a required link to its parent hardware panel. Almost every status value is free text, so
 * the model imposes no format or range on it. Only Online, ShowEvents and Confirmed are booleans
 * marked with SupportsModelBinding. The panel navigation is kept out of serialized output, so only
 * its id travels, and AccessPointAttributes is a separate name/value pair.
 */
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ISoftDeletable = ProtectorNet.CommonActors.ISoftDeletable;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DSRAccessPoint : Door, ISoftDeletable
    {
        [DataMember]
        public string SerialNumber { get ; set ; }
        [DataMember]
        public string AccessPointType { get; set; }    
        [DataMember]
        public string AccesPointId { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public bool Online { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool ShowEvents { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public bool Confirmed { get; set; }

        [DataMember]
        public string SyncStatus { get; set; }

        /// <summary>
        /// LastSeen is non-nullable, so it always holds a value, while TimeOfLastCommunicationError
        /// stays null when no error time is recorded. Both display only the date, dropping the time
        /// of day.
        /// </summary>
        [DataMember]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime LastSeen { get; set; }

        [DataMember]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime? TimeOfLastCommunicationError { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string FirmwareVersionInProgress { get; set; }

        [DataMember]
        public bool IsFirmwareTampered { get; set; }

        /// <summary>
        /// Free text kept apart from the IsFirmwareTampered flag, and nothing in the model ties the
        /// two together.
        /// </summary>
        [DataMember]
        public string Tampered { get; set; }

        [DataMember]
        public string BatteryLevel { get; set; }

        [DataMember]
        public string BatteryStatus { get; set; }

        [DataMember]
        public string DcVoltage { get; set; }

        [DataMember]
        public string AccessPointDescription { get; set; }

        [DataMember]
        public string LockState { get; set; }

        [DataMember]
        public string DoorState { get; set; }

        [DataMember]
        public string RadioFirmwareVersion { get; set; }

        [DataMember]
        public string NetworkSSID { get; set; }

        [DataMember]
        public string NetWorkSecurityType { get; set; }

        [DataMember]
        public string ReloadReason { get; set; }

        [DataMember]
        public string ReloadTime { get; set; }

        [DataMember]
        public int ExtendedUnlockTime { get; set; }

        /// <summary>
        /// DSR ID
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HardwarePanel ParentDSR { get; set; }

        /// <summary>
        /// Hardware Panel associated to this door, required to work with doors.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("HardwarePanel")]
        [ForeignKey("HardwarePanel")]
        public virtual int ParentDSRID { get; set; }

    }

    /// <summary>
    /// Pairs an AccessPointAttribute with a text value. The class has no DataContract, so
    /// serializers use the lowercase property names as they stand.
    /// </summary>
    public  class AccessPointAttributes
    {
        public AccessPointAttribute name { get; set; }

        public string  value { get; set; }
    }
}
