/*
 * Holds the configuration of one wireless lock site within a partition, linked to a Site record.
 * It stores the site's key in two string forms, its serial number, login e-mail and password, and
 * the list of devices it reports. Soft deletion goes through DeletedOn.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageEngageSite : IActor, ISoftDeletable, IBelongToAPartition
  {
    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Name is required, limited to 60 characters, and rejects every listed symbol, including the
    /// comma.
    /// </summary>
    [DataMember]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
    [SupportsModelBinding]
    public string Name { get; set; }

    [DataMember]
    public DateTime? DeletedOn { get; set; }
    [NotMapped]
    [IgnoreDataMember]
    public bool Deleted => DeletedOn.HasValue;
    /// <summary>
    /// Each ForeignKey attribute names a navigation property: PartitionId backs Partition and
    /// SiteId backs Site.
    /// </summary>
    [ForeignKey("Partition")]
    [DataMember]
    public int PartitionId { get; set; }
    [DataMember]
    [ForeignKey("Site")]
    public int SiteId { get; set; }
    public virtual Site Site { get; set; }
    public virtual Partition Partition { get; set; }
    [DataMember]
    public string SiteKey { get; set; }
    /// <summary>
    /// SiteKey and Base64SiteKey are independent settable strings. Nothing in this class derives
    /// one from the other, so both must be set together.
    /// </summary>
    [DataMember]
    public string Base64SiteKey { get; set; }
    [DataMember]
    public string SerialNumber { get; set; }
    [DataMember]
    public string Email { get; set; }
    [DataMember]
    public string Password { get; set; }
    
    /// <summary>
    /// Devices has no initializer, so it is null on a new instance until it is assigned or loaded.
    /// </summary>
    [DataMember]
    public List<SchlageDevice> Devices { get; set; }
 
  }
}
