/*
 * Entity for one trigger of an ActionPlan, scoped to a customer and a partition and optionally to
 * a site, user or device. The constructor fills in default values through SetDefaults. StartTime
 * and EndTime are kept as strings, which StartHour, StartMinute, EndHour and EndMinute split on
 * ':' into nullable numbers.
 */
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ActionPlanTrigger : IBelongToAPartition, ISupportDefaultValues, IBelongToACustomer, IActor
    {
        /// <summary>
        /// Defaults are applied at construction, so every new instance passes through
        /// DefaultsModelManager before any caller sets properties.
        /// </summary>
        public ActionPlanTrigger()
        {
            SetDefaults();
        }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsModelBinding]
        public ACETriggerType TriggerType { get; set; }

        [DataMember]
        [ForeignKey("Site")]
        [SupportsModelBinding]
        public int? SiteId { get; set; }

        public Site Site { get; set; }

        [DataMember]
        [ForeignKey("User")]
        [SupportsModelBinding]
        public int? UserId { get; set; }

        public User User { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int? DeviceId { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int State { get; set; }

        /// <summary>
        /// Stored as text; StartHour and StartMinute read the hour and minute from it.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string StartTime { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string EndTime { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string TimeZone { get; set; }

        /// <summary>
        /// The DefaultValue attributes here and on AllowedDrift, Logging and Disabled assign
        /// nothing by themselves; an instance's starting values come from SetDefaults.
        /// </summary>
        [DataMember]
        [DefaultValue(DayOfWeekMultiSelection.Everyday)]
        [SupportsModelBinding]
        public DayOfWeekMultiSelection Days { get; set; }

        [DataMember]
        [ForeignKey("ActionPlan")]
        [SupportsModelBinding]
        public int ActionPlanId { get; set; }

        public ActionPlan ActionPlan { get; set; }

        [DataMember]
        [DefaultValue(10)]
        [SupportsModelBinding]
        public int AllowedDrift { get; set; }

        [DataMember]
        [DefaultValue(ACELogLevel.Normal)]
        [SupportsModelBinding]
        public ACELogLevel Logging { get; set; }

        [DataMember]
        [DefaultValue(false)]
        [SupportsModelBinding]
        public bool Disabled { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int? Interval { get; set; }


        /// <summary>
        /// Null for a null or empty StartTime; otherwise the text before the first ':' parsed as an
        /// integer, or null if it does not parse. "08:30" and "8" both give 8; there is no range
        /// limit, so "25:00" gives 25.
        /// </summary>
        public int? StartHour
        {
            get
            {
                if (string.IsNullOrEmpty(StartTime))
                    return default;
                return int.TryParse(StartTime.Split(':')[0], out var hour) ? hour : null;
            }
        }

        /// <summary>
        /// Needs at least two ':'-separated parts: "08:30" gives 30, "8" gives null, "08:30:15"
        /// gives 30 with the seconds ignored, and "08:xx" gives null.
        /// </summary>
        public int? StartMinute
        {
            get
            {
                if (string.IsNullOrEmpty(StartTime))
                    return default;
                var parts = StartTime.Split(':');
                return parts.Length < 2 ? null : int.TryParse(parts[1], out var minute) ? minute : null;
            }
        }

        /// <summary>
        /// Same parsing as StartHour, applied to EndTime.
        /// </summary>
        public int? EndHour
        {
            get
            {
                if (string.IsNullOrEmpty(EndTime))
                    return default;
                return int.TryParse(EndTime.Split(':')[0], out var hour) ? hour : null;
            }
        }

        /// <summary>
        /// Same parsing as StartMinute, applied to EndTime.
        /// </summary>
        public int? EndMinute
        {
            get
            {
                if (string.IsNullOrEmpty(EndTime))
                    return default;
                var parts = EndTime.Split(':');
                return parts.Length < 2 ? null : int.TryParse(parts[1], out var minute) ? minute : null;
            }
        }


        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Required, 2 to 60 characters, with the same character list as ActionPlan.Name.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [StringLength(60, MinimumLength = 2,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]

        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=',
            '\\', '/', ';', '"', '~', ',')]
        [SupportsModelBinding]
        public string Name { get; set; }


        [DataMember]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }

        public Customer Customer { get; set; }

        [DataMember]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        public Partition Partition { get; set; }

        /// <summary>
        /// Called by the constructor; the work itself is done by DefaultsModelManager.SetToDefaults
        /// on this object.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        
    }
}
