/*
 * Notification report request and response. The request is a date range with no extra filters,
 * split into four empty format classes, and the response pages NotificationHistory rows. Each row
 * keeps a notification's identity, title, message, site, customer and partition, its camera
 * association, and both UTC and local times.
 */
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using System;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Reports
{
	/// <summary>
	/// Adds nothing to DateRangeReport, so the start and stop dates, time zone and shared options
	/// are the only inputs.
	/// </summary>
	public class NotificationReportBase : DateRangeReport
	{
    }
	
	/// <summary>
	/// Notification report all possible formats
	/// </summary>
    public class NotificationReport : NotificationReportBase
	{
	}

    /// <summary>
    /// Notification report in csv format
    /// </summary>
    public class NotificationReportCSV : NotificationReportBase
    {
    }

    /// <summary>
    /// Notification report in html format
    /// </summary>
    public class NotificationReportHTML : NotificationReportBase
    {
    }

    /// <summary>
    /// Notification report in pdf format
    /// </summary>
    public class NotificationReportPDF : NotificationReportBase
    {
    }

    /// <summary>
    /// Response for notification report
    /// </summary>
    public class NotificationReportResponse : ReportResponse<NotificationHistory>
    {
    }
    /// <summary>
    /// Uses the same member names as AccessHistory for the fields it shares, including the
    /// NotificiationIdentifier spelling, but has no device, user or card fields. LocalTime and
    /// UtcTime are stored separately; neither is computed from the other here.
    /// </summary>
    public class NotificationHistory
    {

        /// <summary>
        /// The friendly name of the device with the camera association (eg - door,input,panel)
        /// </summary>
        public string CameraAssociationDevice { get; set; }
        /// <summary>
        /// The time on the camera at the time of the event (only if applicable)
        /// </summary>
        public string CameraAssociationTime { get; set; }
        /// <summary>
        /// Indicates whether this event has a camera snapshot
        /// </summary>
        public bool HasSnapshot { get; set; }
        /// <summary>
        /// The id of customer this notification is assigned to
        /// </summary>
        public int CustomerId { get; set; }
        /// <summary>
        /// The id of partition this notification occurred on
        /// </summary>
        public int PartitionId { get; set; }
        /// <summary>
        /// The unique id of the Notification
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Local time event occurred
        /// </summary>
        public DateTime LocalTime { get; set; }
        /// <summary>
        /// Message of Notification
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Notification Key
        /// </summary>
        public string NotificiationIdentifier { get; set; }
        /// <summary>
        /// Event description
        /// </summary>
        public string EventDescription { get; set; }
        /// <summary>
        /// Site Name at the time of the event
        /// </summary>
        public string SiteName { get; set; }
        /// <summary>
        /// Title of Notification
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// UTC time Notification occurred
        /// </summary>
        public DateTime UtcTime { get; set; }
    }
}
