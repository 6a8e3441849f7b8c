/*
 * A door built from a lock-integration device, keeping the vendor ids and raw payload plus an
 * optional master credential card. The device constructor copies the device fields and places the
 * door under the given gateway, and both constructors call SetDefaults.
 */
using ProtectorNet.ModelBinder;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class LocksetIntegrationDoor : Door
    {
        [DataMember]
        public int IntegrationConfigId { get; set; }

        /// <summary>
        /// Carries no DataMember, so the DataContract serializer leaves it out.
        /// </summary>
        [ForeignKey(nameof(IntegrationConfigId))]
        public virtual LocksetIntegrationConfig? IntegrationConfig { get; set; }

        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string? ExternalDeviceId { get; set; }

        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string? ExternalKey { get; set; }

        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string? ParentExternalDeviceId { get; set; }

        [DataMember]
        public string? IntegrationDataJson { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int? MasterCredentialId { get; set; }

        [ForeignKey(nameof(MasterCredentialId))]
        public virtual Card? MasterCredential { get; set; }

        public LocksetIntegrationDoor() : base()
        {
            SetDefaults();
        }

        public LocksetIntegrationDoor(LocksetIntegrationDevice devRecord, Customer customer, LocksetIntegrationGateway gateway)
        {
            Customer = customer;
            ParentPanel = gateway;
            IntegrationConfigId = devRecord.IntegrationConfigId;
            ExternalDeviceId = devRecord.ExternalEntityId;
            ExternalKey = devRecord.ExternalKey;
            ParentExternalDeviceId = devRecord.ParentExternalEntityId;
            // Falls back from DisplayName to ExternalKey to ExternalEntityId; for example, a blank
            // DisplayName with a null ExternalKey gives the ExternalEntityId.
            Name = string.IsNullOrWhiteSpace(devRecord.DisplayName) ? devRecord.ExternalKey ?? devRecord.ExternalEntityId : devRecord.DisplayName;
            Description = "Lockset Integration Door";
            SetDefaults();
            // Assigned after SetDefaults, so the door keeps the device payload whatever
            // SetDefaults sets.
            IntegrationDataJson = devRecord.PayloadJson;
        }
    }
}
