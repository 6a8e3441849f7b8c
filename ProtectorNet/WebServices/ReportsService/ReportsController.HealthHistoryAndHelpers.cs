/*
 * Serves the health-history report as JSON, CSV and HTML, and provides helpers for date-range
 * correction, ordering, custom-field filtering, file naming and CSV/HTML rendering. Each endpoint
 * loads the database and the admin session. It then rewrites the request's start and stop times
 * from the report time zone to UTC in place, keeps only the type names that parse as
 * HealthIssueType, and passes everything to _reportQueries.BuildHealthHistoryQuery. The CSV and
 * HTML variants flatten each issue's records into one row per record. They convert each UTC time
 * back into the request's zone and format it with the session's date-format and 24-hour settings.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.IO;
using System.Transactions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Microsoft.FeatureManagement;
using System.Net.Mail;
using ProtectorNet.Lang;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        #region HealthHistory

        /// <summary>
        /// Returns the health-history report as structured data, using the same query path as the
        /// CSV and HTML exports.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_Health_Issues)]
        [HttpGet("/api/Reports/HealthHistory")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<ReportResponse<HealthHistory>>> HealthHistory([FromQuery] HealthHistoryReport request, [FromQuery] List<string> types = null, [FromQuery] List<OrderBy> orderBy = null)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Rewrites request.StartDate and StopDate in place to UTC. The request object itself
            // is passed on, so this must run before BuildHealthHistoryQuery or the query would get
            // the unconverted bounds.
            CorrectParameterDates(request);

            // Keeps only the strings that parse as HealthIssueType and silently drops the rest.
            // Enum.TryParse also accepts numeric text, so "3" is kept even if no member has that
            // value.
            var healthTypes = types.Where(e => Enum.TryParse(e, out HealthIssueType type)).Select(e => Enum.Parse<HealthIssueType>(e)).ToList();

            return await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
        }

        /// <summary>
        /// Exports the same health-history data as a downloadable CSV, one line per record rather
        /// than per issue.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_Health_Issues)]
        [HttpGet("/api/Reports/HealthHistory/CSV")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> HealthHistoryCSV([FromQuery] HealthHistoryReportCSV request, [FromQuery] List<string> types = null, [FromQuery] List<OrderBy> orderBy = null)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var healthTypes = types.Where(e => Enum.TryParse(e, out HealthIssueType type)).Select(e => Enum.Parse<HealthIssueType>(e)).ToList();

            CorrectParameterDates(request);
            // The zone is looked up separately here because the query works in UTC, while the CSV
            // shows each time in the zone the caller asked for.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var query = await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
            var results = new List<HealthHistoryCSV>();
            // Flattens the issues into rows and repeats the issue's type on each of its records.
            // For example, two issues with three and two records give five CSV rows.
            foreach (var issue in query.Results)
            {
                foreach (var record in issue.Records)
                {
                    results.Add(new HealthHistoryCSV
                    {
                        Date = record.OccurredOn,
                        Type = issue.Type,
                        Status = record.Status,
                        Message = record.Message,
                        Value = record.Value,
                    });
                }
            }

            // The header names and the selector expressions are matched by position, so a column
            // added to one list needs a selector at the same index in the other.
            var output = GenerateCSVContent(results, new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Type,
                    Reporting.Column_Status,
                    Reporting.Column_Message,
                    Reporting.Column_Value,
                }, a => TimeZoneInfo.ConvertTime(a.Date, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                   a => a.Type.ToString(),
                   a => a.Status.ToString(),
                   a => a.Message,
                   a => a.Value);

            // The cast picks the GenerateFileName overload that takes a date range, so the name
            // carries both the start and the stop time.
            return new FileContentResult(output, "application/csv") { FileDownloadName = await GenerateFileName(Reporting.File_HealthHistory, "csv", (DateRangeReport)request) };
        }

        /// <summary>
        /// Exports the health-history data as a downloadable HTML page built by the
        /// HealthHistory-specific GenerateHtmlContent overload.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_Health_Issues)]
        [HttpGet("/api/Reports/HealthHistory/HTML")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> HealthHistoryHTML([FromQuery] HealthHistoryReportHTML request, [FromQuery] List<string> types = null, [FromQuery] List<OrderBy> orderBy = null)
        {

            var db = await GetDb();
            var session = await GetAdminSession();
            var healthTypes = types.Where(e => Enum.TryParse(e, out HealthIssueType type)).Select(e => Enum.Parse<HealthIssueType>(e)).ToList();

            CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var query = await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
            // The results are passed as an array to fill the params parameter of the async
            // GenerateHtmlContent overload.
            var htmlContent = await GenerateHtmlContent<HealthHistory>(Reporting.Title_HealthHistory, tzInfo, query.Results.ToArray());


            using (var ms = new MemoryStream())
            {
                // AutoFlush makes each Write reach the MemoryStream at once. ms.ToArray is read
                // while the writer is still open, so without it the buffered text could be missing
                // from the file.
                using (var writer = new StreamWriter(ms) { AutoFlush = true })
                {
                    writer.Write(htmlContent);
                    return new FileContentResult(ms.ToArray(), "text/html") { FileDownloadName = await GenerateFileName(Reporting.File_HealthHistory, "html", (DateRangeReport)request) };
                }
            }
        }

        /// <summary>
        /// Builds the health-history HTML table. It renders each record of each issue as a row,
        /// then places the rows into the page returned by GetHTMLWrapper at its [[[CONTENT]]]
        /// marker.
        /// </summary>
        async Task<string> GenerateHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, params HealthHistory[] issues)
        {
            var htmlWrapper = GetHTMLWrapper(reportName);
            var session = await GetAdminSession();
            var content = new StringBuilder();
            // Only four columns are emitted, so the record Value that the CSV export includes does
            // not appear in the HTML table.
            content.Append("<tr class='header'>");
            content.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Time + "</th>");
            content.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Type + "</th>");
            content.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Status + "</th>");
            content.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Message + "</th>");
            content.Append("</tr>");

            foreach (var issue in issues)
            {

                foreach (var record in issue.Records)
                {
                    content.Append("<tr>");
                    // OccurredOn is treated as UTC and converted to tzInfo before formatting with
                    // the session's date style and 24-hour setting.
                    content.Append("<td>" + TimeZoneInfo.ConvertTime(record.OccurredOn, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)) + "</td>");
                    content.Append("<td>" + issue.Type.ToString() + "</td>");
                    content.Append("<td>" + record.Status.ToString() + "</td>");
                    // The message is HTML-encoded so that any markup characters in it are shown as
                    // text rather than parsed into the table.
                    content.Append("<td>" + System.Net.WebUtility.HtmlEncode(record.Message) + "</td>");
                    content.Append("</tr>");
                }
            }

            // The wrapper is expected to contain the literal marker [[[CONTENT]]]. Without it the
            // page is returned with no table rows.
            return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString());
        }
        #endregion
        #region Extra

        /// <summary>
        /// Names a download file as reportName_time.extension. The time is converted from UTC into
        /// timeZone only when both startTime and timeZone are supplied.
        /// </summary>
        async Task<string> GenerateFileName(string reportName, string extension, DateTime? startTime = null, string timeZone = null)
        {
            var session = await GetAdminSession();
            // If either argument is missing, the server's local current time is used instead, and
            // any given startTime is discarded.
            if (startTime.HasValue && !string.IsNullOrEmpty(timeZone))
                startTime = TimeZoneInfo.ConvertTime(startTime.Value, TimeZoneInfo.Utc, SystemTimeZoneHelper.FindTimeZoneByStandardName(timeZone));
            else
                startTime = DateTime.Now;

            // With reportName "Report" and extension "csv", the result is "Report_" followed by
            // the time in the session's title date format, then ".csv".
            return string.Format("{0}_{1}.{2}", reportName, startTime.Value.ToString(_dateFormat.GetTitleDateFormatString(session.DateFormat, session.MilitaryTime)), extension);
        }

        /// <summary>
        /// Names a range-based file as reportName_start_stop.extension, with both bounds converted
        /// from UTC into the range's zone. StartDate and StopDate must have values, or .Value
        /// throws.
        /// </summary>
        async Task<string> GenerateFileName(string reportName, string extension, DateRangeReport dateRange)
        {
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(dateRange.TimeZone);
            var session = await GetAdminSession();

            return string.Format("{0}_{1}_{2}.{3}", reportName,
                   TimeZoneInfo.ConvertTime(dateRange.StartDate.Value, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetTitleDateFormatString(session.DateFormat, session.MilitaryTime)),
                   TimeZoneInfo.ConvertTime(dateRange.StopDate.Value, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetTitleDateFormatString(session.DateFormat, session.MilitaryTime)),
                   extension);
        }

        /// <summary>
        /// Converts only StartDate from the report's zone to UTC. It follows the same steps as
        /// CorrectParameterDates, for report settings that carry no stop date.
        /// </summary>
        private void CorrectParamaterDates(MusterReportBase reportSettings)
        {
            var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            if (timeZone == null)
                throw new InvalidOperationException("Timezone " + reportSettings.TimeZone + " is invalid");
            // A UTC-kind value is first moved to server local time. Its wall-clock fields are then
            // reinterpreted below as time in the report's zone.
            if (reportSettings.StartDate.Value.Kind == DateTimeKind.Utc)
                reportSettings.StartDate = reportSettings.StartDate.Value.ToLocalTime();

            // Pins the wall-clock fields to the zone's standard (base) offset. The seconds are
            // kept and sub-second parts are dropped.
            var startDateOffset = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month, reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute, reportSettings.StartDate.Value.Second, timeZone.BaseUtcOffset);

            // When the pinned time falls in daylight saving, one hour is subtracted from the UTC
            // result to account for the daylight shift.
            if (timeZone.IsDaylightSavingTime(startDateOffset))
                reportSettings.StartDate = startDateOffset.UtcDateTime.AddHours(-1);
            else
                reportSettings.StartDate = startDateOffset.UtcDateTime;
        }

        /// <summary>
        /// Converts the range's start and stop from the report time zone to UTC, writing the
        /// results back onto reportSettings. An unknown zone name throws InvalidOperationException,
        /// and a null StartDate or StopDate throws when .Value is read.
        /// </summary>
        private void CorrectParameterDates(DateRangeReport reportSettings)
        {

            var timeZoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            if (timeZoneInfo == null)
                throw new InvalidOperationException("Timezone " + reportSettings.TimeZone + " is invalid");
            // UTC-kind inputs are moved to server local time first. Unspecified or Local kinds
            // keep their fields as given.
            if (reportSettings.StartDate.Value.Kind == DateTimeKind.Utc)
                reportSettings.StartDate = reportSettings.StartDate.Value.ToLocalTime();
            if (reportSettings.StopDate.Value.Kind == DateTimeKind.Utc)
                reportSettings.StopDate = reportSettings.StopDate.Value.ToLocalTime();

            // Both bounds get the zone's base offset. For example, a base offset of -05:00 turns a
            // wall time of 08:00 into 13:00 UTC.
            var startDateOffset = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month, reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute, reportSettings.StartDate.Value.Second, timeZoneInfo.BaseUtcOffset);
            var stopDateOffset = new DateTimeOffset(reportSettings.StopDate.Value.Year, reportSettings.StopDate.Value.Month, reportSettings.StopDate.Value.Day, reportSettings.StopDate.Value.Hour, reportSettings.StopDate.Value.Minute, reportSettings.StopDate.Value.Second, timeZoneInfo.BaseUtcOffset);

            // Continuing the example, if 08:00 falls in daylight saving, the stored start becomes
            // 12:00 UTC.
            if (timeZoneInfo.IsDaylightSavingTime(startDateOffset))
                reportSettings.StartDate = startDateOffset.UtcDateTime.AddHours(-1);
            else
                reportSettings.StartDate = startDateOffset.UtcDateTime;

            // The stop bound is checked for daylight saving on its own, so a range that crosses a
            // daylight change can get different shifts at each end.
            if (timeZoneInfo.IsDaylightSavingTime(stopDateOffset))
                reportSettings.StopDate = stopDateOffset.UtcDateTime.AddHours(-1);
            else
                reportSettings.StopDate = stopDateOffset.UtcDateTime;

        }

        /// <summary>
        /// Applies a multi-column sort in list order. The first entry uses OrderBy or
        /// OrderByDescending and later entries use ThenBy variants. For example, [Name, Date desc]
        /// gives OrderBy(Name).ThenByDescending(Date). The sort is only composed onto the query and
        /// runs when the query is enumerated.
        /// </summary>
        private IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, List<OrderBy> orderBy)
        {
            var firstColumn = true;
            IOrderedQueryable<T> orderedQuery = null;
            // An empty or null list throws here. Callers must supply at least one column, since
            // orderedQuery would otherwise stay null.
            if (orderBy == null || !orderBy.Any())
                throw new ArgumentNullException("orderBy", "HandleOrderBy requires at least one column");
            foreach (var order in orderBy)
            {
                if (order.Descending)
                    orderedQuery = firstColumn ? baseQuery.OrderByDescending(order.Column) : orderedQuery.ThenByDescending(order.Column);
                else
                    orderedQuery = firstColumn ? baseQuery.OrderBy(order.Column) : orderedQuery.ThenBy(order.Column);

                // After the first pass, orderedQuery holds a value, so the ThenBy branches are
                // safe from then on.
                firstColumn = false;
            }
            return orderedQuery;
        }

        /// <summary>
        /// Narrows a user query to users who have a custom field value matching the given operator.
        /// The query is passed by ref, and each case replaces it with a filtered version.
        /// </summary>
        private void BuildCustomFieldFilter(ref IQueryable<User> query, CustomFieldQuery customField)
        {

            int fieldId;
            // FieldName must be the numeric id of the custom field. If it is empty or not an
            // integer, the query is left unchanged.
            if (string.IsNullOrEmpty(customField.FieldName) || !int.TryParse(customField.FieldName, out fieldId))
                return;

            DateTime startDate, endDate;


            // Every case keeps users for whom Any value has the field id and matches. An operator
            // not listed, or a value that fails its check, leaves the query as it was.
            switch (customField.Operator)
            {

                // Contains, EndsWith and StartsWith are skipped when FieldValue is empty, so a
                // blank search filters nothing.
                case CustomFieldOperator.Contains:
                    if (!string.IsNullOrEmpty(customField.FieldValue))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.Contains(customField.FieldValue)).Any());
                    break;

                case CustomFieldOperator.EndsWith:
                    if (!string.IsNullOrEmpty(customField.FieldValue))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.EndsWith(customField.FieldValue)).Any());
                    break;

                case CustomFieldOperator.Equals:
                    // Equals has no empty check, so an empty or null FieldValue still filters,
                    // matching only values equal to it.
                    query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value == customField.FieldValue).Any());
                    break;

                // The Date operators compare calendar days only. The Time operators compare the
                // full parsed date and time.
                case CustomFieldOperator.EqualsDate:
                    if (DateTime.TryParse(customField.FieldValue, out startDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value).Date == startDate.Date).Any());
                    break;

                case CustomFieldOperator.EqualsTime:
                    if (DateTime.TryParse(customField.FieldValue, out startDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value) == startDate).Any());
                    break;

                case CustomFieldOperator.StartsWith:
                    if (!string.IsNullOrEmpty(customField.FieldValue))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value.StartsWith(customField.FieldValue)).Any());
                    break;

                // StartsOn and EndsOn are inclusive day bounds. A value on the same day as the
                // bound passes.
                case CustomFieldOperator.StartsOn:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value).Date >= startDate.Date).Any());
                    break;

                case CustomFieldOperator.StartsOnTime:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value) >= startDate).Any());
                    break;

                case CustomFieldOperator.EndsOn:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out endDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value).Date <= endDate.Date).Any());
                    break;


                case CustomFieldOperator.EndsOnTime:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out endDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value) <= endDate).Any());
                    break;


                // Between needs both FieldValue and FieldValue2 to parse, and keeps values whose
                // day lies in the inclusive range. For example, bounds on days 1 and 3 keep days
                // 1, 2 and 3.
                case CustomFieldOperator.Between:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate) && DateTime.TryParse(customField.FieldValue2, out endDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value).Date >= startDate.Date && DateTime.Parse(b.Value).Date <= endDate.Date).Any());
                    break;

                case CustomFieldOperator.BetweenTime:
                    if (!string.IsNullOrEmpty(customField.FieldValue) && DateTime.TryParse(customField.FieldValue, out startDate) && DateTime.TryParse(customField.FieldValue2, out endDate))
                        query = query.Where(a => a.CustomFieldValues.Where(b => b.DescriptionFieldId == fieldId && b.Value != null && DateTime.Parse(b.Value) >= startDate && DateTime.Parse(b.Value) <= endDate).Any());
                    break;

            }

        }


        /// <summary>
        /// Renders rows as CSV bytes. Each selector is compiled once up front and then applied to
        /// every item, and the header row is written first.
        /// </summary>
        private byte[] GenerateCSVContent<T>(IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            // The items are enumerated inside a read-uncommitted transaction scope, so a lazily
            // run database query executes under that isolation.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {

                var compledRowData = new Func<T, string>[rowData.Length];

                var i = 0;
                foreach (var data in rowData)
                {
                    compledRowData[i] = data.Compile();
                    i++;
                }
                using (var ms = new MemoryStream())
                {
                    using (var writer = new StreamWriter(ms))
                    {

                        // Header names are joined with commas exactly as given, without the
                        // quoting applied to cell values.
                        writer.WriteLine(string.Join(",", columns));
                        // Each row writes one cell per selector in selector order, with a comma
                        // between cells but none after the last.
                        foreach (var q in query)
                        {
                            i = 0;
                            foreach (var data in rowData)
                            {
                                var val = compledRowData[i].Invoke(q);
                                // Null or empty values write nothing but still get their
                                // separating comma, so the column count stays fixed. Values
                                // containing a comma, double quote or line break are wrapped in
                                // double quotes, with embedded quotes doubled.
                                writer.Write(EscapeApgCsvCell(val));
                                if (i < rowData.Length - 1)
                                    writer.Write(",");
                                i++;
                            }

                            // Data rows end with a bare "\n", while the header line above ends
                            // with WriteLine's environment newline.
                            writer.Write("\n");
                        }
                    }
                    scope.Complete();
                    // ToArray runs after the StreamWriter is disposed. Disposal flushes its
                    // buffered text, and MemoryStream still allows ToArray once closed.
                    return ms.ToArray();

                }
            }

        }

        /// <summary>
        /// Renders any rows into an HTML table. It writes header cells from columns, compiles the
        /// selectors once, and adds one row per item, then places the table into the wrapper built
        /// from the report name, date range and zone.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            var htmlWrapper = GetHTMLWrapper(reportName, startDate, stopDate, timeZone);

            var content = new StringBuilder();
            content.Append("<tr class='header'>");
            // Header names go into the markup as given. Only the cell values below are
            // HTML-encoded.
            foreach(var c in columns)
                content.AppendFormat("<th class='left'>{0}</th>", c);
            content.Append("</tr>");

            var compledRowData = new Func<T, string>[rowData.Length];
            // As in the CSV helper, the items are enumerated inside a read-uncommitted transaction
            // scope.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {

                var i = 0;
                foreach (var data in rowData)
                {
                    compledRowData[i] = data.Compile();
                    i++;
                }
                foreach (var q in query)
                {
                    content.Append("<tr>");
                    i = 0;
                    foreach (var data in rowData)
                    {
                        content.Append("<td>");
                        // Each selector's result is encoded, so text containing angle brackets or
                        // ampersands shows as text in the cell.
                        content.Append(System.Net.WebUtility.HtmlEncode(compledRowData[i].Invoke(q)));
                        content.Append("</td>");
                        i++;
                    }
                    content.Append("</tr>");

                }
                scope.Complete();
                // This replacement ignores case, so any casing of the [[[CONTENT]]] marker in the
                // wrapper is filled.
                return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString(), StringComparison.CurrentCultureIgnoreCase);

            }
        }
        #endregion

    }
}
