/*
 * Models an area within a site and partition, identified by an area number from 0 to 254, with
 * soft deletion through DeletedOn. Validation relies entirely on the attributes, since Validate
 * adds no results. Edits to Name, Description or Deleted are marked to be ignored for panel
 * changes, and other changes traverse up for panel-change tracking. The area also owns the
 * collection of APB user positions recorded in it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.ModelBinder;

using Enums = ProtectorNet.Lang.Enums;


namespace ProtectorNet.Db;


[DataContract]
public class Area : IValidatableObject, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
{
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Always returns an empty list, so only the attribute checks constrain an area.
        List<ValidationResult> results = new List<ValidationResult>();
    
        return results;
    }            

    #region IAfffectPanelChanges
    [IgnoreDataMember]
    [NotMapped]
    [JsonIgnore]
    public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.TraverseUp;
        
    #endregion

    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Name forbids the same characters as Description, plus the comma.
    /// </summary>
    [DataMember]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]        
    [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~',',')]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Name { get; set; }


    [DataMember]        
    [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~')]
    [SupportsModelBinding]
    [IgnorePanelChange]
    public string Description { get; set; }
        
    /// <summary>
    /// The range bounds are inclusive, so 254 is accepted and 255 is rejected.
    /// </summary>
    [DataMember]
    [Range(0, 254)]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    public int AreaNumber { get; set; }
        
    [DataMember]
    public DateTime? DeletedOn { get; set; }

    [NotMapped]
    [Bindable(false)]
    [IgnorePanelChange]
    public bool Deleted
    {
        get 
        {
            if (DeletedOn == null)
                return false;

            return true;
        }
    }

    [IgnoreDataMember]
    [JsonIgnore]
    public virtual ICollection<APBUserPosition> APBUserPositions { get; set; }
        

    [DataMember]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    [ForeignKey("Site")]
    public int SiteId { get; set; }

    [IgnoreDataMember]
    [JsonIgnore]
    public virtual Site Site { get; set; }

    [IgnoreDataMember]
    [JsonIgnore]
    public virtual Partition Partition { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    [DisplayName("Partition")]
    [ForeignKey("Partition")]
    [DataMember]
    public int PartitionId { get; set; }

    public Area() 
    {
            // Both constructors start APBUserPositions empty, so it is never null on a new area.
            APBUserPositions = new List<APBUserPosition>();
    }
    /// <summary>
    /// Sets only the name, number and description. SiteId and PartitionId stay 0 until they are
    /// assigned.
    /// </summary>
    public Area(string name, int areaNumber, string description=null)
    {
        Name = name;
        AreaNumber = areaNumber;
        Description = description;
        APBUserPositions = new List<APBUserPosition>();
    }
}
