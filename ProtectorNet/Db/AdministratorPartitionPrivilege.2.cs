/*
 * Links one administrator to one partition with a permission text. Both foreign keys are required
 * and are data-contract members, while the navigations stay out of the contract.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AdministratorPartitionPrivilege
    {
        public virtual Partition Partition { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        public virtual Administrator Administrator { get; set; }
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Administrator")]
        [ForeignKey("Administrator")]
        [DataMember]
        public int AdministratorId { get; set; }

        /// <summary>
        /// Free text with no length or content validation; lacking DataMember, it is left out of
        /// data-contract serialization.
        /// </summary>
        public string Permission { get; set; }
    }
}
