/*
 * Holds one biometric device: its name and description, vendor details, enable flag, creation and
 * update times, device and source identifiers, and synchronisation state. It belongs to a
 * partition and to the biometric integrator that supplies it, and both keys are required. Deletion
 * is soft: Deleted is read from DeletedOn and is never stored. The only logic is that derived flag
 * and the attribute checks on Name and Description. The constructor sets nothing, so every field
 * starts at its type default until binding, EF Core or the caller fills it.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class BiometricDevice : IBiometricDevice, IBelongToAPartition, IActor, ISoftDeletable
    {
        #region IActor Properties

        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 1–255 characters and may not contain angle brackets, so "Gate&lt;1&gt;"
        /// fails and "Gate 1" passes.
        /// </summary>
        [DataMember]
        [StringLength(255, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('<', '>')]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }

        /// <summary>
        /// Up to 255 characters and optional, since a null value passes StringLength.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [SupportsModelBinding]
        public string Description { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string? SerialNumber { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// Non-nullable and never assigned in this class, so it stays DateTime.MinValue unless
        /// something sets it.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime? LastUpdated { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// Has no DataMember, so under the data contract it is left out of serialized output and
        /// has to be recomputed from DeletedOn.
        /// </summary>
        [NotMapped]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }

        [DataMember]
        public BiometricDeviceType BiometricDeviceType { get; set; }
        [DataMember]
        public int DeviceId { get; set; }
        [DataMember]
        public string? SourceId { get; set; }
        [DataMember]
        public string? SourceAddr { get; set; }
        [DataMember]
        public string? ServerName { get; set; }
        [DataMember]
        public string LastSyncId { get; set; }
        /// <summary>
        /// Holds the sync outcome alongside LastSyncId and LastSynced; nothing in this class
        /// updates these fields together.
        /// </summary>
        [DataMember]
        public bool SyncFailed { get; set; }
        [DataMember]
        public DateTime? LastSynced { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }
        /// <summary>
        /// Excluded from data-contract output; only PartitionId travels with the device.
        /// </summary>
        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }
        
        #endregion

        #region IIntegratorBiometricDevice Properties

        /// <summary>
        /// Required key of the supplying integrator; its navigation below is likewise excluded from
        /// data-contract output.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("BiometricIntegrator")]
        public int BiometricIntegratorId { get; set; }
        [IgnoreDataMember]
        public virtual BiometricIntegrator BiometricIntegrator { get; set; }

        #endregion

        #region Constructors

        public BiometricDevice() { }

        #endregion
    }
}
