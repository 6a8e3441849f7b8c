/*
 * Serves door activity and user activity reports, each as a paged JSON result, a CSV download and
 * an HTML download. Every endpoint gets the database context and admin session, passes the request
 * through CorrectParameterDates, then calls a shared builder, so all three forms of a report
 * filter rows the same way. The two file exports first set the request to page 1 with a page size
 * of int.MaxValue, so the single page holds every matching row. Columns are then produced by
 * selector lambdas that convert each UTC time into the request's time zone and format it using the
 * session's date preferences.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Reports;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.ReportsService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public partial class ReportsController : SydeRo
	{

		/// <summary>
		/// The attribute only requires Reporting_DoorActivity in some partition; which doors may
		/// actually appear is decided per door in BuildDoorActivityQuery.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
		[HttpGet("/api/Reports/DoorActivity")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<DoorActivityReportResponse>> DoorActivity([FromQuery] DoorActivityReport request,
			[FromQuery] List<int> selectedDoors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			// Runs before the builder so the query reads the adjusted request dates.
			CorrectParameterDates(request);

			ReportResponse<AccessHistory> resp = await BuildDoorActivityQuery(request, session, db, partitionIds, selectedDoors, orderBy, notificationTypes, includeDeleted);

			return new OkObjectResult(
				new DoorActivityReportResponse
				{
					TotalPages = resp.TotalPages,
					CurrentPage = resp.CurrentPage,
					PageSize = resp.PageSize,
					Results = resp.Results
				});
		}

		/// <summary>
		/// Filters the same way as DoorActivity and returns every matching row as one CSV file.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
		[HttpGet("/api/Reports/DoorActivity/CSV")]
		[LiceningBlockedGetRequestFilter]
		public async Task<IActionResult> DoorActivityCSV([FromQuery] DoorActivityReportCSV request,
			[FromQuery] List<int> selectedDoors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			// The same time zone is used for every row's time column, so all times in one export
			// share one offset.
			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			// Overwriting the paging fields makes the builder return the whole result in one page,
			// so the export has no page limit of its own.
			request.CurrentPage = 1;
			request.PageSize = int.MaxValue;

			ReportResponse<AccessHistory> results = await BuildDoorActivityQuery(request, session, db, partitionIds, selectedDoors, orderBy, notificationTypes, includeDeleted);

			// The header array and the selector lambdas are matched by position, with seven of
			// each, so adding or reordering a column means changing both. The Floor column is
			// filled from ReaderName. The card column joins site code and card number: site code
			// 12 and card 3456 give "12-3456", and a row with no card number gives null.
			var output = GenerateCSVContent(results.Results,
				new[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Door, Reporting.Column_Floor, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
				x => TimeZoneInfo.ConvertTime(x.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
				x => x.SiteName,
				x => x.Doorname,
				x => x.ReaderName,
				x => x.UserName,
				x => x.CardNumber != null ? $"{x.SiteCode}-{x.CardNumber}" : null,
				x => x.Message
			);

			return new FileContentResult(output, "application/csv")
			{
				FileDownloadName = await GenerateFileName(Reporting.File_DoorActivity, "csv", request)
			};
		}

		[ServiceReturnType(typeof(OkObjectResult))]
		[HttpGet("/api/Reports/DoorActivity/HTML")]
		[LiceningBlockedGetRequestFilter]
		[RequiresAccessToAnyPartition(Permissions.Reporting_DoorActivity)]
		public async Task<IActionResult> DoorActivityHTML([FromQuery] DoorActivityReportHTML request,
			[FromQuery] List<int> selectedDoors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			// Used both for the report's date range in the header and for each row's time.
			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			request.CurrentPage = 1;
			request.PageSize = int.MaxValue;

			ReportResponse<AccessHistory> results = await BuildDoorActivityQuery(request, session, db, partitionIds, selectedDoors, orderBy, notificationTypes, includeDeleted);

			// The header range converts StartDate and StopDate from UTC, so both must have values
			// at this point.
			var htmlContent = GenerateHtmlContent(
				Reporting.Title_DoorActivity,
				TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
				TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
				tzInfo,
				results.Results,
				new[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Door, Reporting.Column_Floor, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
				x => TimeZoneInfo.ConvertTime(x.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
				x => x.SiteName,
				x => x.Doorname,
				x => x.ReaderName,
				x => x.UserName,
				x => x.CardNumber != null ? $"{x.SiteCode}-{x.CardNumber}" : null,
				x => x.Message
			);

			using (var ms = new MemoryStream())
			using (var writer = new StreamWriter(ms))
			{
				// Without AutoFlush the writer could still hold buffered text when ToArray runs,
				// and the file would come out short or empty.
				writer.AutoFlush = true;
				writer.Write(htmlContent);

				return new FileContentResult(ms.ToArray(), "text/html")
				{
					FileDownloadName = await GenerateFileName(Reporting.File_DoorActivity, "html", request)
				};
			}
		}

		/// <summary>
		/// Builds the door activity page that all three door endpoints share. Only doors and
		/// partitions the admin may view with Reporting_DoorActivity at AccessLevel.View reach the
		/// query, so a requested door outside that set is dropped rather than rejected.
		/// </summary>
		private async Task<ReportResponse<AccessHistory>> BuildDoorActivityQuery(DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
			int[] partitions, List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes, bool includeDeleted = false)
		{
			// Soft-deleted records are removed at the site, panel and door levels, so a door under
			// a deleted site or panel is left out even if the door itself is not deleted.
			var possibleDoors = await db.Sites.FilterSoftDeleted()
					.SelectMany(a => a.Panels)
					.FilterSoftDeleted()
					.SelectMany(a => a.Doors)
					.FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.View_Doors, Permissions.Reporting_DoorActivity)
					.FilterSoftDeleted()
					.Select(a => a.Id)
					.ToListAsync();

			// Built from AllDoors with only the door-level soft-delete filter, and without
			// Distinct, so a partition appears once for each permitted door in it.
			var possiblePartitions = await db.AllDoors.FilterSoftDeleted()
				.FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.View_Doors, Permissions.Reporting_DoorActivity)
				.Select(a => a.ParentPanel.PartitionId)
				.ToListAsync();

			// Intersects the requested doors with the permitted ones. For example, permitted [3,
			// 5, 8] and selected [5, 9] give [5]. The caller's partitions argument is passed along
			// unchanged, while PartitionIds in the options holds the permitted partitions.
			ReportResponse<AccessHistory> results = await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db,
				new ReportOptions(possibleDoors.Where(a => selectedDoors.Contains(a)).ToList(), notificationTypes, orderBy)
				{
					PartitionIds = possiblePartitions,
					DeviceType = ReportDeviceType.Doors,
					StartDate = request.StartDate.Value,
					EndDate = request.StopDate,
					TimeZone = request.TimeZone,
					ApplyMetaData = request.IncludeMetadata,
					CurrentPage = request.CurrentPage,
					PageSize = request.PageSize,
					IncludeDeletedRecords = includeDeleted
				},
				a => new AccessHistory
				{
					EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
					CustomerId = session.CustomerId,
					CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
					CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
					CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.CardNumber.ToString() : null,
					DoorId = a.DoorNotification != null ? a.DoorNotification.DoorId : 0,
					Doorname = a.DoorNotification != null && a.DoorNotification.Door != null ? a.DoorNotification.Door.Name : null,
					Id = a.Id,
					LocalTime = a.LocalTime,
					Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
					PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
					PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
					PartitionId = a.PartitionId,
					NotificiationIdentifier = a.StateType,
					ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
					ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
					SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
					SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.SiteCode.ToString() : null,
					Title = null,
					UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
					UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
					UtcTime = a.UtcTime,
					Metadata = a.Metadata,
					StateValues = a.StateVal
				});

			return results;
		}

		/// <summary>
		/// The same per-partition permission gate as the door reports, checked against
		/// Reporting_UserActivity.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
		[HttpGet("/api/Reports/UserActivity")]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<UserActivityReportResponse>> UserActivity([FromQuery] UserActivityReport request,
		   [FromQuery] List<int> selectedUsers, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			var baseQuery = await BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

			// Unlike DoorActivity, the page number and page size returned here are copied from the
			// request, not from the builder's result; only TotalPages comes from the query.
			return new OkObjectResult(
				new UserActivityReportResponse
				{
					TotalPages = baseQuery.TotalPages,
					CurrentPage = request.CurrentPage,
					PageSize = request.PageSize,
					Results = baseQuery.Results
				});
		}

		[RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
		[HttpGet("/api/Reports/UserActivity/CSV")]
		[LiceningBlockedGetRequestFilter]
		public async Task<IActionResult> UserActivityCSV([FromQuery] UserActivityReportCSV request,
			[FromQuery] List<int> selectedUsers, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			request.CurrentPage = 1;
			// Page size int.MaxValue puts every matching row on page 1, so the CSV holds the full
			// result.
			request.PageSize = int.MaxValue;

			var baseQuery = await BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

			// Device1 shows the reader name and falls back to the floor name; Device2 shows the
			// door name and falls back to the elevator name. A row with neither name in a pair
			// leaves that column null.
			var output = GenerateCSVContent(baseQuery.Results,
				new[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Device1, Reporting.Column_Device2, Reporting.Column_Message },
				x => TimeZoneInfo.ConvertTime(x.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
				x => x.SiteName,
				x => x.UserName,
				x => x.CardNumber != null ? $"{x.SiteCode}-{x.CardNumber}" : null,
				x => x.ReaderName != null ? x.ReaderName : x.Floorname,
				x => x.Doorname != null ? x.Doorname : x.Elevatorname,
				x => x.Message
			);

			return new FileContentResult(output, "application/csv")
			{
				FileDownloadName = await GenerateFileName(Reporting.File_UserActivity, "csv", request)
			};
		}

		[RequiresAccessToAnyPartition(Permissions.Reporting_UserActivity)]
		[HttpGet("/api/Reports/UserActivity/HTML")]
		[LiceningBlockedGetRequestFilter]
		public async Task<IActionResult> UserActivityHTML([FromQuery] UserActivityReportHTML request,
			[FromQuery] List<int> selectedUsers, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
		{
			MainDatabaseContext db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

			request.CurrentPage = 1;
			request.PageSize = int.MaxValue;

			var baseQuery = await BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

			// The header range converts the request's UTC start and stop dates into the chosen
			// zone, so StopDate must have a value here as well as StartDate.
			var htmlContent = GenerateHtmlContent(
				Reporting.Title_UserActivity,
				TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
				TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
				tzInfo,
				baseQuery.Results,
				new[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Device1, Reporting.Column_Device2, Reporting.Column_Message },
				x => TimeZoneInfo.ConvertTime(x.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
				x => x.SiteName,
				x => x.UserName,
				x => x.CardNumber != null ? $"{x.SiteCode}-{x.CardNumber}" : null,
				x => x.ReaderName != null ? x.ReaderName : x.Floorname,
				x => x.Doorname != null ? x.Doorname : x.Elevatorname,
				x => x.Message
			);

			// The stream is declared outside the try so the finally block can dispose it on every
			// exit, including when GenerateFileName fails.
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();

				using (var writer = new StreamWriter(ms))
				{
					writer.AutoFlush = true;
					writer.Write(htmlContent);

					// ms.ToArray() runs before the using block ends, so the bytes are copied out
					// before the writer closes the stream.
					return new FileContentResult(ms.ToArray(), "text/html")
					{
						FileDownloadName = await GenerateFileName(Reporting.File_UserActivity, "html", request)
					};
				}
			}
			finally
			{
				// By default, disposing the StreamWriter also disposes ms, so this call may run on
				// a stream that is already disposed; a MemoryStream can be disposed more than once
				// without error.
				if (ms != null)
					ms.Dispose();
			}
		}
	}
}
