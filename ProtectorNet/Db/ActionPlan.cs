/*
 * Entity for an automation action plan that belongs to both a customer and a partition. It has a
 * plan type, a name, a description, free-form contents, a high-security flag and a list of
 * triggers. Soft deletion works as in the other entities: DeletedOn holds the time and Deleted is
 * derived from it. Because it is an IBelongToACustomer, BindCustomer can scope plan queries by
 * CustomerId.
 */
using System;
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;
using CommonValidators;
using ProtectorNet.PanelChangeTracker;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ActionPlan : IBelongToACustomer, ISoftDeletable, IBelongToAPartition, IActor, ProtectorNet.ACE.Abstract.IActionPlan
    {
        /// <summary>
        /// Only Triggers is initialised, so a new plan can take triggers before it is saved.
        /// </summary>
        public ActionPlan()
        {
            Triggers = new List<ActionPlanTrigger>();
        }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [SupportsModelBinding][IgnorePanelChange]
        [DataMember]
        public ACE.Abstract.ActionPlanType PlanType { get; set; }

        [IgnorePanelChange]
        [DataMember]
        public DateTime CreatedOn { get; set; }

        [IgnorePanelChange]
        public ICollection<ActionPlanTrigger> Triggers { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public int Salt { get; set; }

        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' )]
        [SupportsModelBinding][IgnorePanelChange]
        [DataMember]
        public string Description { get; set; }

        [SupportsModelBinding][IgnorePanelChange]
        [DataMember]
        public string Contents { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public bool HighSecurity { get; set; }

        /* Identifier by database*/
        [Key]
        [IgnorePanelChange]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [StringLength(120, ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [SupportsModelBinding][IgnorePanelChange]
        [DataMember]
        public string Name { get; set; }

        // which Customer this plan belongs to
        [DataMember][IgnorePanelChange]
        public int CustomerId { get; set; }

        [IgnorePanelChange]
        public Customer Customer { get; set; }

        // which Partition this plan belongs to
        [DataMember]
        [IgnorePanelChange]
        public int PartitionId { get; set; }

        [IgnorePanelChange]
        public Partition Partition { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public DateTime? DeletedOn { get; set; }

        [IgnorePanelChange]
        public bool Deleted => DeletedOn.HasValue;
    }
}
