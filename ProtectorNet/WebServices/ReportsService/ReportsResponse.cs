/*
 * Data shapes for report endpoints: row records, report request types and paged responses. Each
 * report family has a base type derived from DateRangeReport. Its plain, CSV and HTML variants add
 * no members, so all three accept the same filter fields and differ only in their type. Responses
 * derive from ReportResponse<T>, with T set to the row record of that report.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ReportsService;

/// <summary>
/// One access or event history row. The door, elevator, floor, panel, reader and user ids are
/// nullable, so a row can lack them. The input, output, action plan and alarm partition ids are
/// plain ints and read 0 when they are not set.
/// </summary>
public class AccessHistory
{
	public string EventDescription { get; set; }
	public string CameraAssociationDevice { get; set; }
	public string CameraAssociationTime { get; set; }
	public string CardNumber { get; set; }
	public int CustomerId { get; set; }
	public int? DoorId { get; set; }
	public string Doorname { get; set; }
	public int? ElevatorId { get; set; }
	public string Elevatorname { get; set; }
	public int PartitionId { get; set; }
	public int? FloorId { get; set; }
	public string Floorname { get; set; }
	public long Id { get; set; }
	public System.DateTime LocalTime { get; set; }
	public string Message { get; set; }
	public string NotificiationIdentifier { get; set; }
	public int? PanelId { get; set; }
	public string PanelName { get; set; }
	public int? ReaderId { get; set; }
	public string ReaderName { get; set; }
	public string SiteCode { get; set; }
	public string SiteName { get; set; }
	public string Title { get; set; }
	public int? UserId { get; set; }
	public string UserName { get; set; }
	public System.DateTime UtcTime { get; set; }
	public string InputName { get; set; }
	public int InputId { get; set; }
	public string OutputName { get; set; }
	public int OutputId { get; set; }
	public string ActionPlanName { get; set; }
	public int ActionPlanId { get; set; }
	public string AlarmPartitionName { get; set; }
	public int AlarmPartitionId { get; set; }
	/// <summary>
	/// Has no initializer, so it stays null unless it is assigned.
	/// </summary>
	public List<string> Metadata { get; set; }
	public string StateValues { get; set; }
}

/// <summary>
/// Adds no filters of its own, so an action plan activity request carries only what DateRangeReport
/// defines.
/// </summary>
public class ActionPlanActivityReportBase : DateRangeReport
{
}
public class ActionPlanActivityReport : ActionPlanActivityReportBase
{
}

public class ActionPlanActivityReportCSV : ActionPlanActivityReportBase
{
}

public class ActionPlanActivityReportHTML : ActionPlanActivityReportBase
{
}

/// <summary>
/// Uses AccessHistory as its row type, so action plan activity rows have the same fields as access
/// history rows.
/// </summary>
public class ActionPlanActivityReportResponse : ReportResponse<AccessHistory>
{
}

/// <summary>
/// One administrative change entry. Changes and Related have no initializers and are null unless
/// they are filled.
/// </summary>
public class AdministrativeReportRecord
{
	public long Id { get; set; }
	public System.DateTime ChangedOn { get; set; }
	public ProtectorNet.CommonActors.ActivityType Type { get; set; }
	public int AdministratorId { get; set; }
	public string Administrator { get; set; }
	public string LogEntry { get; set; }
	public string IpAddress { get; set; }
	public System.Collections.Generic.List<ProtectorNet.AdminActivity.AdminActivityChange> Changes { get; set; }
	/// <summary>
	/// Related entries hold only a type and a log entry, with no id, time or administrator of their
	/// own.
	/// </summary>
	public System.Collections.Generic.List<SubAdminRecord> Related { get; set; }
}

public class SubAdminRecord
{
	public ProtectorNet.CommonActors.ActivityType Type { get; set; }
	public string LogEntry { get; set; }
}

public class AdministrativeReportBase : DateRangeReport
{
}
public class AdministrativeReport : AdministrativeReportBase
{
}

public class AdministrativeReportCSV : AdministrativeReportBase
{
}

public class AdministrativeReportHTML : AdministrativeReportBase
{
}

/// <summary>
/// The parameterless constructor gives an empty response. The other hands the paging values and
/// rows straight to the ReportResponse base constructor.
/// </summary>
public class AdministrativeReportResponse : ReportResponse<AdministrativeReportRecord>
{
	public AdministrativeReportResponse()
	{
	}

	public AdministrativeReportResponse(int totalPages, int currentPage, int pageSize, List<AdministrativeReportRecord> results)
		: base(totalPages, currentPage, pageSize, results)
	{
	}
}

/// <summary>
/// Every filter here is a reference type or a nullable type, so a filter that is left out stays
/// null.
/// </summary>
public class AlertHistoryReportBase : DateRangeReport
{
	[Description("Optional list of unique Administrator IDs. Filters report to include only these acknowledging admins")]
	public List<int> SelectedAdministrators { get; set; }
	[Description("Optional list of notification types. Filters report to include only notification with these types")]
	public List<string> NotificationTypes { get; set; }
	[Description("Optional status of alert to filter report by")]
	public AlertStatus? Status { get; set; }
	/// <summary>
	/// Has no description, unlike the other fields, and is null when it is omitted.
	/// </summary>
	public List<OrderBy> OrderBy { get; set; }
}

public class AlertHistoryReport : AlertHistoryReportBase
{
}

public class AlertHistoryReportCSV : AlertHistoryReportBase
{
}

public class AlertHistoryReportHTML : AlertHistoryReportBase
{
}

/// <summary>
/// One alert row, combining the notification that matched with its alert rule settings and the
/// acknowledgement state.
/// </summary>
public class AlertHistory
{
	[Description("Unique identifier of Notification")]
	public long Id { get; set; }
	[Description("UTC time of Notification")]
	public System.DateTime Date { get; set; }
	[Description("Type of Notification")]
	public string NotificationType { get; set; }
	[Description("Notification specific values seperated by colon")]
	public string StateValues { get; set; }
	[Description("Unique identifier of Partition")]
	public int PartitionId { get; set; }
	[Description("Notification Message")]
	public string Message { get; set; }
	[Description("Device with camera association")]
	public string CameraAssociationDevice { get; set; }
	[Description("Playback time on camera of Notification")]
	public string CameraAssociationTime { get; set; }
	[Description("Unique identifier of alert rule that matched notification")]
	public int AlertRuleId { get; set; }
	[Description("Priority in which to show alert, highest first")]
	public int AlertPriority { get; set; }
	[Description("Message to show to admin acknowledging alert")]
	public string AlertMessage { get; set; }
	[Description("Optional time when alert can no longer be acknowledged")]
	public System.DateTime? ExpiresOn { get; set; }
	[Description("Previous acknowledgements of alert")]
	public System.Collections.Generic.List<AlertHistoryAcknowledgment> Acknowledgements { get; set; }
	[Description("Outstanding requirements left to be acknowledged")]
	public System.Collections.Generic.List<AlertHistoryRequirement> Requirements { get; set; }
}
/// <summary>
/// One past acknowledgement, kept in AlertHistory.Acknowledgements.
/// </summary>
public class AlertHistoryAcknowledgment
{
	[Description("Time in UTC when alert was acknowledged")]
	public System.DateTime AcknowledgedOn { get; set; }
	[Description("Unique identifier of administrator that acknowledged alert")]
	public int AdministratorId { get; set; }
	[Description("Name of administrator that acknowledged alert")]
	public string Administrator { get; set; }
	[Description("Message given when acknowledged")]
	public string Message { get; set; }
}
