/*
 * Defines a rule group that belongs to a customer and a partition and is soft-deleted through
 * DeletedOn. RuleGroupAdministrator is the join entity that links groups to administrators many to
 * many through the RuleGroupAdministrators table.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using CommonValidators;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
  [DataContract]
  public class RuleGroup : ISoftDeletable, IBelongToACustomer
  {
    [DataMember]
    [Key]
    public int Id { get; set; }
    
    [DataMember]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator(new [] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
    [SupportsModelBinding]
    [Bindable(true)]
    public string Name { get; set; }

    [DataMember]
    [MayNotContainValidator(new [] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
    [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    [Bindable(true)]
    public string Description { get; set; }

    /// <summary>
    /// DeletedOn and Deleted are marked Bindable(false), so they are not offered for data binding.
    /// DeletedOn is still serialized as a data member.
    /// </summary>
    [DataMember]
    [Bindable(false)]
    public DateTime? DeletedOn { get; set; }

    [NotMapped]
    [IgnoreDataMember]
    [Bindable(false)]
    public bool Deleted => DeletedOn.HasValue;

    #region Foreign key relationships

    public int PartitionId { get; set; }
    public virtual Partition Partition { get; set; }
    public int CustomerId { get; set; }
    public virtual Customer Customer { get; set; }

    #endregion
    #region Navigation Reference

    /// <summary>
    /// Administrators is left out of both serializers, so a serialized group carries no
    /// administrator list. The property is not virtual, so it is not lazy-loaded through a proxy.
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    public ICollection<RuleGroupAdministrator> Administrators { get; set; }

    #endregion
  }

  /// <summary>
  /// Each row links one administrator to one rule group. The Column attributes map the two id
  /// properties onto the Administrator_Id and RuleGroup_Id columns.
  /// </summary>
  [Table("RuleGroupAdministrators")]
  public class RuleGroupAdministrator
  {
    [Column("Administrator_Id")]
    public int AdministratorId { get; set; }
    public Administrator Administrator { get; set; }

    [Column("RuleGroup_Id")]
    public int RuleGroupId { get; set; }
    public RuleGroup RuleGroup { get; set; }
  }
}
