/*
 * A lock-integration gateway stored as a hardware panel, keeping the integration config it came
 * from, the vendor ids and the raw payload. The doors under it are LocksetIntegrationDoors.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    [DataContract]
    public class LocksetIntegrationGateway : HardwarePanel
    {
        [DataMember]
        public int? IntegrationConfigId { get; set; }

        [ForeignKey(nameof(IntegrationConfigId))]
        public virtual LocksetIntegrationConfig? IntegrationConfig { get; set; }

        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string? ExternalDeviceId { get; set; }

        [DataMember]
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string? ExternalKey { get; set; }

        [DataMember]
        public string? IntegrationDataJson { get; set; }

        // The panel defaults as the other panel kinds take them (DHCP: a static address needs an IP the gateway has not).
        public LocksetIntegrationGateway()
        {
            SetDefaults();
        }

        public override void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
    }
}
