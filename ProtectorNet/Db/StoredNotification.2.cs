/*
 * Persists a notification as one row with its UTC and local times, an optional expiry, the time it
 * was stored, an acknowledgement flag and a state given as a type and value pair. Each row belongs
 * to a customer and a partition through foreign keys, and optional navigations reach kind-specific
 * detail rows such as door, elevator, camera or alarm zone notifications. The notification
 * interfaces are met by read-only, unmapped properties that forward to stored columns, so UniqueId
 * is the key, NotificationType is StateType and NotificationValue is StateVal.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.NCE;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// IsReference makes the DataContract serializer write shared or cyclic references once instead
    /// of repeating them.
    /// </summary>
    [DataContract(IsReference = true)]
    public class StoredNotification: IProcessableNotification, IBelongToACustomer, IBelongToAPartition, IStoredNotification
    {
        /// <summary>
        /// With EmitDefaultValue false, an unsaved row whose Id is still 0 is written without an
        /// Id.
        /// </summary>
        [DataMember(Order = 0, EmitDefaultValue = false, IsRequired = false)]
        [Key]
        public long Id { get; set; }

        [DataMember(Order = 1, EmitDefaultValue = false, IsRequired = true)]
        [Required]
        public DateTime UtcTime { get; set; }

        /// <summary>
        /// Stored as given; nothing here derives it from UtcTime, so the two times can disagree if
        /// the caller sets them apart.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false, IsRequired = true)]
        [Required]
        public DateTime LocalTime { get; set; }

        /// <summary>
        /// Optional; when null it is left out of the serialized data.
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false, IsRequired = false)]
        public DateTime? ExpiresOn { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false, IsRequired = true)]
        [Required]
        public DateTime StoredOn { get; set; }

        /// <summary>
        /// EmitDefaultValue false drops a false value from output, and IsRequired false lets
        /// readers accept its absence as false.
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false, IsRequired = false)]
        [Required]
        public bool RequiresAck { get; set; }

        /// <summary>
        /// Required, with no length limit, unlike StateVal.
        /// </summary>
        [DataMember(Order = 6, EmitDefaultValue = false, IsRequired = true)]
        [Required]
        public string StateType { get; set; }

        /// <summary>
        /// Limited to 96 characters; a 97-character value fails validation.
        /// </summary>
        [DataMember(Order = 7, EmitDefaultValue = false, IsRequired = true)]
        [Required]
        [MaxLength(96)]
        public string StateVal { get; set; }

        /// <summary>
        /// Computed by the database and read back by the mapper; the private setter stops
        /// application code from assigning it, and with no DataMember it is not serialized.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime UtcDate { get; private set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Linked to the Customer navigation by ForeignKey; serialization carries only this id.
        /// </summary>
        [ForeignKey("Customer")]
        [DataMember(IsRequired = true, EmitDefaultValue = false, Order = 8)]
        [IgnorePanelChange]
        public int CustomerId { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Linked to the Partition navigation by ForeignKey; serialization carries only this id.
        /// </summary>
        [ForeignKey("Partition")]
        [DataMember(IsRequired = true, EmitDefaultValue = false, Order = 9)]
        [IgnorePanelChange]
        public int PartitionId { get; set; }

        /// <summary>
        /// Each kind-specific navigation below is hidden from both serializers, so detail rows
        /// travel only through the data layer.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual ActionPlanNotification ActionPlanNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual DoorNotification DoorNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual ElevatorNotification ElevatorNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual FloorNotification FloorNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual InputNotification InputNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual OutputNotification OutputNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual ReaderNotification ReaderNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual UserNotification UserNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual CardNotification CardNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual PanelNotification PanelNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual MessageNotification MessageNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraNotificationAssociation CameraNotificationAssociation { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual AreaNotification AreaNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual AlertNotification AlertNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmPanelNotification AlarmPanelNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmPartitionNotification AlarmPartitionNotification { get; set; }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmZoneNotification AlarmZoneNotification { get; set; }

        /// <summary>
        /// Provides a unique string for the notification.
        /// For the stored version this should be a non-temporal key value.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public string UniqueId { get => Id.ToString(); }

        /// <summary>
        /// Forwards to StateType; NotMapped keeps it from becoming a second column.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public string NotificationType { get => StateType; }

        /// <summary>
        /// Forwards to StateVal, so it is also limited to 96 characters.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public string NotificationValue { get => StateVal; }

        /// <summary>
        /// Forwards to UtcTime.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public DateTime OccuredOnUTC { get => UtcTime; }

        /// <summary>
        /// Forwards to LocalTime.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public DateTime OccuredOnLocal { get => LocalTime; }

        /// <summary>
        /// Starts empty on each instance and is neither mapped nor serialized, so entries added to
        /// it exist only in memory and are gone when the row is reloaded.
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public List<string> Metadata { get; } = new();
    }
}
