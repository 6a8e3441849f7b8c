/*
 * Two GET endpoints build HTML reports and return them as downloadable text/html files. The muster
 * report narrows the customer's sites and areas by permission and by the optional site and area
 * filters. It then gets rows through `BuildMusterQuery`, which calls
 * `_databaseOperations.QueryMuster` inside a read-uncommitted transaction scope and applies the
 * custom field filter in memory. The rows are sorted and rendered with times converted from UTC to
 * the requested zone. The time tracking report first checks that every requested in and out reader
 * exists and is visible to the session, then groups the tracking rows per user before rendering.
 * Both start with `GetDb` and `GetAdminSession`, whose results feed every later step.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    using Microsoft.AspNetCore.Authorization;
    using ProtectorNet.Reports;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using ProtectorNet.Database.SQL;
    using ProtectorNet.DateHelpers;
    using ProtectorNet.Db;
    using ProtectorNet.Lang;
    using ProtectorNet.WebAPI.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Transactions;
    using ProtectorNet.CommonActors;
    using Microsoft.FeatureManagement.Mvc;
    using ProtectorNet.Auth.Abstract;

    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
        [HttpGet("/api/Reports/Muster/HTML")]
        [LiceningBlockedGetRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        [FeatureGate(VendorFeatureFlags.MusterReport)]
        public async Task<IActionResult> MusterHTML([FromQuery] MusterReportHTML request, [FromQuery] List<int> areaIds)
        {
            // The session supplies the customer id, the permission checks and the date format
            // settings used further down.
            var db = await GetDb();
            var session = await GetAdminSession();

            // The parsed query is what `BuildMusterQuery` reads for the field name, operator and
            // filter values.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);
            
            // Runs before `request.StartDate` is read by the query and by the report title below.
            CorrectParamaterDates(request);

            // Converts the UTC start date and each row's `LastActivity` into the requested zone
            // for display.
            var tzInfo = ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Limits sites to those in the customer's partitions that are not soft-deleted, and
            // then by the session's site view and user list reporting permissions.
            var query = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Sites)
                .FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);

            // A `SiteId` outside the permitted sites leaves no areas, which ends in the
            // `AreasRequired` error below.
            if (request.SiteId.HasValue)
                query = query.Where(e => e.Id == request.SiteId.Value);
            
            // With no area ids given, every area of the permitted sites is used.
            var areaQuery = query.SelectMany(a => a.Areas);
            if (areaIds != null && areaIds.Count > 0)
                areaQuery = areaQuery.Where(a => areaIds.Contains(a.Id));

            // Reassigning `areaIds` drops requested ids outside the permitted sites. For example,
            // a request for [3, 99] where only area 3 is permitted continues with [3].
            areaIds = areaQuery.Select(a => a.Id).ToList();

            // Empty when no permitted area exists or when none of the requested ids are permitted.
            if (areaIds.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.AreasRequired));

            // Sorting by area, then last name and first name, keeps each area's people together in
            // the HTML.
            var results = (await BuildMusterQuery(db, request, areaIds))
                .OrderBy(a => a.AreaName)
                .ThenBy(a => a.LastName)
                .ThenBy(a => a.FirstName)
                .ToList();

            // The five headers line up in order with the five value selectors. `LastActivity` is
            // formatted using the session's date format and 24-hour setting.
            string htmlContent = GenerateHtmlContent(
                Reporting.Title_MusterReport,
                TimeZoneInfo.ConvertTime(request.StartDate!.Value, TimeZoneInfo.Utc, tzInfo),
                null,
                tzInfo,
                results,
                new string[] { Reporting.Column_Area, Reporting.Column_FirstName, Reporting.Column_LastName, Reporting.Column_Reader, Reporting.Column_LastActivity },
                x => x.AreaName,
                x => x.FirstName,
                x => x.LastName,
                x => x.ReaderName,
                x => TimeZoneInfo.ConvertTime(x.LastActivity, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime))
            );

            using (MemoryStream ms = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(ms))
            {
                // Without `AutoFlush`, characters still buffered in the writer would be missing
                // from `ms.ToArray()`.
                writer.AutoFlush = true;
                writer.Write(htmlContent);
                // `ToArray` returns a new array, so the result stays valid after the stream is
                // disposed.
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(Reporting.File_MusterReport, "html", request.StartDate!.Value)
                };
            }
        }

        /// <summary>
        /// Returns an `IQueryable` over an in-memory sequence, so the caller's sorting runs in
        /// memory rather than in the database.
        /// </summary>
        private async Task<IQueryable<MusterReportEntry>> BuildMusterQuery(MainDatabaseContext db, MusterReportBase request, List<int> areaIds)
        {
            // Async flow is enabled so the ambient read-uncommitted transaction follows the
            // awaited query call.
            using var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }, TransactionScopeAsyncFlowOption.Enabled);
            
            int customFieldId = 0;
            // A field name that is not an integer leaves `customFieldId` at 0. That 0 is passed to
            // `QueryMuster` and skips all custom field filtering.
            int.TryParse(request.CustomFieldQuery.FieldName, out customFieldId);

            IEnumerable<MusterReportEntry> query = await _databaseOperations.QueryMuster(db.Database.GetDbConnection(), request.StartDate!.Value, areaIds, customFieldId);

            // Every operator compares lower-cased text. Rows with a null custom value never match
            // any operator.
            if (customFieldId > 0)
            {
                var value = request.CustomFieldQuery.FieldValue.ToLower();
                DateTime startDate;
                DateTime endDate;

                switch (request.CustomFieldQuery.Operator)
                {
                    case CustomFieldOperator.Contains:
                        // For `Contains`, `StartsWith` and `EndsWith`, an empty filter value
                        // applies no filter, so all rows stay.
                        if (!string.IsNullOrEmpty(value))
                            query = query.Where(a => a.CustomFieldValue != null && a.CustomFieldValue.ToLower().Contains(value));
                        break;
                    case CustomFieldOperator.StartsWith:
                        if (!string.IsNullOrEmpty(value))
                            query = query.Where(a => a.CustomFieldValue != null && a.CustomFieldValue.ToLower().StartsWith(value));
                        break;
                    case CustomFieldOperator.EndsWith:
                        if (!string.IsNullOrEmpty(value))
                            query = query.Where(a => a.CustomFieldValue != null && a.CustomFieldValue.ToLower().EndsWith(value));
                        break;
                    case CustomFieldOperator.Equals:
                        // `Equals` has no empty check, so an empty filter value matches only rows
                        // whose stored value is empty.
                        query = query.Where(a => a.CustomFieldValue != null && a.CustomFieldValue.ToLower() == value);
                        break;

                    case CustomFieldOperator.EqualsDate:
                        // Stored values that fail to parse are dropped. A match needs the stored
                        // value's day to equal the parsed filter value exactly.
                        if (DateTime.TryParse(value, out startDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToDateOnly(DateTime.Parse(a.CustomFieldValue)) == startDate);
                        break;
                    case CustomFieldOperator.EqualsTime:
                        // Both sides land on today's date: a time-only filter such as "08:30"
                        // parses to today at 08:30, and a stored "08:30:00" is moved onto today by
                        // `ConvertToTimeOnly`, so they compare equal.
                        if (DateTime.TryParse(value, out startDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToTimeOnly(DateTime.Parse(a.CustomFieldValue)) == startDate);
                        break;

                    case CustomFieldOperator.StartsOn:
                        // Inclusive lower bound on the stored value's day. A filter that does not
                        // parse applies no filter.
                        if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out startDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToDateOnly(DateTime.Parse(a.CustomFieldValue)) >= startDate);
                        break;
                    case CustomFieldOperator.StartsOnTime:
                        // Inclusive lower bound on the time of day, with both times placed on
                        // today's date.
                        if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out startDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToTimeOnly(DateTime.Parse(a.CustomFieldValue)) >= startDate);
                        break;

                    case CustomFieldOperator.EndsOn:
                        // Inclusive upper bound: a stored value on the filter's day becomes
                        // midnight of that day and still matches.
                        if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out endDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToDateOnly(DateTime.Parse(a.CustomFieldValue)) <= endDate);
                        break;
                    case CustomFieldOperator.EndsOnTime:
                        // Inclusive upper bound on the time of day, with both times placed on
                        // today's date.
                        if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out endDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToTimeOnly(DateTime.Parse(a.CustomFieldValue)) <= endDate);
                        break;

                    case CustomFieldOperator.Between:
                        // Both bounds must be present and parse, otherwise all rows remain. Both
                        // ends are inclusive.
                        if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(request.CustomFieldQuery.FieldValue2) && DateTime.TryParse(value, out startDate) && DateTime.TryParse(request.CustomFieldQuery.FieldValue2, out endDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToDateOnly(DateTime.Parse(a.CustomFieldValue)) >= startDate && ConvertToDateOnly(DateTime.Parse(a.CustomFieldValue)) <= endDate);
                        break;
                    case CustomFieldOperator.BetweenTime:
                        // Compares times on today's date, so a start later than the end, such as
                        // 22:00 to 06:00, selects no rows.
                        if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(request.CustomFieldQuery.FieldValue2) && DateTime.TryParse(value, out startDate) && DateTime.TryParse(request.CustomFieldQuery.FieldValue2, out endDate))
                            query = query.Where(a => a.CustomFieldValue != null && DateTime.TryParse(a.CustomFieldValue, out _) && ConvertToTimeOnly(DateTime.Parse(a.CustomFieldValue)) >= startDate && ConvertToTimeOnly(DateTime.Parse(a.CustomFieldValue)) <= endDate);
                        break;
                }
            }           

            // Marks the scope to commit when it is disposed at the end of the method.
            scope.Complete();

            return query.AsQueryable();
        }

        // The day of a custom field date, for the muster date filters.
        private static DateTime ConvertToDateOnly(DateTime value) => value.Date;

        // The time of a custom field time on today's date, as DateTime.TryParse reads a time alone.
        private static DateTime ConvertToTimeOnly(DateTime value) => DateTime.Today + value.TimeOfDay;

        [HttpGet("/api/Reports/UserTimeTracking/HTML")]
        [LiceningBlockedGetRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserTimeTracking)]
        
        public async Task<IActionResult> UserTimeTrackingHTML([FromQuery] UserTimeTrackingReportHTML request, [FromQuery] List<int> inReaderIds, [FromQuery] List<int> outReaderIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // A non-null result is returned as a validation error before any database lookup.
            var trackingnValidationResult = ValidateTimeTrackingReaders(inReaderIds, outReaderIds);
            if (trackingnValidationResult != null)
                return await ReturnValidationError(request, trackingnValidationResult);

            //validate readers
            var inReaders = await db.Panels
                .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .Where(a => inReaderIds.Contains(a.Id))
                .ToListAsync();

            // Reports only the first requested in-reader id missing from the visible, non-deleted
            // readers. For example, ids [5, 7] with only 5 visible produce an error for 7.
            var failedIn = inReaderIds
                .Where(a => !inReaders.Select(b => b.Id).Contains(a))
                .FirstOrDefault();

            if (failedIn != default)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.ReaderNotFoundId, failedIn), new[] { "InReaderIds" }));

            var outReaders = await db.Panels
                .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .Where(a => outReaderIds.Contains(a.Id))
                .ToListAsync();

            // The same check for out-readers, with the error keyed to `OutReaderIds`.
            var failedOut = outReaderIds
                .Where(a => !outReaders.Select(b => b.Id).Contains(a))
                .FirstOrDefault();

            if (failedOut != default)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.ReaderNotFoundId, failedOut), new[] { "OutReaderIds" }));

            var sqlResults = await BuildUserTrackingQuery(db, request, inReaderIds, outReaderIds);
            // Rows are materialized and grouped by `UserId`. Card number, site code and names come
            // from each group's first row, and each row becomes one time entry.
            var results = sqlResults.ToList().GroupBy(a => a.UserId).Select(a => new UserTimeTrackingEntry
            {
                CardNumber = a.First().CardNumber,
                SiteCode = a.First().SiteCode,
                FirstName = a.First().FirstName,
                LastName = a.First().LastName,
                UserId = a.Key,
                Entries = a.Select(b => new UserTimeTrackingEntry.UserTimeTrackingTimeEntry
                {
                    Hours = b.Hours,
                    InTime = b.InTime,
                    OutTime = b.OutTime,
                }).ToList()
            }).AsQueryable();

            // `ToArray` runs the grouping.
            string htmlContent = GenerateHtmlContent(Reporting.Title_UserTimeTracking, results.ToArray());

            await using (MemoryStream ms = new MemoryStream())
            await using (StreamWriter writer = new StreamWriter(ms))
            {
                // `AutoFlush` is needed here for the same reason as in the muster endpoint.
                writer.AutoFlush = true;
                writer.Write(htmlContent);
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(Reporting.File_TimeTracking, "html", request)
                };
            }
        }
    }
}
