/*
 * Builds report data for notification history, user classes, elevator floor setups and
 * access-group device coverage, always limited to what the admin session's permissions allow.
 * Notification history narrows the requested partitions to those the session may view, then passes
 * them to ReportHelpers.BuildQuery with a projection into NotificationHistory rows. The
 * access-group query loads the permitted doors, groups and elevators, projects partitions with
 * their groups' floors and readers, and then attaches door names in memory. The two HTML
 * generators fill the wrapper's [[[CONTENT]]] placeholder with table rows, and every value passes
 * through HtmlText for encoding.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Data;
using LinqKit;
using System.Data.Common;
using ProtectorNet.AdminActivity;
using Newtonsoft.Json;
using ProtectorNet.Auth;
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
	public partial class ReportQueries : IReportQueries
	{
		private readonly IDatabaseOperations _databaseOperations;
		private readonly MessageGenerator _messageGenerator;
		private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
		private readonly IRuleMetadataManager _ruleMetadataManager;
		private readonly ITimeProvider _timeProvider;
		private readonly IAdminActivityMessageGenerator _adminActivityMessageGenerator;
		private readonly IDateString _dateFormat;
		private readonly IHealthTracker _healthTracker;
		private readonly IPathLocator _pathLocator;

		public ReportQueries(INotificationMetadataProcessor notificationMetadataProcessor,
			MessageGenerator messageGenerator,
			IRuleMetadataManager ruleMetadataManager,
			IDatabaseOperations databaseOperations,
			ITimeProvider timeProvider,
			IHealthTracker healthTracker,
			IDateString dateFormat,
			IAdminActivityMessageGenerator adminActivityMessageGenerator,
			IPathLocator pathLocator)
		{
			_notificationMetadataProcessor = notificationMetadataProcessor;
			_messageGenerator = messageGenerator;
			_ruleMetadataManager = ruleMetadataManager;
			_databaseOperations = databaseOperations;
			_timeProvider = timeProvider;
			_healthTracker = healthTracker;
			_dateFormat = dateFormat;
			_adminActivityMessageGenerator = adminActivityMessageGenerator;
			_pathLocator = pathLocator;
		}

		/// <summary>
		/// StartDate and StopDate must be set, because .Value throws InvalidOperationException on a
		/// null. Paging, ordering, type filtering and deleted-record handling are left to
		/// ReportHelpers.BuildQuery through ReportOptions.
		/// </summary>
		public async Task<ReportResponse<NotificationHistory>> BuildNotificationQuery(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
		{
			//Get all the partitions the session user is allowed to view
			var possiblePartitions = await db.Partitions.FilterSoftDeleted()
				.FilterPartitionByPermission(session, Permissions.Reporting_Notifications)
				.Where(e => partitionIds.Count() == 0 || partitionIds.Contains(e.Id))
				.Select(e => e.Id)
				.ToListAsync();

			// Each record's message is built per row for the session's tenant and language.
			// EventDescription uses the resource key "StateId_" plus the state type, so type 12
			// looks up "StateId_12" and gets null if no such key exists. HasSnapshot is true when
			// the camera association has a snapshot, and otherwise falls back to the camera
			// notification's flag, or false when there is none. SiteName is null if the panel
			// notification, panel or site link is missing.
			return await ReportHelpers.BuildQuery(
				session,
				_notificationMetadataProcessor,
				_ruleMetadataManager,
				possiblePartitions.ToArray(),
				db,
				new ReportOptions(null, notificationTypes, orderBy)
				{
					StartDate = request.StartDate.Value,
					EndDate = request.StopDate.Value,
					TimeZone = request.TimeZone,
					ApplyMetaData = true,
					CurrentPage = request.CurrentPage,
					PageSize = request.PageSize,
					IncludeDeletedRecords = includeDeleted,
					StartAndEndDates = request.StartAndEndDates,
					SkipCount = request.SkipCount
				},
				a => new NotificationHistory
				{
					CustomerId = session.CustomerId,
					CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
					CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
					HasSnapshot = a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot ? true : a.CameraNotification == null ? false : a.CameraNotification.HasSnapshot,
					Id = a.Id,
					LocalTime = a.LocalTime,
					PartitionId = a.PartitionId,
					NotificiationIdentifier = a.StateType,
					EventDescription = Enums.ResourceManager.GetString($"StateId_{a.StateType}"),
					Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
					SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
					UtcTime = a.UtcTime
				});
		}

		/// <summary>
		/// Flags are checked in a fixed order of precedence, Master, Supervisor, Security, then
		/// Standard. A record with both IsMaster and IsSupervisor therefore returns Master, and a
		/// record with no flags set returns Standard.
		/// </summary>
		public string GetUserListClassification(UserListView record)
		{
			if (record.IsMaster)
				return ProtectorNet.Lang.SystemWide.Master;
			else if (record.IsSupervisor)
				return ProtectorNet.Lang.SystemWide.Supervisor;
			else if (record.IsSecurity)
				return ProtectorNet.Lang.SystemWide.Security;
			else
				return ProtectorNet.Lang.SystemWide.Standard;
		}

		/// <summary>
		/// Uses the same precedence as the UserListView overload so that both views label a user
		/// the same way.
		/// </summary>
		public string GetUserListClassification(UsersView record)
		{
			if (record.IsMaster)
				return ProtectorNet.Lang.SystemWide.Master;
			else if (record.IsSupervisor)
				return ProtectorNet.Lang.SystemWide.Supervisor;
			else if (record.IsSecurity)
				return ProtectorNet.Lang.SystemWide.Security;
			else
				return ProtectorNet.Lang.SystemWide.Standard;
		}

		/// <summary>
		/// Grouping relies on configItems arriving ordered by site and then elevator. A header row
		/// is written whenever the value differs from the previous item, so unsorted input repeats
		/// headers. For example, A/E1, A/E1, B/E2 gives the site header A, elevator E1, two floor
		/// rows, then site header B, elevator E2 and one row.
		/// </summary>
		public string GenerateElevatorConfigurationHtmlContent<T>(string reportName, params ElevatorConfigurationEntry[] configItems)
		{
			// Retrieve the HTML wrapper for the report
			var wrapper = GetHTMLWrapper(reportName);

			// Create a StringBuilder to hold the table content
			var tableContent = new StringBuilder();

			// Write the header row
			tableContent.Append("<tr class='header'>");
			// Write the column headers
			tableContent.Append(@"<th class='left'>" + Reporting.Column_Floor + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_TimeZone + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_Reader + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_AssociatedPanel + "</th>");
			tableContent.Append("</tr>");

			// Track the previous grouping values
			string previousSite = null;
			// Both trackers start as null, so the first item always gets headers unless its
			// SiteName or ElevatorName is itself null.
			string previousElevator = null;

			// Iterate over the configuration items
			foreach (var item in configItems)
			{
				// Check if the grouping values have changed
				if (item.SiteName != previousSite)
				{
					// Write the sub-header row for the new site
					tableContent.Append("<tr class='sub-header'>");
					// A colspan of 5 matches the five header columns, so the sub-header spans the
					// full table width.
					tableContent.Append($"<td colspan='5'>");
					tableContent.Append(HtmlText(item.SiteName));
					tableContent.Append("</td>");
					tableContent.Append("</tr>");

					// Copy the site over
					previousSite = item.SiteName;
					previousElevator = null;
				}

				if (item.ElevatorName != previousElevator)
				{
					// Write the sub-header row for the new elevator
					tableContent.Append("<tr>");
					// The localized label is not encoded, while the elevator name that follows it
					// goes through HtmlText.
					tableContent.Append($"<td colspan='5'>" + Reporting.Content_ElevatorCab + ": ");
					tableContent.Append(HtmlText(item.ElevatorName));
					tableContent.Append("</td>");
					tableContent.Append("</tr>");

					// Copy the elevator over
					previousElevator = item.ElevatorName;
				}

				// Write a row for each configuration item
				tableContent.Append("<tr>");
				// Write the column values
				tableContent.Append(@"<td>" + HtmlText(item.FloorName) + "</td>");
				tableContent.Append(@"<td>" + HtmlText(item.FloorTimeZone) + "</td>");
				tableContent.Append(@"<td>" + HtmlText(item.FloorHolidayGroup) + "</td>");
				tableContent.Append(@"<td>" + HtmlText(item.ReaderName) + "</td>");
				tableContent.Append(@"<td>" + HtmlText(item.PanelName) + "</td>");
				tableContent.Append("</tr>");
			}

			// Replace the content placeholder with the table content
			wrapper = wrapper.Replace("[[[CONTENT]]]", tableContent.ToString(), StringComparison.CurrentCultureIgnoreCase);

			// Return the complete HTML report content
			return wrapper;
		}

		/// <summary>
		/// Doors are loaded in full because their reader ids and names are matched in memory after
		/// the main query. Group and elevator ids are loaded as lists, and EF translates their
		/// Contains calls inside the projection into IN filters. The results are ordered by
		/// partition name, groups by name, floors by elevator and then floor name, and readers by
		/// name.
		/// </summary>
		public async Task<List<APGDeviceConfigurationItem>> BuildAPGDeviceConfigurationQuery(MainDatabaseContext db, List<int> validPartIds, IAdminSession session)
		{
			//Get valid doors
			var doors = await db.Doors.FilterSoftDeleted()
				.FilterActorByPermission(session, e => e.ParentPanel!.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.Reporting_Configuration)
				.Where(a => validPartIds.Contains(a.ParentPanel!.PartitionId))
				.ToListAsync();

			// Only undeleted access groups that pass FilterActorByPermission for this session are
			// kept. Their ids restrict AccessGroups in the projection below.
			var validAPGs = await db.AccessPrivilegeGroups.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.None, Permissions.Reporting_Configuration)
				.Select(e => e.Id)
				.ToListAsync();

			//Get valid elevators
			var validElevators = await db.Elevators.FilterSoftDeleted()
				.FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_Configuration)
				.Select(e => e.Id)
				.ToListAsync();

			var results = db.Partitions
				.FilterSoftDeleted()
				.Where(a => validPartIds.Contains(a.Id))
				.Select(a => new APGDeviceConfigurationItem
				{
					PartitionId = a.Id,
					PartitionName = a.Name,
					AccessGroups = a.AccessGroups
					.Where(b => b.DeletedOn == null && validAPGs.Contains(b.Id))
					.Select(b => new APGDeviceConfigurationItem.APGInfo
					{
						Id = b.Id,
						Name = b.Name,
						Floors = b.FloorsAssigned
						.Where(c => c.Floor.DeletedOn == null && c.Floor.Parent.DeletedOn == null && validElevators.Contains(c.Floor.ParentlId))
						.Select(c => new APGDeviceConfigurationItem.APGFloorInfo
						{
							ElevatorId = c.Floor.Parent.Id,
							ElevatorName = c.Floor.Parent.Name,
							FloorId = c.Floor.Id,
							FloorName = c.Floor.Name,
							TimeZoneId = c.UserTimeZone.Id,
							TimeZoneName = c.UserTimeZone.Name
						})
						.OrderBy(c => c.ElevatorName)
						.ThenBy(c => c.FloorName)
						.ToList(),
						Readers = b.ReadersAssigned
						.Where(c => c.Reader.DeletedOn == null)
						.Select(c => new APGDeviceConfigurationItem.APGReaderInfo
						{
							ReaderId = c.Reader.Id,
							ReaderName = c.Reader.Name,
							TimeZoneId = c.UserTimeZone.Id,
							TimeZoneName = c.UserTimeZone.Name
						})
						.OrderBy(c => c.ReaderName)
						.ToList()
					})
					.OrderBy(b => b.Name)
					.ToList()
				});

			// The whole projection, including the nested lists, runs as a single query at this
			// point, and the in-memory door matching below starts from here.
			var resultsList = await results.OrderBy(a => a.PartitionName).ToListAsync();

			foreach (var result in resultsList)
			{
				foreach (var apg in result.AccessGroups)
				{
					//Get readers that still have to/from door ids
					apg.Readers = apg.Readers.Where(e => doors.Any(f => f.InsideReaderId == e.ReaderId || f.OutsideReaderId == e.ReaderId)).ToList();

					foreach (var reader in apg.Readers)
					{
						//Get the entry/exit door for this reader
						var matchingDoor = doors.Where(a => a.InsideReaderId == reader.ReaderId || a.OutsideReaderId == reader.ReaderId).FirstOrDefault();

						if (matchingDoor != null)
						{
							reader.DoorId = matchingDoor.Id;
							reader.DoorName = matchingDoor.Name;
						}
					}
				}
			}

			return resultsList;
		}

		/// <summary>
		/// Rows are flat, with the partition and group names repeated on each row. Within a group,
		/// all reader rows come before all floor rows. A group with no readers and no floors writes
		/// no row at all.
		/// </summary>
		public string GenerateAPGDeviceConfigurationHtmlContent<T>(string reportName, params APGDeviceConfigurationItem[] configItems)
		{
			// Retrieve the HTML wrapper for the report
			var wrapper = GetHTMLWrapper(reportName);

			// Create a StringBuilder to hold the table content
			var tableContent = new StringBuilder();

			// Write the header row
			tableContent.Append("<tr class='header'>"); ;
			tableContent.Append(@"<th class='left'>" + Reporting.Column_Partition + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_AccessGroup + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_DeviceType + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_DeviceName + "</th>");
			tableContent.Append(@"<th class='left'>" + Reporting.Column_UserTimeZone + "</th>");
			tableContent.Append("</tr>");

			// Iterate over the configuration items
			foreach (var item in configItems)
			{
				// Write a row for each configuration item
				foreach (var apg in item.AccessGroups)
				{
					foreach (var reader in apg.Readers)
					{
						tableContent.Append("<tr>");
						tableContent.Append(@"<td>" + HtmlText(item.PartitionName) + "</td>");
						tableContent.Append(@"<td>" + HtmlText(apg.Name) + "</td>");
						// The device type column reuses the localized column captions as its cell
						// text.
						tableContent.Append(@"<td>" + Reporting.Column_Reader + "</td>");
						// The door name appears in parentheses after the reader. A null DoorName
						// encodes to nothing, which leaves empty parentheses.
						tableContent.Append(@"<td>" + HtmlText(reader.ReaderName) + " (" + HtmlText(reader.DoorName) + ")</td>");
						tableContent.Append(@"<td>" + HtmlText(reader.TimeZoneName) + "</td>");
						tableContent.Append("</tr>");
					}

					foreach (var floor in apg.Floors)
					{
						tableContent.Append("<tr>");
						tableContent.Append(@"<td>" + HtmlText(item.PartitionName) + "</td>");
						tableContent.Append(@"<td>" + HtmlText(apg.Name) + "</td>");
						tableContent.Append(@"<td>" + Reporting.Column_Floor + "</td>");
						// The floor is shown with its elevator in parentheses, mirroring the
						// reader and door format above.
						tableContent.Append(@"<td>" + HtmlText(floor.FloorName) + " (" + HtmlText(floor.ElevatorName) + ")</td>");
						tableContent.Append(@"<td>" + HtmlText(floor.TimeZoneName) + "</td>");
						tableContent.Append("</tr>");
					}
				}
			}

			// Replace the content placeholder with the table content
			wrapper = wrapper.Replace("[[[CONTENT]]]", tableContent.ToString(), StringComparison.CurrentCultureIgnoreCase);

			// Return the complete HTML report content
			return wrapper;
		}

		/// <summary>
		/// Encodes any value's string form for HTML. A null value gives null from
		/// WebUtility.HtmlEncode, and StringBuilder appends nothing for it, so the cell is left
		/// empty.
		/// </summary>
		private static string HtmlText(object value)
		{
			return WebUtility.HtmlEncode(value?.ToString());
		}
	}
}
