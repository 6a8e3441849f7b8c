/*
 * Entity for a named action plan owned by a customer and a partition, holding a collection of
 * ActionPlanTrigger rows. Deletion is soft: Deleted is read from DeletedOn. Every property except
 * HighSecurity and Salt carries IgnorePanelChange.
 */
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.ACE.Abstract;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ActionPlan : IBelongToACustomer, ISoftDeletable, IBelongToAPartition, IActor, IActionPlan
    {
        /// <summary>
        /// Triggers starts as an empty list so a new plan can take triggers without a null check.
        /// </summary>
        public ActionPlan()
        {
            Triggers = new List<ActionPlanTrigger>();
        }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public ActionPlanType PlanType { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public DateTime CreatedOn { get; set; }

        [IgnorePanelChange]
        public ICollection<ActionPlanTrigger> Triggers { get; set; }

        /// <summary>
        /// Kept out of both DataContract and JSON output; nothing in this class assigns it.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public int Salt { get; set; }

    	/// <summary>
    	/// Optional, but checked against a character list; the list on Name adds the comma.
    	/// </summary>
    	[DataMember]
		[MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\','/', ';', '"', '~')]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Contents { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool HighSecurity { get; set; }

        [Key]
        [DataMember]
        [IgnorePanelChange]
        public int Id { get; set; }

        /// <summary>
        /// Required, at most 120 characters.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [StringLength(120,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [DataMember]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public int CustomerId { get; set; }
        [IgnorePanelChange]
        public Customer Customer { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public int PartitionId { get; set; }
        [IgnorePanelChange]
        public Partition Partition { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived, not stored: true once DeletedOn is set, matching the DeletedOn == null test in
        /// FilterSoftDeleted.
        /// </summary>
        [IgnorePanelChange]
        public bool Deleted => DeletedOn.HasValue;
    }
}
