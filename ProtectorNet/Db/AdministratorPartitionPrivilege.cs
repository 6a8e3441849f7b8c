/*
 * Links one administrator to one partition through two required keys and carries a free-text
 * Permission value. Only the two ids are data-contract members, so serialised copies leave out
 * both the Permission text and the navigation objects.
 */
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AdministratorPartitionPrivilege
    {
        public virtual Partition Partition { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }
        public virtual Administrator Administrator { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Administrator")]
        [ForeignKey("Administrator")]
        [DataMember]
        public int AdministratorId { get; set; }
        public string Permission { get; set; }
    }
}
