/*
 * Named output template owned by an administrator and soft-deleted through DeletedOn, which marks
 * the row deleted instead of removing it. Template, Global and OTRType are plain serialized values
 * with no validation rules of their own.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


[DataContract]
public class OTRTemplate : IActor, ISoftDeletable
{
    [DataMember]
    public string Template { get; set; }

    [DataMember]
    public bool Global { get; set; }

    [DataMember]
    public OTRTemplateType OTRType { get; set; }

    [Key]
    [DataMember]
    public int Id { get; set; }

    /// <summary>
    /// Name is required, must be 1–60 characters long, and must not contain any of the listed
    /// punctuation characters.
    /// </summary>
    [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
    [DataMember]
    [MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    public string Name { get; set; }

    [DataMember]
    public DateTime? DeletedOn { get; set; }

    [NotMapped]
    [IgnoreDataMember]
    [JsonIgnore]
    [Bindable(false)]
    public bool Deleted
    {
        // Deleted is true exactly when DeletedOn holds a date; it is neither stored nor
        // serialized.
        get { return DeletedOn != null ? true : false; }
    }
    /// <summary>
    /// Required foreign key to Administrator; the navigation property below is excluded from
    /// serialization and binding, so clients see only this id.
    /// </summary>
    [DataMember]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
    [ForeignKey("Administrator")]
    [Bindable(false)]
    public int AdministratorId { get; set; }

    [IgnoreDataMember]
    [JsonIgnore]
    [Bindable(false)]
    public virtual Administrator Administrator { get; set; }
}
