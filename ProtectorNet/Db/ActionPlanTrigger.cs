/*
 * Describes when an action plan runs, either on a schedule (start and end times held as text,
 * selected days, an interval and an allowed drift) or on an incoming web request (route, method,
 * allow list and an auth key/value pair). The constructor calls SetDefaults before any object
 * initializer or model binder runs, so values supplied afterwards overwrite whatever
 * DefaultsModelManager assigns. The hour and minute properties parse the stored time text on every
 * read and yield null instead of throwing when it is empty or malformed. Each trigger belongs to
 * exactly one customer, partition and action plan through required integer keys.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ActionPlanTrigger: IBelongToAPartition, ISupportDefaultValues, IBelongToACustomer, IActor
    {
        public ActionPlanTrigger()
        {
            SetDefaults();
        }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsModelBinding]
        [DataMember]
        public ACETriggerType TriggerType { get; set; }

        /// <summary>
        /// Nullable key, so a trigger need not be tied to a site.
        /// </summary>
        [ForeignKey("Site")]
        [SupportsModelBinding]
        [DataMember]
        public int? SiteId { get; set; }

        public Site? Site { get; set; }

        [ForeignKey("User")]
        [SupportsModelBinding]
        [DataMember]
        public int? UserId { get; set; }
        public User User { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public int? DeviceId { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public int State { get; set; }
        [SupportsModelBinding]
        [DataMember]
        public string StartTime { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public string EndTime { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public string TimeZone { get; set; }

        /// <summary>
        /// The default combines all seven day flags, so an unedited trigger applies every day.
        /// </summary>
        [SupportsModelBinding]
        [DataMember]
        [DefaultValue(DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Tuesday | DayOfWeekMultiSelection.Wednesday | DayOfWeekMultiSelection.Thursday | DayOfWeekMultiSelection.Friday | DayOfWeekMultiSelection.Saturday | DayOfWeekMultiSelection.Sunday)]
        public DayOfWeekMultiSelection Days { get; set; }

        [ForeignKey("ActionPlan")]
        [SupportsModelBinding]
        [DataMember]
        public int ActionPlanId { get; set; }
        public ActionPlan ActionPlan { get; set; }

        [SupportsModelBinding]
        [DefaultValue(10)]
        [DataMember]
        public int AllowedDrift { get; set; }

        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(ACELogLevel.NotifyMain)]
        public ACELogLevel Logging { get; set; }

        [SupportsModelBinding]
        [DefaultValue(false)]
        [DataMember]
        public bool Disabled { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public int? Interval { get; set; }

        public int? StartHour
        {
            get
            {
                // Takes the text before the first colon: "08:30" gives 8, "8" with no colon also
                // gives 8, and "ab:30" gives null.
                if (string.IsNullOrEmpty(StartTime)) return null;
                if (int.TryParse(StartTime.Split(':')[0], out var r)) return r;
                return null;
            }
        }

        public int? StartMinute
        {
            get
            {
                // Needs at least two colon-separated parts: "08:30" gives 30, "8" gives null, and
                // "08:30:15" gives 30 because later parts are ignored.
                if (string.IsNullOrEmpty(StartTime)) return null;
                var s = StartTime.Split(':');
                if (s.Length < 2) return null;
                if (int.TryParse(s[1], out var r)) return r;
                return null;
            }
        }

        public int? EndHour
        {
            get
            {
                // Same parsing rules as StartHour, applied to EndTime.
                if (string.IsNullOrEmpty(EndTime)) return null;
                if (int.TryParse(EndTime.Split(':')[0], out var r)) return r;
                return null;
            }
        }

        public int? EndMinute
        {
            get
            {
                // Same parsing rules as StartMinute, applied to EndTime.
                if (string.IsNullOrEmpty(EndTime)) return null;
                var s = EndTime.Split(':');
                if (s.Length < 2) return null;
                if (int.TryParse(s[1], out var r)) return r;
                return null;
            }
        }
        [SupportsModelBinding]
        [DataMember]
        public string? WebRoute { get; set; }
        [SupportsModelBinding]
        [DataMember]
        public HttpRequestType? WebMethod { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public string? WebAllowList { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public WebAuthType? WebAuthType { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public string? WebAuthKey { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public string? WebAuthValue { get; set; }

        [Key]
        [DataMember]
        public int Id { get; set; }
        /// <summary>
        /// Must be 2 to 60 characters long and may not contain any of the listed symbols.
        /// </summary>
        [SupportsModelBinding]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [DataMember]
        public string Name { get; set; }

        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }

        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }
        public Partition Partition { get; set; }

        public void SetDefaults()
        {
            // Public through ISupportDefaultValues, so callers can apply the same defaults to an
            // instance outside the constructor.
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
