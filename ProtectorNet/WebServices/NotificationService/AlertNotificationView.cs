/*
 * Shapes an active alert for clients. It combines the notification's time, type, source,
 * partition, user, camera and snapshot details with the matching alert rule's id, priority and
 * message, an optional acknowledgement deadline, and a list of earlier acknowledgements. Each
 * earlier acknowledgement is an AlertAcknowledgmentView nested in that list. The Description
 * attributes carry per-member text for readers of the model.
 */
using System.ComponentModel;

namespace ProtectorNet.WebServices.NotificationService;

public class AlertNotificationView
{
    [Description("Unique identifier of Notification")]
    public long Id { get; set; }

    [Description("UTC time of Notification")]
    public DateTime Date { get; set; }

    [Description("Type of Notification")]
    public string? NotificationType { get; set; }

    /// <summary>
    /// One string holding several notification-specific values joined by colons, so readers must
    /// split it to get the separate parts.
    /// </summary>
    [Description("Notification specific values seperated by colon")]
    public string? StateValues { get; set; }

    [Description("Type of the source that generated Notification")]
    public string? SourceType { get; set; }

    [Description("Unique identifier of source of Notification")]
    public int SourceId { get; set; }

    [Description("Name of source of Notification")]
    public string? SourceName { get; set; }

    [Description("Unique identifier of Partition")]
    public int PartitionId { get; set; }

    [Description("Unique identifer of User associated to Notification")]
    public int UserId { get; set; }

    [Description("Notification Message")]
    public string? Message { get; set; }

    [Description("Device with camera association")]
    public string? CameraAssociationDevice { get; set; }

    [Description("Playback time on camera of Notification")]
    public string? CameraAssociationTime { get; set; }

    [Description("Notification Has Snapshot Or Not")]
    public bool HasSnapshot { get; set; }

    [Description("Metadata associated to notification")]
    public List<string>? Metadata { get; set; }

    [Description("Unique identifier of alert rule that matched notification")]
    public int AlertRuleId { get; set; }

    /// <summary>
    /// Larger numbers come first when alerts are ordered; this class holds the number but does no
    /// ordering.
    /// </summary>
    [Description("Priority in which to show alert, highest first")]
    public int AlertPriority { get; set; }

    [Description("Message to show to admin acknowledging alert")]
    public string? AlertMessage { get; set; }

    /// <summary>
    /// Null means no cutoff is set for acknowledging this alert.
    /// </summary>
    [Description("Optional time when alert can no longer be acknowledged")]
    public DateTime? ExpiresOn { get; set; }

    [Description("Previous acknowledgements of alert")]
    public List<AlertAcknowledgmentView>? Acknowledgements { get; set; }

    /// <summary>
    /// Unlike every other member here, this flag has no Description attribute.
    /// </summary>
    public bool RequiresMessage { get; set; }
}

/// <summary>
/// One earlier acknowledgement, carrying both the administrator's id and display name, plus when it
/// happened and the message given.
/// </summary>
public class AlertAcknowledgmentView
{
    [Description("Time in UTC when alert was acknowledged")]
    public DateTime AcknowledgedOn { get; set; }

    [Description("Unique identifier of administrator that acknowledged alert")]
    public int AdministratorId { get; set; }

    [Description("Name of administrator that acknowledged alert")]
    public string? Administrator { get; set; }

    [Description("Message given when acknowledged")]
    public string? Message { get; set; }
}
