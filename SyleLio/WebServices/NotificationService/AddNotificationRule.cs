using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using CommonValidators;
namespace ProtectorNet.WebServices.NotificationService;

/// <summary>
/// Request body for adding one rule. Model validation checks the DataAnnotations attributes before
/// the handler runs, and error messages come from the Validation resources.
/// </summary>
public class AddNotificationRule
{
    /// <summary>
    /// required
    /// Partition to add the rule
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    public int PartitionId { get; set; }

    /// <summary>
    /// Account id we add the rule for
    /// </summary>
    public String OwnerId { get; set; }

    /// <summary>
    /// Destination device id
    /// </summary>
    public String DestinationId { get; set; }

    /// <summary>
    /// required
    /// Delivery sink id
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    public String DestinationSinkId { get; set; }

    /// <summary>
    /// The signature of the Rule
    /// Example: Dahua.Ext.SumSub.Update
    /// </summary>
    [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
    [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '\"', '~', ','})]
    public String Context { get; set; }

    /// <summary>
    /// Start time
    /// </summary>
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// End Time
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// In minutes
    /// Retention period for events and event snapshots
    /// This governs the retention of the event record itself and the media snapshots 
    /// associated with the event that have been asked for. Full view media or short view media is not included here.
    /// </summary>
    public int? RetentionPeriod { get; set; }

    /// <summary>
    /// A bitmask for the week day it applies to
    /// </summary>
    public int DayOfWeek { get; set; }

    /// <summary>
    /// Accept or not
    /// </summary>
    public Boolean Accept { get; set; }

    /// <summary>
    /// An expression can be added to create a filter for the notification
    /// Example: &amp;quot/Dome/HD.Dome.PTZ.V2.Status1/status/speed&amp;quot !=0 AND &amp;quot/Context&context=(&amp;quot/Dome/HD.Dome.PTZ.V2.Status1/status/speed&amp;quot || &amp;quot/Dome/HD.Dome.PTZ.V2.Status1/status/position&amp;quot)
    /// The filter in this example triggers the event only when the dome is moving
    /// NOTE: We use &amp;quot here because in XML save and in the UI, the backslash is stripped out!
    /// </summary>
    public String Expression { get; set; }

    /// <summary>
    /// CSV of Event types like: SOS, ALERT, INFO, etc
    /// </summary>
    public String NotificationTypesCSV { get; set; }

    /// <summary>
    /// Set or not Requires Ack in notification rule
    /// </summary>
    public Boolean SetRequiresAck { get; set; }
}
