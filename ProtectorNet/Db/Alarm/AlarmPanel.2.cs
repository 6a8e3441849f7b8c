using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Lang;
using ProtectorNet.Db;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using ModelBinderAttribute = ProtectorNet.ModelBinder.SupportsModelBindingAttribute;

namespace ProtectorNet.Db.Alarm
{
    /// <summary>
    /// A security panel.
    /// </summary>
    [DataContract]
    public class AlarmPanel : IActor, ISoftDeletable, IAlarmPanel
    {
        /// <summary>
        /// The ID of the Panel.
        /// </summary>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The name of the Panel.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [ModelBinder]
        public string? Name { get; set; }

        /// <summary>
        /// Defaults to None when the value is absent; the DefaultValue attribute documents that
        /// default but does not set the property, so a new panel gets None only because None is
        /// expected to be the enum's zero value.
        /// </summary>
        [DataMember]
        [DefaultValue(AlarmPanelType.None)]
        public AlarmPanelType Type { get; set; }

        /// <summary>
        /// The date the panel was deleted on.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Is this panel deleted?
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// [FOREIGN KEY] ParentSite in this->Site
        /// Which site contains the panel.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("Site")]
        public int SiteId { get; set; }

        /// <summary>
        /// Identifier of this panel in an external integration. It is free text with no length
        /// limit and, unlike Name, no character restrictions.
        /// </summary>
        [DataMember]
        [ModelBinder]
        public string? IntegrationId { get; set; }

        //
        // ACTORS
        //


        /// <summary>
        /// [FOREIGN KEY] Site in this->SiteId
        /// The site that contains this panel.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Site? Site { get; set; }

        /// <summary>
        /// Child collections loaded lazily through the virtual navigation. They are null until
        /// loaded, so callers must treat null as "not loaded" rather than as "empty".
        /// </summary>
        public virtual ICollection<AlarmPartition>? AlarmPartitions { get; set; }
        /// <summary>
        /// Zones belong directly to the panel; their membership in partitions is recorded
        /// separately through PartitionZone.
        /// </summary>
        public virtual ICollection<AlarmZone>? AlarmZones { get; set; }
        /// <summary>
        /// Access codes belong directly to the panel; their assignment to partitions is recorded
        /// separately through PartitionAccessCode.
        /// </summary>
        public virtual ICollection<AlarmAccessCode>? AlarmAccessCodes { get; set; }
    }

}
