/*
 * Stores a report template saved by one administrator: a required name, a required report type
 * name and a free-form settings string. Validation messages come from the Validation resources.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;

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
    public String Name { get; set; }

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [IgnorePanelChange]
    [DataMember]
    public String ReportType { get; set; }

    /// <summary>
    /// Settings is capped at 12000 characters but may be null, because it carries no Required
    /// attribute.
    /// </summary>
    [StringLength(12000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
    [IgnorePanelChange]
    [DataMember]
    public String Settings { get; set; }

    [IgnorePanelChange]
    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [DataMember]
    public int AdministratorId { get; set; }

    /// <summary>
    /// The Administrator navigation is excluded from data-contract and Json.NET serialization, so
    /// only AdministratorId travels with a serialized template.
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    public virtual Administrator Administrator { get; set; }
  }
}
