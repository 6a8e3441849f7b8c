/*
 * Holds alert history results. One AlertHistory entry describes a notification that matched an
 * alert rule: its priority, optional expiry, the acknowledgements given and the requirements still
 * open, each kept as a list of small records. The CSV and PDF row types flatten this into a date,
 * a message and a single set of acknowledgement fields, so one row carries at most one
 * acknowledgement. Description attributes repeat each summary as text that can be read through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Ordering uses AlertPriority with the highest value first, so alerts with priorities 5 and 2
    /// show 5 on top. Both lists are null unless set.
    /// </summary>
    public class AlertHistory
    {
        /// <summary>
        /// The unique ID of the notification
        /// </summary>
        [Description("Unique identifier of Notification")]
        public long Id { get; set; }
        /// <summary>
        /// Indicates when the alert occurred
        /// </summary>
        [Description("UTC time of Notification")]
        public DateTime Date { get; set; }
        /// <summary>
        /// The type of alert that occurred
        /// </summary>
        [Description("Type of Notification")]
        public string NotificationType { get; set; }
        /// <summary>
        /// Additional information about Notification seperated by colon
        /// </summary>
        [Description("Notification specific values seperated by colon")]
        public string StateValues { get; set; }
        /// <summary>
        /// The id of partition this notification occurred on
        /// </summary>
        [Description("Unique identifier of Partition")]
        public int PartitionId { get; set; }
        /// <summary>
        /// Message Associated to Notification
        /// </summary>
        [Description("Notification Message")]
        public string Message { get; set; }
        /// <summary>
        /// The friendly name of the device with the camera association (eg - door,input,panel)
        /// </summary>
        [Description("Device with camera association")]
        public string CameraAssociationDevice { get; set; }
        /// <summary>
        /// The time on the camera at the time of the event (only if applicable)
        /// </summary>
        [Description("Playback time on camera of Notification")]
        public string CameraAssociationTime { get; set; }
        /// <summary>
        /// Indicates whether this event has a camera snapshot
        /// </summary>
        [Description("NotificationHas Snapshot")]
        public bool HasSnapshot { get; set; }
        /// <summary>
        /// Unique ID of alert rule that matched notification
        /// </summary>
        [Description("Unique identifier of alert rule that matched notification")]
        public int AlertRuleId { get; set; }
        /// <summary>
        /// Priority in which to show alert, highest first.
        /// </summary>
        [Description("Priority in which to show alert, highest first")]
        public int AlertPriority { get; set; }
        /// <summary>
        /// Message to show to admin before acknowledging alert.
        /// </summary>
        [Description("Message to show to admin acknowledging alert")]
        public string AlertMessage { get; set; }
        /// <summary>
        /// Optional time in UTC when alert cannot be acknowledged anymore.
        /// </summary>
        [Description("Optional time when alert can no longer be acknowledged")]
        public DateTime? ExpiresOn { get; set; }
        /// <summary>
        /// Optional previous acknowledgements of alert or if none the alert has been closed.
        /// </summary>
        [Description("Previous acknowledgements of alert")]
        public List<AlertHistoryAcknowledgment> Acknowledgements { get; set; }
        /// <summary>
        /// The list of outstanding requirements needed to fulfill in order to close this alert
        /// </summary>
        [Description("Outstanding requirements left to be acknowledged")]
        public List<AlertHistoryRequirement> Requirements { get; set; }
    }

    /// <summary>
    /// One entry of an alert's Acknowledgements list, holding the administrator's ID and name, the
    /// UTC time and the message given.
    /// </summary>
    public class AlertHistoryAcknowledgment
    {
        /// <summary>
        /// Time of acknowledgement.
        /// </summary>
        [Description("Time in UTC when alert was acknowledged")]
        public DateTime AcknowledgedOn { get; set; }
        /// <summary>
        /// ID of administrator that acknowledged alert
        /// </summary>
        [Description("Unique identifier of administrator that acknowledged alert")]
        public int AdministratorId { get; set; }
        /// <summary>
        /// Name of administrator that acknowledged alert
        /// </summary>
        [Description("Name of administrator that acknowledged alert")]
        public string Administrator { get; set; }
        /// <summary>
        /// Message given by administrator when acknowledging alert
        /// </summary>
        [Description("Message given when acknowledged")]
        public string Message { get; set; }
    }

    /// <summary>
    /// One open requirement. Every member is optional, so a requirement may name a specific
    /// administrator, a group, a permission or a mix, with a display name beside each nullable ID.
    /// </summary>
    public class AlertHistoryRequirement
    {
        /// <summary>
        /// Optional required administrator ID to fulfill requirement
        /// </summary>
        [Description("Optional unique ID of administrator required to acknowledge")]
        public int? AdministratorId { get; set; }
        /// <summary>
        /// Name of Administrator requirement that still needs to be fulfilled
        /// </summary>
        [Description("Name of administrator required to acknowledge")]
        public string Administrator { get; set; }
        /// <summary>
        /// Optional required Administrator group id to fulfill requirement
        /// </summary>
        [Description("Optional unique ID of group required to acknowledge")]
        public int? AdministratorGroupId { get; set; }
        /// <summary>
        /// Name of administrator group that still needs to be fulfilled
        /// </summary>
        [Description("Name of administrator group required to acknowledge")]
        public string AdministratorGroup { get; set; }
        /// <summary>
        /// Optional required permission that administrator must have to be fulfill requirement
        /// </summary>
        [Description("Permission required to acknowledge")]
        public string AdministratorPermission { get; set; }
    }

    /// <summary>
    /// Row used to generate csv file for Alert History Report
    /// </summary>
    public class AlertHistoryCSV
    {
        /// <summary>
        /// Time of the alert row; the acknowledgement's own time goes in AcknowledgementDate.
        /// </summary>
        public DateTime Date { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The acknowledgement fields are nullable or reference types, so a row for an alert with
        /// no acknowledgement leaves all four null.
        /// </summary>
        public DateTime? AcknowledgementDate { get; set; }
        /// <summary>
        /// Nullable here, although AlertHistoryAcknowledgment.AdministratorId is a plain int, so a
        /// row without an acknowledgement shows no ID instead of 0.
        /// </summary>
        public int? AcknowledgementAdminId { get; set; }
        public string AcknowledgementAdmin { get; set; }
        public string AcknowledgementMessage { get; set; }
    }

    /// <summary>
    /// Row used to generate PDF file for Alert History Report
    /// </summary>
    public class AlertHistoryPDF
    {
        /// <summary>
        /// Same members as AlertHistoryCSV, but a change to one type does not carry over to the
        /// other, so both need editing to keep CSV and PDF output alike.
        /// </summary>
        public DateTime Date { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// As in the CSV row, all acknowledgement fields stay null for an alert that was never
        /// acknowledged.
        /// </summary>
        public DateTime? AcknowledgementDate { get; set; }
        public int? AcknowledgementAdminId { get; set; }
        public string AcknowledgementAdmin { get; set; }
        public string AcknowledgementMessage { get; set; }
    }
}
