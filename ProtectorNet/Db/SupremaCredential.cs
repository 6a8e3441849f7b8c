/*
 * Holds one credential record of a SupremaCredentialType. Each record is tied to a required
 * BiometricIntegrator and a BioStar user id, and optionally to a local User and Card, with
 * creation and update times.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    public class SupremaCredential
    {
        public int Id { get; set; }
        public SupremaCredentialType CredentialType { get; set; }
        public string BioStarUserId { get; set; }
        public string? BioStarCardId { get; set; } = null;
        [ForeignKey(nameof(BiometricIntegrator))]
        public int BiometricIntegratorId { get; set; }
        [DataMember]
        public virtual BiometricIntegrator BiometricIntegrator { get; set; }
        [ForeignKey(nameof(User))]
        public int? userId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual User User { get; set; }
        [ForeignKey(nameof(Card))]
        public int? CardId { get; set; }
        [IgnoreDataMember, JsonIgnore]
        public virtual Card Card { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool IsProfilePhoto { get; set; } = false;
        public DateTime? UpdatedOn { get; set; }
    }
}
