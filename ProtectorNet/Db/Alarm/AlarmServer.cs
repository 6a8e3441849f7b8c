/*
 * Alarm server entity: a validated name, panel type and time zone, soft deletion by timestamp, and
 * the panels it owns. Data annotations drive Entity Framework mapping and validation, DataMember
 * marks what serializes, and the explicit IAlarmServer member hands the panels to interface
 * callers.
 */
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using CommonValidators;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
using ProtectorNet.Alarm.Abstract.Enums;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace ProtectorNet.Db.Alarm
{
    [Serializable]
    [DataContract]
    public class AlarmServer : IAlarmServer, ISoftDeletable, IActor
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name must be 2 to 255 characters and free of the listed symbols; with no Required
        /// attribute, a null name passes.
        /// </summary>
        [DataMember]
        [StringLength(255, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes AlarmType as the member name, and EnumDataType fails any integer
        /// that matches no AlarmPanelType member.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(AlarmPanelType))]
        [JsonConverter(typeof(StringEnumConverter))]
        public AlarmPanelType AlarmType { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        public virtual ICollection<AlarmPanel> AlarmPanels { get; set; }

        /// <summary>
        /// Each call copies AlarmPanels into a new list, so callers get a snapshot; a null
        /// collection makes ToList throw ArgumentNullException.
        /// </summary>
        IEnumerable<IAlarmPanel> IAlarmServer.AssociatedAlarmPanels => AlarmPanels.ToList();
    }
}
