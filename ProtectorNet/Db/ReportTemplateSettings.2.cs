/*
 * Stores a named report template owned by one administrator. Name and ReportType are required,
 * Settings holds up to 12000 characters as an opaque string, and AdministratorId links the row to
 * its owner.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ReportTemplateSettings
    {
        [Key]
        [IgnorePanelChange]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnorePanelChange]
        [DataMember]
        public string Name { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [IgnorePanelChange]
        [DataMember]
        public string ReportType { get; set; }

        /// <summary>
        /// The limit counts characters; a null Settings passes, because StringLength only checks
        /// the length of a value that is present.
        /// </summary>
        [StringLength(12000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [IgnorePanelChange]
        [DataMember]
        public string Settings { get; set; }

        [IgnorePanelChange]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int AdministratorId { get; set; }


        /// <summary>
        /// Excluded from both data-contract and Newtonsoft JSON output, so a serialized template
        /// carries only AdministratorId and never the owner's full record.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public virtual Administrator Administrator { get; set; }

    }
}
