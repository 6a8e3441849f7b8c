/*
 * Serves two kinds of report: user time tracking and alert history. For time tracking, the
 * requested entry and exit reader ids are validated and narrowed to readers the session may see.
 * Matching in/out rows are fetched from the database, grouped into one entry per user, sorted by
 * first and last name and paged in memory. The JSON, CSV and HTML alert-history endpoints all go
 * through BuildAlertHistoryQuery, which narrows administrators and partitions to what the session
 * is permitted to see and filters by alert status. CSV flattens each alert into acknowledgement
 * and requirement rows, while HTML renders them nested under the alert. Every endpoint calls
 * CorrectParameterDates before building its query, because the builders read StartDate.Value and
 * StopDate.Value.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
	using ProtectorNet.Database.SQL;
	using ProtectorNet.MultiTenant;
	using ProtectorNet.Notifications;

	public partial class ReportsController : SydeRo
	{
		[HttpGet("/api/Reports/UserTimeTracking")]
		[RequiresAccessToAnyPartition(Permissions.Reporting_UserTimeTracking)]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<UserTimeTrackingReportResponse>> UserTimeTracking([FromQuery] UserTimeTrackingReport request, [FromQuery] List<int> inReaderIds, [FromQuery] List<int> outReaderIds)
		{
			var db = await GetDb();
			// The session is needed by the permission filters on the reader queries below.
			var session = await GetAdminSession();

			// Validation works on the raw id lists, so a request with one list missing or with
			// overlapping lists fails before any reader lookup.
			var inRulesValidationResult = ValidateTimeTrackingReaders(inReaderIds, outReaderIds);
			if (inRulesValidationResult != null)
			{
				return await ReturnValidationError(request, new[] { inRulesValidationResult });
			}

			// This must run before BuildUserTrackingQuery, which dereferences StartDate.Value and
			// StopDate.Value.
			CorrectParameterDates(request);

			// Keeps only requested readers that are not soft-deleted and sit on panels the session
			// may view for this report; ids the session cannot see are dropped without an error.
			var inReaders = await (db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted().Where(a => inReaderIds.Contains(a.Id))).ToListAsync();
			var outReaders = await (db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking).SelectMany(a => a.Readers).FilterSoftDeleted().Where(a => outReaderIds.Contains(a.Id))).ToListAsync();

			// If ids were requested but every in reader or every out reader was filtered out, the
			// result is empty. Passing the emptied lists on would select the query overload with
			// no reader filter. For example, in [3] and out [7] with reader 7 not visible gives no
			// rows, not a report over all readers. Validation ensures a non-empty in list comes
			// with a non-empty out list.
			var sqlResults = (inReaderIds?.Count > 0 && (inReaders.Count == 0 || outReaders.Count == 0))
				? Enumerable.Empty<UserTimeTrackingSqlEntry>()
				: await BuildUserTrackingQuery(db, request, inReaders.Select(a => a.Id).ToList(), outReaders.Select(a => a.Id).ToList());

			// Each SQL row is one in/out pair. Grouping by UserId gives one entry per user, with
			// card, name and role flags taken from the group's first row and every row kept as a
			// time entry.
			var results = sqlResults.ToList().GroupBy(a => a.UserId).Select(a => new UserTimeTrackingEntry()
			{
				CardNumber = a.First().CardNumber,
				SiteCode = a.First().SiteCode,
				FirstName = a.First().FirstName,
				LastName = a.First().LastName,
				IsMaster = a.First().IsMaster,
				IsSecurity = a.First().IsSecurity,
				IsSupervisor = a.First().IsSupervisor,
				UserId = a.Key,
				Entries = a.Select(b => new UserTimeTrackingEntry.UserTimeTrackingTimeEntry()
				{
					Hours = b.Hours,
					InTime = b.InTime,
					OutTime = b.OutTime
				}).ToList()
			}).AsQueryable();

			// Pages are counted before paging. For example, 45 users with PageSize 20 gives
			// ceiling(2.25) = 3 pages, and no users leaves 0 pages.
			var totalRecords = results.Count();
			var totalPages = 0;
			if (totalRecords > 0)
				totalPages = (int)Math.Ceiling((double)totalRecords / request.PageSize);

			// Sorting and paging happen on the in-memory list. CurrentPage is 1-based, so page 3
			// with size 20 skips 40 users.
			results = this.HandleOrderBy(results, new List<OrderBy>() { new OrderBy() { Column = "FirstName" }, new OrderBy() { Column = "LastName" } })
						.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

			return Ok(new UserTimeTrackingReportResponse()
			{
				TotalPages = totalPages,
				CurrentPage = request.CurrentPage,
				PageSize = request.PageSize,
				Results = results.ToList()
			});
		}

		/// <summary>
		/// Returns null when both lists are empty, meaning an unfiltered report. Returns a
		/// required-field error when only one list is supplied, and a conflict error when any id
		/// appears in both lists.
		/// </summary>
		private ValidationResult ValidateTimeTrackingReaders(List<int> inReaders, List<int> outReaders)
		{
			if ((inReaders == null || inReaders.Count == 0) && (outReaders == null || outReaders.Count == 0))
			{
				return null;
			}
			else if (inReaders == null || inReaders.Count == 0)
			{
				return new ValidationResult(Validation.InReadersRequired);
			}
			else if (outReaders == null || outReaders.Count == 0)
			{
				return new ValidationResult(Validation.OutReadersRequired);
			}
			else
			{
				if (inReaders != null && outReaders != null)
				{
					foreach (var inReader in inReaders)
					{
						// A reader in both lists would count as both an entry and an exit. The
						// first overlap found ends the check.
						if (outReaders.Where(a => a == inReader).Any())
						{
							return new ValidationResult(Validation.ReaderInOutConflict);
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// When both lists are empty, the overload without reader lists is used, covering all
		/// readers. Otherwise both lists are passed.
		/// </summary>
		private async Task<IEnumerable<UserTimeTrackingSqlEntry>> BuildUserTrackingQuery(MainDatabaseContext db, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds)
		{
			if ((inReaderIds == null || inReaderIds.Count == 0) && (outReaderIds == null || outReaderIds.Count == 0))
			{
				return await _databaseOperations.UserTimeTracking(db.Database.GetDbConnection(), request.StartDate.Value, request.StopDate.Value, request.AllowOvernight);
			}
			else
			{
				return await _databaseOperations.UserTimeTracking(db.Database.GetDbConnection(), request.StartDate.Value, request.StopDate.Value, inReaderIds, outReaderIds, request.AllowOvernight);
			}
		}

		/// <summary>
		/// Builds one table section per user: a sub-header with the site-card label and
		/// HTML-encoded name, one row per in/out entry, and a subtotal row using row.Total. A
		/// grand-total footer follows, and the result is substituted into the wrapper at the
		/// [[[CONTENT]]] marker, matched case-insensitively.
		/// </summary>
		private string GenerateHtmlContent(string reportName, params UserTimeTrackingEntry[] configItems)
		{

			var htmlWrapper = GetHTMLWrapper(reportName);

			var content = new StringBuilder();

			content.Append("<tr class='header'>");
			content.Append("<th class='left'>&nbsp;</th>");
			content.Append("<th class='left'>&nbsp;</th>");
			content.Append("<th class='left'>" + Reporting.Column_EntryTime + "</th>");
			content.Append("<th class='left'>" + Reporting.Column_ExitTime + "</th>");
			content.Append("<th class='center'>" + Reporting.Column_Total + "</th>");
			content.Append("</tr>");

			foreach (var row in configItems)
			{
				content.Append("<tr class='sub-header'>");
				// Site code and card number are joined by a hyphen, with a missing part left
				// blank. Site 12 with no card number gives "12-".
				content.Append("<td class='left'>" + ((row.SiteCode.HasValue) ? row.SiteCode.ToString() : "") + "-" + ((row.CardNumber.HasValue) ? row.CardNumber.ToString() : "") + "</td>");
				content.Append("<td class='left'>" + WebUtility.HtmlEncode(row.FirstName) + " " + WebUtility.HtmlEncode(row.LastName) + "</td>");
				content.Append("<td colspan='3'>&nbsp;</td>");
				content.Append("</tr>");

				foreach (var entry in row.Entries)
				{
					content.Append("<tr>");
					content.Append("<td>&nbsp;</td>");
					content.Append("<td>&nbsp;</td>");
					content.Append("<td class='left'>" + entry.InTime.ToString() + "</td>");
					content.Append("<td class='left'>" + entry.OutTime.ToString() + "</td>");
					content.Append("<td class='center'>" + entry.Hours.ToString() + "</td>");
					content.Append("</tr>");
				}

				content.Append("<tr class='sub-footer'>");
				content.Append("<td colspan='3'></td>");
				content.Append("<td class='right'>" + Reporting.Column_Total + "</td>");
				content.Append("<td class='center'>" + row.Total.ToString() + "</td>");
				content.Append("</tr>");

			}

			content.Append("<tr class='footer'>");
			content.Append("<td colspan='3'>&nbsp;</td>");
			content.Append("<td class='right'>" + Reporting.Content_AllTotals + "</td>");
			// The grand total sums each user's Total; with no users it is 0.
			content.Append("<td class='center'>" + configItems.Sum(a => a.Total).ToString() + "</td>");
			content.Append("</tr>");

			return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString(), StringComparison.CurrentCultureIgnoreCase);
		}

		[HttpGet("/api/Reports/AlertHistory")]
		[RequiresAccessToAnyPartition(Permissions.Reporting_AlertHistory)]
		[LiceningBlockedGetRequestFilter]
		public async Task<ActionResult<ReportResponse<AlertHistory>>> AlertHistory([FromQuery] AlertHistoryReport request, int[] partitionIds)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// BuildAlertHistoryQuery reads StartDate.Value and StopDate.Value, so the dates are
			// corrected first.
			CorrectParameterDates(request);

			return await BuildAlertHistoryQuery(request, session, db, partitionIds);
		}

		[HttpGet("/api/Reports/AlertHistory/CSV")]
		[RequiresAccessToAnyPartition(Permissions.Reporting_AlertHistory)]
		[LiceningBlockedGetRequestFilter]
		public async Task<IActionResult> AlertHistoryCSV([FromQuery] AlertHistoryReportCSV request, int[] partitionIds)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			// Stored times are UTC and are converted to this zone when each CSV cell is written.
			var tzInfo = request.TimeZone.FindTimeZoneByStandardName();

			var query = await BuildAlertHistoryQuery(request, session, db, partitionIds);

			var results = new List<AlertHistoryCSV>();
			// Flattens each alert into one row per acknowledgement, carrying its time, message and
			// administrator, plus one row per requirement with only the alert date and message. An
			// alert with neither produces no CSV row.
			foreach (var alert in query.Results)
			{
				foreach (var acknowledgement in alert.Acknowledgements)
					results.Add(new AlertHistoryCSV()
					{
						Date = alert.Date,
						Message = alert.Message,
						AcknowledgementDate = acknowledgement.AcknowledgedOn,
						AcknowledgementMessage = acknowledgement.Message,
						AcknowledgementAdminId = acknowledgement.AdministratorId,
						AcknowledgementAdmin = acknowledgement.Administrator
					});

				foreach (var requirement in alert.Requirements)
					results.Add(new AlertHistoryCSV()
					{
						Date = alert.Date,
						Message = alert.Message
					});
			}

			// Headers and cell expressions pair by position, five of each. Dates are converted
			// from UTC to tzInfo and formatted with the session's date format and 24-hour setting,
			// and a missing acknowledgement date becomes an empty cell.
			var output = this.GenerateCSVContent(results,
				new[] { Reporting.Column_Time, Reporting.Column_Message, Reporting.Column_AckTime, Reporting.Column_AckAdmin, Reporting.Column_AckMessage },
				new Expression<Func<AlertHistoryCSV, string>>[] {
					a => TimeZoneInfo.ConvertTime(a.Date, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
					a => a.Message,
					a => a.AcknowledgementDate.HasValue ? TimeZoneInfo.ConvertTime(a.AcknowledgementDate.Value, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)) : "",
					a => a.AcknowledgementAdmin,
					a => a.AcknowledgementMessage });

			return new FileContentResult(output, "application/csv")
			{
				FileDownloadName = await GenerateFileName(Reporting.File_AlertActivity, "csv", request)
			};
		}

		[HttpGet("/api/Reports/AlertHistory/HTML")]
		[RequiresAccessToAnyPartition(Permissions.Reporting_AlertHistory)]
		[LiceningBlockedGetRequestFilter]
		public async Task<IActionResult> AlertHistoryHTML([FromQuery] AlertHistoryReportHTML request, int[] partitionIds)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			CorrectParameterDates(request);

			var tzInfo = request.TimeZone.FindTimeZoneByStandardName();

			var query = await BuildAlertHistoryQuery(request, session, db, partitionIds);

			var htmlContent = await GenerateHtmlContent<AlertHistory>(Reporting.Title_AlertHistory, tzInfo, query.Results.ToArray());

			using (var ms = new MemoryStream())
			{
				// AutoFlush pushes the written text into the MemoryStream immediately, so
				// ms.ToArray() sees it. The return happens inside the using block, before the
				// writer would be disposed and flushed.
				using (var writer = new StreamWriter(ms) { AutoFlush = true })
				{
					writer.Write(htmlContent);
					return new FileContentResult(ms.ToArray(), "text/html")
					{
						FileDownloadName = await GenerateFileName(Reporting.File_AlertActivity, "html", request)
					};
				}
			}
		}

		private async Task<ReportResponse<AlertHistory>> BuildAlertHistoryQuery(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds)
		{
			// Administrator ids the session may view for this report. Selected ids outside this
			// set are silently dropped: selected [1,5] with possible [1,2] gives [1].
			var possibleAdmins = await (db.Administrators.FilterSoftDeleted()
				.FilterGlobalByPermission(session, Permissions.View_Administrators, Permissions.Reporting_AlertHistory)
				.Select(e => e.Id)).ToListAsync();

			// Partitions the session holds the alert-history permission on. They go in the options
			// as PartitionIds, separately from the partitionIds given in the request.
			var possiblePartitions = await (db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_AlertHistory).Select(a => a.Id)).ToListAsync();

			var selectedAdmins = request.SelectedAdministrators.Where(e => possibleAdmins.Contains(e));

			return await ReportHelpers.BuildRawQuery<AlertHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db, new OldReportOptions(selectedAdmins, request.NotificationTypes, request.OrderBy)
			{
				PartitionIds = possiblePartitions,
				StartDate = request.StartDate.Value,
				EndDate = request.StopDate.Value,
				TimeZone = request.TimeZone,
				ApplyMetaData = false,
				CurrentPage = request.CurrentPage,
				PageSize = request.PageSize,
				DeviceType = ReportDeviceType.Alerts,
				Filter = query =>
				{
					// Active means no expiry or a future expiry, with requirements still
					// outstanding. Complete means no requirements remain, whatever the expiry.
					// Expired means the expiry has passed with requirements remaining, so an alert
					// without an expiry is never Expired. Any other status applies no filter.
					return request.Status switch
					{
						AlertStatus.Active => query.Where(e => (!e.AlertNotification.ExpiresOn.HasValue || e.AlertNotification.ExpiresOn > DateTime.UtcNow)
							&& e.AlertNotification.Requirements.Count > 0),
						AlertStatus.Complete => query.Where(e => e.AlertNotification.Requirements.Count == 0),
						AlertStatus.Expired => query.Where(e => e.AlertNotification.ExpiresOn < DateTime.UtcNow && e.AlertNotification.Requirements.Count > 0),
						_ => query,
					};
				}
			}, a => new AlertHistory()
			{
				Id = a.Id,
				Date = a.UtcTime,
				NotificationType = a.StateType,
				StateValues = a.StateVal,
				PartitionId = a.PartitionId,
				Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
				CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
				CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,

				AlertRuleId = a.AlertNotification.AlertRuleId,
				AlertPriority = a.AlertNotification.AlertRule.AlertPriority,
				AlertMessage = a.AlertNotification.AlertRule.Message,
				ExpiresOn = a.AlertNotification.ExpiresOn,
				Acknowledgements = a.AlertNotification.Acknowledgements.Select(e => new AlertHistoryAcknowledgment()
				{
					AdministratorId = e.AdministratorId,
					Administrator = e.Administrator.Name,
					AcknowledgedOn = e.AcknowledgedOn,
					Message = e.Message
				}).ToList(),
				Requirements = a.AlertNotification.Requirements.Select(e => new AlertHistoryRequirement()
				{
					AdministratorId = e.AdministratorId,
					Administrator = e.AdministratorId.HasValue ? e.Administrator.Name : "",
					AdministratorGroupId = e.RuleGroupId,
					AdministratorGroup = e.RuleGroupId.HasValue ? e.RuleGroup.Name : "",
					AdministratorPermission = e.AdministratorPermission
				}).ToList()
			});
		}

		/// <summary>
		/// Renders each alert as a sub-header with its local time and encoded message. Under it
		/// come one row per acknowledgement, with time, administrator and message, and one row of
		/// dashes per outstanding requirement. The [[[CONTENT]]] marker here is matched
		/// case-sensitively, unlike the time-tracking version.
		/// </summary>
		private async Task<string> GenerateHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, params AlertHistory[] configItems)
		{
			var htmlWrapper = GetHTMLWrapper(reportName);

			// The session supplies the date format and 24-hour setting used for every timestamp
			// below.
			var session = await GetAdminSession();

			var content = new StringBuilder();

			content.Append("<tr class='header'>");
			content.Append("<th class='left'>&nbsp;</th>");
			content.Append("<th class='left'>&nbsp;</th>");
			content.Append("<th class='left'>" + Reporting.Column_AckTime + "</th>");
			content.Append("<th class='left'>" + Reporting.Column_AckAdmin + "</th>");
			content.Append("<th class='left'>" + Reporting.Column_AckMessage + "</th>");
			content.Append("</tr>");

			foreach (var row in configItems)
			{
				content.Append("<tr class='sub-header'>");
				// Alert times are stored in UTC and shown in the zone the request asked for.
				content.Append("<td>" + TimeZoneInfo.ConvertTime(row.Date, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)) + "</td>");
				content.Append("<td>" + WebUtility.HtmlEncode(row.Message) + "</td>");
				content.Append("<td colspan='3'></td>");
				content.Append("</tr>");

				foreach (var ack in row.Acknowledgements)
				{
					content.Append("<tr>");
					content.Append("<td colspan='2'></td>");
					content.Append("<td>" + TimeZoneInfo.ConvertTime(ack.AcknowledgedOn, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)) + "</td>");
					content.Append("<td>" + WebUtility.HtmlEncode(ack.Administrator) + "</td>");
					content.Append("<td>" + WebUtility.HtmlEncode(ack.Message) + "</td>");
					content.Append("</tr>");
				}

				// Requirements are shown only as placeholder dashes; their administrator and group
				// details are not rendered.
				foreach (var ack in row.Requirements)
				{
					content.Append("<tr>");
					content.Append("<td colspan='2'></td>");
					content.Append("<td>--</td>");
					content.Append("<td>--</td>");
					content.Append("<td>--</td>");
					content.Append("</tr>");
				}
			}

			return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString());
		}
	}
}
