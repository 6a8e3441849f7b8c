/*
 * Stores an alarm panel within a site, optionally attached to an alarm server, and owns its
 * partitions, zones and access codes. The navigations back to the site and the server are hidden
 * from JSON and from the data contract. AlarmServerName exposes the server's name as a computed,
 * unmapped member so that clients still see it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Alarm
{
    [DataContract]
	public class AlarmPanel: IActor, ISoftDeletable, IAlarmPanel
	{
		[DataMember]
        [Key]
		public int Id { get; set; }
		
		[DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[SupportsModelBinding]
		public string Name { get; set; }

		/// <summary>
		/// DefaultValue is metadata only; a new panel's Type holds the enum's default value until
		/// it is set.
		/// </summary>
		[DataMember]
        [DefaultValue(AlarmPanelType.RENBELIX)]
		public AlarmPanelType Type { get; set; }

		[DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn != null; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("Site")]
        public int SiteId { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string IntegrationId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Site Site { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual AlarmServer AlarmServer { get; set; }

        /// <summary>
        /// Nullable key, so a panel can exist with no alarm server.
        /// </summary>
        [ForeignKey("AlarmServer")]
        [DataMember]
        [SupportsModelBinding]
        public int? AlarmServerId { get; set; }

        [NotMapped]
        [DataMember]

        public string AlarmServerName
        {
            // alt use fluent API
            get
            {
                // Returns "" both when the panel has no server and when the AlarmServer navigation
                // was not loaded, so a panel with AlarmServerId 3 read without including the
                // server still shows an empty name.
                if (this.AlarmServer != null)
                    return this.AlarmServer.Name;
                return "";
            }
        }

        /// <summary>
        /// Child collections point back here through their AlarmPanelId keys.
        /// </summary>
        public virtual ICollection<AlarmPartition> AlarmPartitions { get; set; }
        public virtual ICollection<AlarmZone> AlarmZones { get; set; }
        public virtual ICollection<AlarmAccessCode> AlarmAccessCodes { get; set; }

    }

}
