/*
 * One rule of a customer's LDAP credential sync: which directory attributes hold the card number,
 * site code and PIN, the credential method and type to create, and a fixed site code when none is
 * read. Cards made by the rule point back at it through Card.LDAPField.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("LDAPCredentialConfigurationItems")]
    public class LDAPCredentialConfigurationItem : IBelongToACustomer
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public LDAPCredentialMethod CredentialMethod { get; set; }

        [DataMember]
        public LDAPCredentialType CredentialType { get; set; }

        [DataMember]
        public int? FixedSiteCode { get; set; }

        [DataMember]
        public string SiteCodeField { get; set; }

        [DataMember]
        public string CardField { get; set; }

        [DataMember]
        public string PinField { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer Customer { get; set; }

        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [InverseProperty(nameof(Card.LDAPField))]
        public virtual ICollection<Card> AssociatedCards { get; set; }
    }
}
