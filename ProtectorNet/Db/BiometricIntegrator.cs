/*
 * Describes a source of biometric devices: its name, integrator type, time zone, connection
 * address, login details, flags and USB agent address. It belongs to a partition and owns devices,
 * readers and credentials. The type is written to JSON by name rather than number. Through the
 * IBiometricIntegrator interface it exposes its devices as IBiometricDevice values, taken from a
 * fresh copy of Devices. Every constructor creates an empty Devices list. The two named overloads
 * differ in whether the partition is set by navigation or by key.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    [Serializable]
    public class BiometricIntegrator : IBiometricIntegrator, IBelongToAPartition, IActor, ISoftDeletable
    {
        #region IActor Properties

        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 2–255 characters, so a single letter fails; the blocked set includes the
        /// comma.
        /// </summary>
        [DataMember]
        [StringLength(255, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Name { get; set; }

        /// <summary>
        /// EnumDataType rejects integers that match no defined member, and StringEnumConverter
        /// writes the member name instead of its number in JSON.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(BiometricIntegratorType))]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BiometricIntegratorType IntegratorType { get; set; }

        /// <summary>
        /// Only presence is checked here; the format of the time zone text is not validated.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        /// <summary>
        /// Has no DataMember, so unlike the other fields the deletion time is not part of
        /// data-contract output; Deleted below only reflects whether it is set.
        /// </summary>
        public DateTime? DeletedOn { get; set; }
        [NotMapped]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }
        #endregion

        #region IIntegratorBiometricDevice Properties

        /// <summary>
        /// Copies Devices with ToList on each access, so callers get a snapshot; if Devices has
        /// been set to null, ToList throws ArgumentNullException.
        /// </summary>
        IEnumerable<IBiometricDevice> IBiometricIntegrator.AssociatedDevices => Devices.ToList();

        #endregion

        #region BiometricIntegrator Properties

        [DataMember]
        [SupportsModelBinding]
        public string Address { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public string Username { get; set; }
        /// <summary>
        /// Serialized with the data contract but, unlike the neighbouring fields, not marked for
        /// model binding.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
        /// <summary>
        /// DefaultValue only describes the default and assigns nothing; the int field is 0 anyway
        /// until set.
        /// </summary>
        [DefaultValue(0)]
        [SupportsModelBinding]
        [DataMember]
        public int IntegratorFlags { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public string? UsbAgentAddress { get; set; }
        /// <summary>
        /// Readers and Devices carry no DataMember, so they are left out of data-contract output;
        /// no constructor initialises Readers, so it starts null.
        /// </summary>
        public virtual ICollection<Reader> Readers { get; set; }
        public virtual ICollection<BiometricDevice> Devices { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<SupremaCredential> SupremaCredentials { get; set; }
        #endregion

        #region IInterconnected Properties
       
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initialises only Devices; Readers and SupremaCredentials stay null.
        /// </summary>
        public BiometricIntegrator() {
            Devices = new List<BiometricDevice>();
        }

        /// <summary>
        /// PartitionId stays 0 here; EF Core takes the key from the Partition navigation when the
        /// entity is tracked and saved.
        /// </summary>
        public BiometricIntegrator(string name, BiometricIntegratorType integratorType, Partition partition)
        {
            // Set default configuration and apply provided values
            Devices = new List<BiometricDevice>();
            Name = name;
            IntegratorType = integratorType;
            this.Partition = partition;
        }
        /// <summary>
        /// Sets only the key, so the Partition navigation is null until EF Core loads it.
        /// </summary>
        public BiometricIntegrator(string name, BiometricIntegratorType integratorType, int partitionId)
        {
            // Set default configuration and apply provided values
            Devices = new List<BiometricDevice>();
            Name = name;
            IntegratorType = integratorType;
            PartitionId = partitionId;
        }

        #endregion
    }

}
