using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;


namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Read model for a stored trigger; the value types here are not nullable, so fields that do
    /// not apply to a trigger type come back as their default instead of null.
    /// </summary>
    public class TriggerResult
    {
        public TriggerResult()
        {
        }

        /// <summary>
        /// The stored trigger as the trigger list shows it, with the names of its partition, plan,
        /// site and user where those are loaded.
        /// </summary>
        public TriggerResult(ActionPlanTrigger trigger)
        {
            Name = trigger.Name;
            Disabled = trigger.Disabled;
            Id = trigger.Id;
            TriggerType = trigger.TriggerType;
            PartitionId = trigger.PartitionId;
            PartitionName = trigger.Partition?.Name;
            ActionPlanId = trigger.ActionPlanId;
            ActionPlanName = trigger.ActionPlan?.Name;
            SiteId = trigger.SiteId ?? 0;
            SiteName = trigger.Site?.Name;
            DeviceId = trigger.DeviceId ?? 0;
            UserId = trigger.UserId ?? 0;
            UserName = trigger.User == null ? null : $"{trigger.User.FirstName} {trigger.User.LastName}";
            StateId = trigger.State;
            StartTime = trigger.StartTime;
            EndTime = trigger.EndTime;
            AllowedDrift = trigger.AllowedDrift;
            Logging = trigger.Logging;
            Days = trigger.Days;
        }

        /// <summary>
        /// Name of the plan
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Not present on AddTriggerRequest, so it is never set when a trigger is added.
        /// </summary>
        public bool Disabled { get; set; }

        public int Id { get; set; }

        public ACETriggerType TriggerType { get; set; }

        public int PartitionId { get; set; }

        public string? PartitionName { get; set; }

        public int ActionPlanId { get; set; }

        /// <summary>
        /// Display name of action plan
        /// </summary>
        public string? ActionPlanName { get; set; }

        /// <summary>
        /// Zero when the request sent no SiteId, since the request field is nullable and this one
        /// is not.
        /// </summary>
        public int SiteId { get; set; }

        public string? SiteName { get; set; }

        public int DeviceId { get; set; }

        public string? DeviceName { get; set; }

        public int UserId { get; set; }

        public string? UserName { get; set; }

        /// <summary>
        /// Holds the value sent as State in AddTriggerRequest, for example -99 for user assignment
        /// or the negated site state id.
        /// </summary>
        public int StateId { get; set; }

        public string? StateName { get; set; }

        public string? StartTime { get; set; }

        public string? EndTime { get; set; }

        /// <summary>
        /// Milliseconds; zero when the request left AllowedDrift null.
        /// </summary>
        public int AllowedDrift { get; set; }

        public ACELogLevel Logging { get; set; }

        /// <summary>
        /// iso query helper for day of week
        /// </summary>
        public DayOfWeekMultiSelection Days { get; set; }
    } // end of TriggerResult class
} // end of WebServices.LinkingService namespace
