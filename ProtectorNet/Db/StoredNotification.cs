/*
 * Persists one event notification as a row with its UTC and local times, type and value text,
 * optional expiry and acknowledgement flag, and ties it to a required customer and partition. Each
 * kind of subject, such as a door, reader, card or camera, lives in its own dependent entity whose
 * primary key is this row's Id. A notification is linked to a subject by saving that dependent row
 * with the same key. The IProcessableNotification members only read through to the stored columns
 * and are not mapped, so processing code sees the same values for a new notification and for one
 * loaded from the database.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{

    /// <summary>
    /// As a DataContract, both the DataContract serializer and Newtonsoft.Json write only the
    /// members marked DataMember, so the navigations, UtcDate and the unmapped interface members
    /// never appear in serialized output.
    /// </summary>
    [DataContract]
    public class StoredNotification : IProcessableNotification, IBelongToACustomer, IBelongToAPartition, CommonActors.IStoredNotification
    {
        /// <summary>
        /// Every dependent notification table copies this value as its own key. As a long key it is
        /// generated on insert, so a dependent row gets it either through its Notification
        /// navigation in the same save or by copying it after this row is saved.
        /// </summary>
        [DataMember]
        [Key]
        public long Id { get; set; }

        [DataMember]
        [Required]
        public DateTime UtcTime { get; set; }

        /// <summary>
        /// Stored on its own rather than derived from UtcTime, so the two agree only if the writer
        /// sets both; OccuredOnLocal returns it unchanged.
        /// </summary>
        [DataMember]
        [Required]
        public DateTime LocalTime { get; set; }

        /// <summary>
        /// Optional, so code reading it must handle rows with no expiry.
        /// </summary>
        [DataMember]
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Required by the model, yet nothing in this class fills it, so the writer must set it or
        /// the DateTime default is stored.
        /// </summary>
        [DataMember]
        [Required]
        public DateTime StoredOn { get; set; }

        [DataMember]
        [Required]
        public bool RequiresAck { get; set; }

        /// <summary>
        /// Exposed as NotificationType; unlike StateVal it declares no maximum length.
        /// </summary>
        [DataMember]
        [Required]
        public string StateType { get; set; }

        /// <summary>
        /// Exposed as NotificationValue; the 256-character cap is part of the column definition, so
        /// longer values do not fit.
        /// </summary>
        [DataMember]
        [Required]
        [MaxLength(256)]
        public string StateVal { get; set; }

        /// <summary>
        /// Filled by the database: EF Core leaves it out of inserts and updates and reads it back
        /// after saving, and the private setter stops application code from assigning it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime UtcDate { get; private set; }

        [DataMember]
        public Guid? UniqueId { get; set; }


        #region Associations between core entities

        /// <summary>
        /// CustomerId is a non-nullable int, so every notification must reference an existing
        /// customer.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Customer Customer { get; set; }
        [ForeignKey(nameof(Customer))]
        [DataMember]
        [IgnorePanelChange]
        public int CustomerId { get; set; }

        /// <summary>
        /// As with the customer, the non-nullable PartitionId makes the partition required.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual Partition Partition { get; set; }
        [ForeignKey(nameof(Partition))]
        [DataMember]
        [IgnorePanelChange]
        public int PartitionId { get; set; }

        /// <summary>
        /// Each dependent entity below uses this notification's Id as its own key. Each navigation
        /// is null when no row of that kind exists, at most one row of each kind can exist, and
        /// several different kinds may be attached to the same notification.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual ActionPlanNotification ActionPlanNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual DoorNotification DoorNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual ElevatorNotification ElevatorNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual FloorNotification FloorNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual InputNotification InputNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual OutputNotification OutputNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual ReaderNotification ReaderNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual UserNotification UserNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CardNotification CardNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual PanelNotification PanelNotification { get; set; }

        /// <summary>
        /// MessageNotification carries its own text instead of referring to another entity.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual MessageNotification MessageNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraNotificationAssociation CameraNotificationAssociation { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AreaNotification AreaNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AlertNotification AlertNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmPanelNotification AlarmPanelNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmServerNotification AlarmServerNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmPartitionNotification AlarmPartitionNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AlarmZoneNotification AlarmZoneNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraNotification CameraNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraIntegratorNotification CameraIntegratorNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraProfileNotification CameraProfileNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual RecordingStorageNotification RecordingStorageNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CameraMotionNotification CameraMotionNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual IntercomNotification IntercomNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual ApartmentNotification ApartmentNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual AdministratorNotification AdministratorNotification { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public virtual CallNotification CallNotification { get; set; }

        #endregion

        #region interface IProcessableNotification

        /// <summary>
        /// The type of the notification
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public string NotificationType => StateType;

        /// <summary>
        /// The value of the notification
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public string NotificationValue => StateVal;

        /// <summary>
        /// When did the notification occur?
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public DateTime OccuredOnUTC => UtcTime;


        /// <summary>
        /// When did the notification occur (local time for notification related configurations)?
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public DateTime OccuredOnLocal => LocalTime;

        /// <summary>
        /// Notification metadata
        /// </summary>
        [NotMapped]
        [IgnorePanelChange]
        public List<string> Metadata { get; } = new List<string>();

        #endregion
    }
}
