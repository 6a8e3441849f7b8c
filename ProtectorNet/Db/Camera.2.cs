/*
 * Describes a camera within a partition, reached through a camera integrator, with up to four
 * address strings, four info strings, sync status and state. The class is marked both Serializable
 * and DataContract. Every property carries DataMember except Associations and the Partition and
 * CameraIntegrator navigations, and those two navigations are also kept out of JSON. Validation
 * rests on the attributes, since Validate adds no results. Three constructors cover an empty
 * camera, a camera tied to a partition id, and a camera tied to a Partition object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.ModelBinder;

using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.Db;


#region ISecurityEquipment
[Serializable]
[DataContract]
public class Camera : ICamera, IBelongToAPartition, IValidatableObject, IActor
{
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Always empty, so only the length, required and character attributes can reject a camera.
        List<ValidationResult> results = new List<ValidationResult>();
        
        return results;
    }

    // IdentityColumn
    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Name must be 1 to 255 characters long and may not contain angle brackets.
    /// </summary>
    [DataMember]
    [StringLength(255, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [CommonValidators.MayNotContainValidator('<', '>')]
    [SupportsModelBinding]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    public string Name { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraType { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraAddress1 { get; set; }
        
    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraAddress2 { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraAddress3 { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraAddress4 { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraInfo1 { get; set; }

    /// <summary>
    /// CameraInfo2 and CameraInfo3 allow up to 8096 characters, while the other address and info
    /// strings stop at 512.
    /// </summary>
    [DataMember]
    [StringLength(8096, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraInfo2 { get; set; }

    [DataMember]
    [StringLength(8096, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraInfo3 { get; set; }

    [DataMember]
    [StringLength(512, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [SupportsModelBinding]
    public string CameraInfo4 { get; set; }

    /// <summary>
    /// SyncFailed, LastSynced and LastSyncId carry no validation or model-binding attributes,
    /// unlike the descriptive strings above.
    /// </summary>
    [DataMember]
    public bool SyncFailed { get; set; }

    [DataMember]
    public DateTime? LastSynced { get; set; }

    [DataMember]
    public string LastSyncId { get; set; }

    [DataMember]
    public CameraStates CameraState { get; set; }

    [DataMember]
    public bool Enable { get; set; }

    [IgnoreDataMember]
    [JsonIgnore]
    public virtual Partition Partition { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [ForeignKey("Partition")]
    [DataMember]
    public int PartitionId { get; set; }
    
    [IgnoreDataMember]
    [JsonIgnore]
    public virtual CameraIntegrator CameraIntegrator { get; set; }

    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [ForeignKey("CameraIntegrator")]
    [DataMember]
    public int CameraIntegratorId { get; set; }
    
    /// <summary>
    /// Associations is not set by any constructor, so it is null on a new camera until assigned.
    /// </summary>
    [Bindable(false)]
    public virtual ICollection<CameraAssociation> Associations { get; set; }

    /// <summary>
    /// The base() call runs object's constructor, so the parameterless camera leaves every property
    /// at its default.
    /// </summary>
    public Camera() : base()
    {
    }

    public Camera(string name, int partitionId) : base()
    {
        this.Name = name;
        this.PartitionId = partitionId;
    }
        
    /// <summary>
    /// Sets only the navigation, so PartitionId stays 0 on the object until it is set separately.
    /// </summary>
    public Camera(string name, Partition partition) : base()
    {
        this.Name = name;
        this.Partition = partition;
    }

}
#endregion
