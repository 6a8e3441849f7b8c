/*
 * Serves door-configuration and action-plan-activity reports as JSON, HTML or CSV downloads. Each
 * door endpoint keeps only the requested partition ids the admin session may report on and queries
 * configuration rows for those partitions through _databaseOperations. It then keeps rows whose
 * door is not soft-deleted and passes the door-level permission filter, sorted by site and then
 * door name. The action-plan endpoints correct the request dates first and hand filtering and
 * paging to BuildActionPlanHistoryQuery; the file exports force page 1 with an int.MaxValue page
 * size so one page holds every matching row. Export times are converted from UTC into the
 * request's time zone and formatted with the session's date settings.
 */
using ProtectorNet.ModelBinder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using static ProtectorNet.ServiceExtensionHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using LinqKit;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Text;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService;

public partial class ReportsController : SydeRo
{
    /// <summary>
    /// Returns the door configuration rows as JSON, with the same partition and door filtering as
    /// the HTML and CSV exports below.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/Doors")]
    [LiceningBlockedGetRequestFilter]
    public async Task<ActionResult<DoorConfigurationResponse>> DoorConfig([FromQuery]DoorConfigurationReport request, [FromQuery]int[] partitionIds)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // Requested ids the session lacks Reporting_Configuration on are dropped without any
        // error, so partitionIds=[3,5] with rights only on 3 reports partition 3 alone.
        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration)
            .Where(a => partitionIds.Contains(a.Id)).ToListAsync();

        // An empty or absent partitionIds, or one where no id survived the permission filter,
        // gives a PartitionRequired validation error rather than an empty report.
        if (validPartitions == null || validPartitions.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));
        }

        // Only the permission-checked ids reach the raw-connection query, never the caller's
        // partitionIds directly.
        var results = await _databaseOperations.QueryDoorConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a => a.Id).ToArray());

        // A second, door-level pass: a row from an allowed partition still drops out if its door
        // is soft-deleted or fails FilterActorByPermission for View_Doors and
        // Reporting_Configuration.
        var validDoors = await db.Doors.FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.Reporting_Configuration)
                        .Select(e => e.Id).ToListAsync();

        // Rows are sorted by site and then door name, the same order the exports use.
        return new OkObjectResult(new DoorConfigurationResponse
        {
            Results = results.Where(e => validDoors.Contains(e.DoorId))
                                    .OrderBy(a => a.SiteName)
                                    .ThenBy(a => a.DoorName).ToList()
        });
    }

    /// <summary>
    /// Builds the same filtered door list as DoorConfig and returns it as a downloadable HTML file.
    /// </summary>
    [ServiceReturnType(typeof(OkObjectResult))]
    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/Doors/HTML")]
    [LiceningBlockedGetRequestFilter]
    public async Task<IActionResult> DoorConfigHTML([FromQuery] DoorConfigurationReportHtml request, [FromQuery] int[] partitionIds)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration)
            .Where(a => partitionIds.Contains(a.Id)).ToListAsync();

        if (validPartitions == null || validPartitions.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

        var results = await _databaseOperations.QueryDoorConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a => a.Id).ToArray());

        var validDoors = await db.Doors.FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.Reporting_Configuration)
                        .Select(e => e.Id).ToListAsync();

        // This sort is required: GenerateHtmlContent starts a new site sub-header whenever
        // SiteName changes, so unsorted rows would repeat a site's header.
        var resultsOrdered = results.Where(e => validDoors.Contains(e.DoorId))
                            .OrderBy(a => a.SiteName)
                            .ThenBy(a => a.DoorName).ToArray();

        string htmlContent = GenerateHtmlContent<DoorConfigurationEntry>(Lang.Reporting.Title_DoorConfiguration, resultsOrdered);

        // The HTML string is written through a StreamWriter, which defaults to UTF-8 without a
        // byte order mark, and the stream's bytes become the file body.
        using (MemoryStream ms = new())
        {
            using (StreamWriter writer = new(ms))
            {
                // Without AutoFlush the text could still sit in the writer's buffer when
                // ms.ToArray() runs, giving a truncated or empty file.
                writer.AutoFlush = true;
                writer.Write(htmlContent);

                var file = new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(Lang.Reporting.File_DoorConfig, "html")
                };

                // ms.ToArray() copied the bytes already, so disposing the writer and stream after
                // this return leaves the file content intact.
                return file;
            }
        }
    }

    /// <summary>
    /// CSV version of the door report, filtered and sorted like the other two door endpoints.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/Doors/CSV")]
    [LiceningBlockedGetRequestFilter]
    public async Task<IActionResult> DoorConfigCSV([FromQuery] DoorConfigurationReportCSV request, [FromQuery] int[] partitionIds)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration)
            .Where(a => partitionIds.Contains(a.Id)).ToListAsync();

        if (validPartitions == null || validPartitions.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));
        }

        var results = await _databaseOperations.QueryDoorConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a => a.Id).ToArray());

        var validDoors = await db.Doors.FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.Reporting_Configuration)
                        .Select(e => e.Id).ToListAsync();

        var resultsOrdered = results.Where(e => validDoors.Contains(e.DoorId))
                            .OrderBy(a => a.SiteName)
                            .ThenBy(a => a.DoorName).ToArray();

        // The eight header names pair by position with the eight selectors that follow, so adding
        // or reordering a column means editing both lists together. Unlike the HTML version, the
        // CSV has partition and site columns and uses the display-name properties.
        byte[] output = GenerateCSVContent<DoorConfigurationEntry>(resultsOrdered,
                                                                    new string[] { Lang.Reporting.Column_Partition, Lang.Reporting.Column_Site, Lang.Reporting.Column_Door, Lang.Reporting.Column_TimeZone, Lang.Reporting.Column_HolidayGroup, Lang.Reporting.Column_Reader1, Lang.Reporting.Column_Reader2, Lang.Reporting.Column_Panel },
                                                                    a => a.PartitionName, a => a.SiteName, a => a.DoorDisplayName, a => a.DoorTimeZone, a => a.DoorHolidayGroup, a => a.InsideReaderDisplayName, a => a.OutsideReaderDisplayName, a => a.PanelName);

        var file = new FileContentResult(output, "application/csv")
        {
            FileDownloadName = await GenerateFileName(Lang.Reporting.File_DoorConfig, "csv")
        };
        return file;
    }

    /// <summary>
    /// Fills the report template from GetHTMLWrapper with one header row, a site sub-header row
    /// whenever the site changes, and one row per door. For sites A, A, B it emits the header, an A
    /// sub-header, two door rows, a B sub-header and one door row. Input must already be sorted by
    /// site.
    /// </summary>
    private string GenerateHtmlContent<T>(string reportName, params DoorConfigurationEntry[] configItems)
    {
        string htmlContent = GetHTMLWrapper(reportName);

        StringBuilder sb = new StringBuilder();

        sb.Append("<tr class='header'>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_Door + "</th>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_TimeZone + "</th>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_HolidayGroup + "</th>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_Reader1 + "</th>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_Reader2 + "</th>");
        sb.Append("<th class='left'>" + Lang.Reporting.Column_AssociatedPanel + "</th>");
        sb.Append("</tr>");

        // Starting from null makes the first item always open a sub-header, unless that item's
        // SiteName is itself null.
        string currSite = null;

        foreach (DoorConfigurationEntry item in configItems)
        {

            if (item.SiteName != currSite)
            {
                sb.Append("<tr class='sub-header'>");
                // colspan 6 matches the six header columns above; change both together.
                sb.Append("<td colspan='6'>");
                // Data values are HTML-encoded, so names holding characters such as < or & display
                // as text instead of being read as markup.
                sb.Append(WebUtility.HtmlEncode(item.SiteName));
                sb.Append("</td>");
                sb.Append("</tr>");

                currSite = item.SiteName;
            }

            sb.Append("<tr>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.DoorName) + "</td>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.DoorTimeZone) + "</td>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.DoorHolidayGroup) + "</td>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.InsideReaderName) + "</td>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.OutsideReaderName) + "</td>");
            sb.Append("<td>" + WebUtility.HtmlEncode(item.PanelName) + "</td>");
            sb.Append("</tr>");
        }

        // The template marks where the rows go with [[[CONTENT]]]; it is matched ignoring case,
        // and every occurrence is replaced.
        htmlContent = htmlContent.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);

        return htmlContent;
    }

    /// <summary>
    /// Paged JSON view of action-plan history, available only when the ActionControlEngine feature
    /// flag is on.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
    [HttpGet("/api/Reports/ActionPlanActivity")]
    [LiceningBlockedGetRequestFilter]
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]

    public async Task<ActionResult<ActionPlanActivityReportResponse>> ActionPlanActivity([FromQuery] ActionPlanActivityReport request,
                                                                            [FromQuery] List<int> selectedActionPlans,
                                                                            [FromQuery] List<string> notificationTypes,
                                                                            [FromQuery] List<OrderBy>? orderBy,
                                                                            [FromQuery] int[] partitionIds,
                                                                            [FromQuery] bool includeDeleted = false)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        // Runs before the query is built so that BuildActionPlanHistoryQuery sees the corrected
        // dates.
        CorrectParameterDates(request);

        var resp = await BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans, partitionIds, orderBy, notificationTypes, includeDeleted);

        // Copies the paging metadata and the current page of results from the query result.
        return new OkObjectResult(new DoorActivityReportResponse
        {
            TotalPages = resp.TotalPages,
            CurrentPage = resp.CurrentPage,
            PageSize = resp.PageSize,
            Results = resp.Results,
        });
    }

    [ServiceReturnType(typeof(OkObjectResult))]
    [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
    [HttpGet("/api/Reports/ActionPlanActivity/CSV")]
    [LiceningBlockedGetRequestFilter]
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]
    public async Task<IActionResult> ActionPlanActivityCSV([FromQuery] ActionPlanActivityReportCSV request,
                                                            [FromQuery] List<int> selectedActionPlans,
                                                            [FromQuery] List<string> notificationTypes,
                                                            [FromQuery] List<OrderBy>? orderBy,
                                                            [FromQuery] int[] partitionIds,
                                                            [FromQuery] bool includeDeleted = false)
    {
        var db = await GetDb();
        var session = await GetAdminSession();


        CorrectParameterDates(request);

        // The null-forgiving operator assumes the request carries a time zone name; the name is
        // looked up with FindTimeZoneByStandardName.
        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone!);

        // The caller's paging is overridden so a single page of int.MaxValue rows holds the whole
        // filtered history for the export.
        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;

        var baseQuery = await BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans, partitionIds, orderBy, notificationTypes, includeDeleted);
       
        // Each UtcTime is treated as UTC and shifted into tzInfo. For example, 14:00 UTC in a zone
        // at UTC-5 prints as 09:00. The format string comes from the session's DateFormat and
        // MilitaryTime settings.
        byte[] actionPlan = GenerateCSVContent<AccessHistory>(baseQuery.Results,
                                                             new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_ActionPlan, Lang.Reporting.Column_Message },
                                                             a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)), a => a.ActionPlanName, a => a.Message);


        var file = new FileContentResult(actionPlan, "application/csv")
        {
            FileDownloadName = await GenerateFileName(Lang.Reporting.File_ActionPlanActivity, "csv", request)
        };
        return file;
    }

    [ServiceReturnType(typeof(OkObjectResult))]
    [RequiresAccessToAnyPartition(Permissions.Reporting_ActionPlans)]
    [HttpGet("/api/Reports/ActionPlanActivity/HTML")]
    [LiceningBlockedGetRequestFilter]
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]
    public async Task<IActionResult> ActionPlanActivityHTML([FromQuery] ActionPlanActivityReportHTML request,
                                                            [FromQuery] List<int> selectedActionPlans,
                                                            [FromQuery] List<string> notificationTypes,
                                                            [FromQuery] List<OrderBy>? orderBy,
                                                            [FromQuery] int[] partitionIds,
                                                            [FromQuery] bool includeDeleted = false)
    {
        // HTML export of the full action-plan history, built with the same one-page override as
        // the CSV export.
        var db = await GetDb();
        var session = await GetAdminSession();
        CorrectParameterDates(request);


        var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone!);

        request.CurrentPage = 1;
        request.PageSize = int.MaxValue;

        var baseQuery = await BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans, partitionIds, orderBy, notificationTypes, includeDeleted);        

        // Uses the overload that also takes a report period and column selectors. Start and stop
        // dates are converted from UTC into the report zone for the page heading, and .Value
        // throws if either date is still null after CorrectParameterDates.
        string htmlContent = GenerateHtmlContent<AccessHistory>(Lang.Reporting.Title_ActionPlanActivity,
                                                                TimeZoneInfo.ConvertTime(request.StartDate!.Value, TimeZoneInfo.Utc, tzInfo),
                                                                TimeZoneInfo.ConvertTime(request.StopDate!.Value, TimeZoneInfo.Utc, tzInfo),
                                                                tzInfo,
                                                                baseQuery.Results,
                                                                new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_ActionPlan, Lang.Reporting.Column_Message },
                                                                a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)), a => a.ActionPlanName, a => a.Message);

        using (MemoryStream ms = new())
        {
            // AutoFlush is set in the initializer for the same reason as in DoorConfigHTML:
            // ms.ToArray() must see every written byte.
            using (StreamWriter writer = new(ms) { AutoFlush = true })
            {
                writer.Write(htmlContent);
                var file = new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(Lang.Reporting.File_ActionPlanActivity, "html")
                };
                return file;
            }
        }
    }
}
