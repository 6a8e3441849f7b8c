using System.ComponentModel.DataAnnotations;

using CommonValidators;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;


namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Request metadata for adding a trigger
    /// </summary>
    public class AddTriggerRequest : IValidatableObject
    {
        /// <summary>
        /// Trigger Name
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// trigger type
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [EnumDataType(typeof(ACETriggerType))]
        public ACETriggerType TriggerType { get; set; }

        /// <summary>
        /// Partition id the trigger belongs to
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }

        /// <summary>
        /// Action plan id
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int ActionPlanId { get; set; }




        /// <summary>
        /// Site id if Trigger is STATE_CHANGE (-1) or TIME (1)
        /// </summary>
        public int? SiteId { get; set; }

        /// <summary>
        /// Device id if Trigger is STATE_CHANGE (-1)
        /// </summary>
        public int? DeviceId { get; set; }

        /// <summary>
        /// User Id if Trigger is USER (2)
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// <para>State metadata if Trigger is STATE_CHANGE (-1)</para>
        /// <para>Usage notes:</para>
        /// <para>For Site State Change save (-1*SiteStateId)</para>
        /// <para>For Device State Change save (DeviceOperationId)</para>
        /// <para>For User Assignment save (-99)</para>
        /// <para>For User Un-Assignment save (-98)</para>
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// Start date and time if this trigger type is TIME
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// End date and time if this trigger type is TIME.
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// Number of milliseconds to delay the trigger in case of system delays
        /// </summary>
        public int? AllowedDrift { get; set; }

        /// <summary>
        /// Action logging level
        /// </summary>

        [EnumDataType(typeof(ACELogLevel))]
        public ACELogLevel Logging { get; set; }

        /// <summary>
        /// Time zone relative to system time
        /// </summary>
        public string TimeZone { get; set; }

        #region Database Query Helpers

        /// <summary>
        /// iso query helper for day of week
        /// </summary>
        public DayOfWeekMultiSelection Days { get; set; }

        /// <summary>
        /// Time between occurrences
        /// </summary>
        public int? Interval { get; set; }

        #endregion Database Query Helpers

        /// <summary>
        /// Web trigger: the route it answers (below the site root), the HTTP method (any when
        /// unset), the caller addresses it admits (comma separated, "*" ending a prefix) and how
        /// the caller authenticates (a key and a value where the type needs them)
        /// </summary>
        public string? WebRoute { get; set; }
        public HttpRequestType? WebMethod { get; set; }
        public string? WebAllowList { get; set; }
        public WebAuthType? WebAuthType { get; set; }
        public string? WebAuthKey { get; set; }
        public string? WebAuthValue { get; set; }

        /// <summary>
        /// Method implementation for validating property bag
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Runs only after the attribute checks, so it adds just the rules that depend on
            // TriggerType.
            var errors = new List<ValidationResult>();

            // A time trigger has no schedule without a start, so StartTime is needed only for this
            // type; EndTime stays optional.
            if (TriggerType == ACETriggerType.Timer)
            {
                // Only a null StartTime is caught here; an empty or unparsable string passes this
                // check.
                if (StartTime == null)
                    errors.Add(new ValidationResult(Validation.ActionTriggerStartTimeRequired, new[] { "StartTime" }));
            }

            // An empty list means the object is valid.
            return errors;
        } // end of Validate method
    } // end of AddTriggerRequest class
} // end of WebServices.LinkingService namespace
