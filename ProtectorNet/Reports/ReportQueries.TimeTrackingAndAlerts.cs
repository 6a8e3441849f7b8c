/*
 * Builds the data behind the time-tracking, alert-history and health-history reports and renders
 * it as HTML table rows. The query methods first narrow readers, administrators, partitions and
 * custom fields to what the session has permission to read, then pass those lists to the shared
 * query helpers. The Generate…HtmlContent methods build rows into a StringBuilder and put them
 * into the wrapper from GetHTMLWrapper by replacing its [[[CONTENT]]] marker.
 * CorrectParameterDates turns site wall-clock times into UTC before a query runs, while the HTML
 * and file-name methods convert stored UTC values back into the site zone. HandleOrderBy turns a
 * list of sort columns into one chained ordering.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;
using System.Text;
using ProtectorNet.Database.SQL;
using System.Linq.Expressions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.NCE;
using Microsoft.EntityFrameworkCore.Query;
using LinqKit;
using ProtectorNet.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ProtectorNet.MultiTenant;
using ProtectorNet.MultiTenant.Abstract;
using IAdminSession = ProtectorNet.Auth.Abstract.IAdminSession;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Reports {
    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Returns null when the reader setup can be used, and a ValidationResult otherwise. Both
        /// lists empty counts as valid, because BuildUserTrackingQuery then uses every reader the
        /// session may read. Example: in [1,2] with out [3,2] gives ReaderInOutConflict on reader
        /// 2; in [1] with an empty out list gives OutReadersRequired.
        /// </summary>
        public ValidationResult? ValidateTimeTrackingReaders(List<int> inReaders, List<int> outReaders)
        {
            ValidationResult? error = null;
            if ((inReaders == null || inReaders.Count == 0) && (outReaders == null || outReaders.Count == 0))
            {
                // Leaving out both lists means "all readers", so this case is not an error.
                error = null;
            }
            else if (inReaders == null || inReaders.Count == 0)
            {
                error = new ValidationResult(Validation.InReadersRequired);
            }
            else if (outReaders == null || outReaders.Count == 0)
            {
                error = new ValidationResult(Validation.OutReadersRequired);
            }
            else
            {
                // The branches above ensure that both lists are non-null and non-empty at this
                // point.
                if (inReaders != null && outReaders != null)
                {
                    foreach (int inReader in inReaders)
                    {
                        if (outReaders.Where(a => a == inReader).Any())
                        {
                            error = new ValidationResult(Validation.ReaderInOutConflict);
                            // Only the first reader found in both lists matters, since one
                            // conflict is enough to reject the request.
                            break;
                        }
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Gets raw time-tracking rows from _databaseOperations.UserTimeTracking, then may drop
        /// users that fail the custom-field filter and may attach readable custom-field values to
        /// each row. StartDate and StopDate are read with .Value, so both must be set;
        /// CorrectParameterDates is expected to have turned them into UTC already.
        /// </summary>
        public async Task<IEnumerable<UserTimeTrackingSqlEntry>> BuildUserTrackingQuery(IAdminSession session,
            MainDatabaseContext db, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds,
            List<int> userIds)
        {
            IEnumerable<UserTimeTrackingSqlEntry> prelimResults;

            // If no readers are selected, get them all
            if ((inReaderIds == null || inReaderIds.Count == 0) && (outReaderIds == null || outReaderIds.Count == 0))
            {
                // Takes every reader on a panel the session can read, skipping soft-deleted
                // readers, so an empty selection never reaches hardware the session cannot see.
                var allReaders = await db.Panels.FilterActorByPermission(session,
                        Db.Permissions.View_Panels, Db.Permissions.Reporting_UserTimeTracking
                    ).SelectMany(a => a.Readers).FilterSoftDeleted().Select(e => e.Id)
                    .ToListAsync();
                
                // This overload takes a single reader list instead of separate in and out lists,
                // which matches the "no readers selected" case.
                prelimResults = await _databaseOperations.UserTimeTracking(db.Database.GetDbConnection(), request.StartDate.Value,
                    request.StopDate.Value, allReaders, userIds, request.AllowOvernight
                );
            }
            else
            {
                prelimResults = await _databaseOperations.UserTimeTracking(db.Database.GetDbConnection(), request.StartDate.Value,
                    request.StopDate.Value, inReaderIds, outReaderIds, userIds, request.AllowOvernight
                );
            }

            // Field ids the session is allowed to read. It stays empty when custom fields are not
            // requested, and it later limits which values are shown.
            var customFieldIds = new List<int>();
            if (request.IncludeCustomFields)
            {
                var tempCustomFieldIds = await db.UserDescriptionFields.FilterSoftDeleted().FilterGlobalByPermission(session,
                        Db.Permissions.View_CustomFields, Db.Permissions.Reporting_UserTimeTracking
                    ).Select(e => e.Id)
                    .ToListAsync();
                
                customFieldIds = new List<int>(tempCustomFieldIds);
            }
          
            
            // The users are only read here and never saved, so change tracking is turned off.
            var cfn = db.Users.AsNoTracking();
            
            // The raw CustomField text is parsed and stored on the request, so later steps and
            // callers see the same parsed filter.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);

            // cfn is replaced by the query that BuildCustomFieldFilter returns, so the user lookup
            // below starts from that query.
            cfn = await BuildCustomFieldFilter(db, cfn, request.CustomFieldQuery);

            // Not filtering by custom fields, there is no reason to query them all. Will also enable the report to look from
            // users that no longer exist
            var customFields = new Dictionary<int, ICollection<UserDescriptionFieldValue>>();

            if (request.IncludeCustomFields || request.CustomField != null)
            {

                // The lookup is limited to the users asked for. The Include chain loads each
                // value's field definition and its options, which are needed for the field name
                // and for resolving multiple-option values.
                cfn = cfn.Where(u => userIds.Contains(u.Id))
                        .Include(u => u.CustomFieldValues)
                        .ThenInclude(v => v.DescriptionField)
                        .ThenInclude(f => f.FieldOptions);

                // The result maps user id to that user's custom-field values. A user missing from
                // it either did not match the filter or was not found in Users.
                customFields = await cfn.ToDictionaryAsync(u=>u.Id, u=>u.CustomFieldValues)
               ;
            }

            if (request.CustomField != null)
            {
                // When a custom-field filter is active, only rows for users in the dictionary are
                // kept. The Where is evaluated lazily over prelimResults.
                prelimResults = prelimResults.Where(x => customFields.ContainsKey(x.UserId));
            }

            if (request.IncludeCustomFields)
            {
                // Each row gets the values of readable fields only. A multiple-option field stores
                // the option id as text, so a stored "7" is shown as the name of the option whose
                // Id is 7. Rows for users with no dictionary entry get an empty list.
                prelimResults.ForEach(u => 
                    u.CustomFields = customFields.ContainsKey(u.UserId)
                        ? customFields[u.UserId].Where(a => customFieldIds.Contains(a.DescriptionFieldId)).Select(
                            cf => new CustomFieldView()
                            {
                                Name = cf.DescriptionField.Name,
                                Value = cf.DescriptionField.Type == UserDescriptionType.Dropdown
                                    ? cf.DescriptionField.FieldOptions.Where(o => o.Id.ToString() == cf.Value)
                                        .FirstOrDefault()?.Name
                                    : cf.Value
                            }
                        )
                        : Enumerable.Empty<CustomFieldView>());
            }

            return prelimResults;
        }


        /// <summary>
        /// Renders a header, then for each user a sub-header with the card and name, one row per
        /// entry, and a per-user total row, and finally a grand total over all users.
        /// </summary>
        public string GenerateUserTimeTrackingHtmlContent(string reportName,
            params UserTimeTrackingEntry[] configItems)
        {
            var content = GetHTMLWrapper(reportName);

            var recordsSb = new StringBuilder();

            recordsSb.Append("<tr class='header'>");
            recordsSb.Append("<th class='left'>&nbsp;</th>");
            recordsSb.Append("<th class='left'>&nbsp;</th>");
            recordsSb.Append("<th class='left'>" + Reporting.Column_EntryTime + "</th>");
            recordsSb.Append("<th class='left'>" + Reporting.Column_ExitTime + "</th>");
            recordsSb.Append("<th class='center'>" + Reporting.Column_Total + "</th>");
            recordsSb.Append("</tr>");

            foreach (var row in configItems)
            {
                recordsSb.Append("<tr class='sub-header'>");
                // The card shows as site code, a dash, then card number: SiteCode 12 and
                // CardNumber 3456 give "12-3456". A missing part leaves its side empty, so with
                // neither set the cell is just "-".
                recordsSb.Append(
                    "<td class='left'>" +
                    (row.SiteCode.HasValue ? row.SiteCode.ToString() : "") +
                    "-" +
                    (row.CardNumber.HasValue ? row.CardNumber.ToString() : "") +
                    "</td>");
                recordsSb.Append("<td class='left'>" + WebUtility.HtmlEncode(row.FirstName) + " " + WebUtility.HtmlEncode(row.LastName) + "</td>");
                recordsSb.Append("<td colspan='3'>&nbsp;</td>");
                recordsSb.Append("</tr>");

                foreach (var entry in row.Entries)
                {
                    recordsSb.Append("<tr>");
                    recordsSb.Append("<td>&nbsp;</td>");
                    recordsSb.Append("<td>&nbsp;</td>");
                    recordsSb.Append("<td class='left'>" + entry.InTime + "</td>");
                    recordsSb.Append("<td class='left'>" + entry.OutTime + "</td>");
                    recordsSb.Append("<td class='center'>" + entry.Hours + "</td>");
                    recordsSb.Append("</tr>");
                }

                recordsSb.Append("<tr class='sub-footer'>");
                recordsSb.Append("<td colspan='3'></td>");
                recordsSb.Append("<td class='right'>" + Reporting.Column_Total + "</td>");
                recordsSb.Append("<td class='center'>" + row.Total + "</td>");
                recordsSb.Append("</tr>");
            }

            recordsSb.Append("<tr class='footer'>");
            recordsSb.Append("<td colspan='3'>&nbsp;</td>");
            recordsSb.Append("<td class='right'>" + Reporting.Content_AllTotals + "</td>");
            // The grand total is the sum of each user's Total, not a sum of the individual entry
            // hours.
            recordsSb.Append("<td class='center'>" + configItems.Sum(a => a.Total) + "</td>");
            recordsSb.Append("</tr>");

            // The placeholder is matched without regard to case, so the wrapper may spell it in
            // any case.
            return content.Replace("[[[CONTENT]]]", recordsSb.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Permission lists are gathered first and then passed to ReportHelpers.BuildRawQuery
        /// together with a status filter and a projection into AlertHistory.
        /// </summary>
        public async Task<ReportResponse<AlertHistory>> BuildAlertHistoryQuery(AlertHistoryReportBase request,
            IAdminSession session, MainDatabaseContext db, int[] partitionIds)
        {
            var possibleAdmins =
                await db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Db.Permissions.View_Administrators,
                    Db.Permissions.Reporting_AlertHistory).Select(e=>e.Id).ToListAsync();

            var possiblePartitions = await db.Partitions.FilterPartitionByPermission(session,
                Db.Permissions.Reporting_AlertHistory, null).Select(a=>a.Id).ToListAsync();

            
            // Selected administrators that the session may not see for events are dropped without
            // raising an error. The sequence is evaluated lazily.
            var selectedAdmins = request.SelectedAdministrators.Where(e => possibleAdmins.Contains(e));

            // The projection copies alert-rule details, acknowledgements and requirements into the
            // result. HasSnapshot is true when either the association or the camera notification
            // reports a snapshot.
            var log = await ReportHelpers.BuildRawQuery<AlertHistory>(
                session, _notificationMetadataProcessor, _ruleMetadataManager,
                partitionIds, db, new OldReportOptions(selectedAdmins, request.NotificationTypes, request.OrderBy)
                {
                    PartitionIds = possiblePartitions, StartDate = request.StartDate.Value,
                    EndDate = request.StopDate.Value,
                    TimeZone = request.TimeZone, ApplyMetaData = false, CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    DeviceType = ReportDeviceType.Alerts,
                    StartAndEndDates = request.StartAndEndDates,
                    Filter = (query) =>
                    {
                        // Requirements that are still listed count as unfinished. Active means not
                        // yet expired (no expiry, or expiry in the future) with requirements left.
                        // Complete means none are left. Expired means past expiry with
                        // requirements left. Any other status returns the query unfiltered.
                        if (request.Status == AlertStatus.Active)
                        {
                            return query.Where(e => (!e.AlertNotification.ExpiresOn.HasValue ||
                                                     e.AlertNotification.ExpiresOn > DateTime.UtcNow) &&
                                                    e.AlertNotification.Requirements.Count > 0);
                        }
                        else if (request.Status == AlertStatus.Complete)
                        {
                            return query.Where(e => e.AlertNotification.Requirements.Count == 0);
                        }
                        else if (request.Status == AlertStatus.Expired)
                        {
                            return query.Where(e =>
                                e.AlertNotification.ExpiresOn < DateTime.UtcNow &&
                                e.AlertNotification.Requirements.Count > 0);
                        }
                        else
                        {
                            return query;
                        }
                    }
                }, a => new AlertHistory()
                {
                    Id = a.Id,
                    Date = a.UtcTime,
                    NotificationType = a.StateType,
                    StateValues = a.StateVal,
                    PartitionId = a.PartitionId,
                    Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
                    CameraAssociationDevice = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationDevice
                        : null,
                    CameraAssociationTime = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationTime
                        : null,
                    HasSnapshot = (a.CameraNotificationAssociation != null &&
                                   a.CameraNotificationAssociation.HasSnapshot)
                        ? true
                        : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                    
                    // Alert Information
                    AlertRuleId = a.AlertNotification.AlertRuleId,
                    AlertPriority = a.AlertNotification.AlertRule.AlertPriority,
                    AlertMessage = a.AlertNotification.AlertRule.Message,
                    ExpiresOn = a.AlertNotification.ExpiresOn,
                    Acknowledgements = a.AlertNotification.Acknowledgements.Select(e =>
                        new AlertHistoryAcknowledgment()
                        {
                            AdministratorId = e.AdministratorId,
                            Administrator = e.Administrator.Name,
                            AcknowledgedOn = e.AcknowledgedOn,
                            Message = e.Message
                        }
                    ).ToList(),
                    Requirements = a.AlertNotification.Requirements.Select(e =>
                        new AlertHistoryRequirement()
                        {
                            AdministratorId = e.AdministratorId,
                            Administrator = e.AdministratorId.HasValue ? e.Administrator.Name : "",
                            AdministratorGroupId = e.RuleGroupId,
                            AdministratorGroup = e.RuleGroupId.HasValue ? e.RuleGroup.Name : "",
                            AdministratorPermission = e.AdministratorPermission
                        }).ToList()
                }
            );

            return log;
        }

        /// <summary>
        /// Renders each alert as a sub-header with its time and message, then one row per
        /// acknowledgement, then one placeholder row per requirement still listed. Times are
        /// treated as UTC and converted to tzInfo; a DateTime of Local kind makes ConvertTime
        /// throw.
        /// </summary>
        public async Task<string> GenerateAlertHistoryHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, string dateFormat, bool militaryTime, params AlertHistory[] configItems) {
            var htmlWrapper = GetHTMLWrapper(reportName);
            var content = new StringBuilder();

            content.Append("<tr class='header'>");
            content.Append("<th class='left'>&nbsp;</th>");
            content.Append("<th class='left'>&nbsp;</th>");
            content.Append("<th class='left'>" + Reporting.Column_AckTime + "</th>");
            content.Append("<th class='left'>" + Reporting.Column_AckAdmin + "</th>");
            content.Append("<th class='left'>" + Reporting.Column_AckMessage + "</th>");
            content.Append("</tr>");

            foreach (var row in configItems) {
                content.Append("<tr class='sub-header'>");
                // The date format comes from the caller's format choice and 12- or 24-hour
                // setting, so every time in the table uses the same pattern.
                content.Append("<td>" + TimeZoneInfo.ConvertTime(row.Date, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(dateFormat, militaryTime)) + "</td>");
                content.Append("<td>" + WebUtility.HtmlEncode(row.Message) + "</td>");
                content.Append("<td colspan='3'></td>");
                content.Append("</tr>");

                foreach (var ack in row.Acknowledgements) {
                    content.Append("<tr>");
                    content.Append("<td colspan='2'></td>");
                    content.Append("<td>" + TimeZoneInfo.ConvertTime(ack.AcknowledgedOn, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(dateFormat, militaryTime)) + "</td>");
                    content.Append("<td>" + WebUtility.HtmlEncode(ack.Administrator) + "</td>");
                    content.Append("<td>" + WebUtility.HtmlEncode(ack.Message) + "</td>");
                    content.Append("</tr>");
                }

                // Requirement rows show only dashes. They add one visible line per remaining
                // requirement, so the number of rows shows how much is still open.
                foreach (var ack in row.Requirements) {
                    content.Append("<tr>");
                    content.Append("<td colspan='2'></td>");
                    content.Append("<td>--</td>");
                    content.Append("<td>--</td>");
                    content.Append("<td>--</td>");
                    content.Append("</tr>");
                }
            }
            
            // Unlike the time-tracking report, this replacement is case-sensitive, so the wrapper
            // must contain the marker exactly as written.
            return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString());
        }

        /// <summary>
        /// Flattens each issue into one row per record. The issue's Type is repeated on every row,
        /// and each record time is converted from UTC into the site zone.
        /// </summary>
        public async Task<string> GenerateHealthHistoryHtmlContent<T>(string reportName, TimeZoneInfo tzInfo, string dateFormat, bool militaryTime, params HealthHistory[] issues) {
            var htmlWrapper = GetHTMLWrapper(reportName);
            var content = new StringBuilder();

            content.Append("<tr class='header'>");
            content.Append("<th class='left'>" + Reporting.Column_Time + "</th>");
            content.Append("<th class='left'>" + Reporting.Column_Type + "</th>");
            content.Append("<th class='left'>" + Reporting.Column_Status + "</th>");
            content.Append("<th class='left'>" + Reporting.Column_Message + "</th>");
            content.Append("</tr>");

            foreach (var issue in issues) {
                foreach (var record in issue.Records) {
                    content.Append("<tr>");
                    content.Append("<td>" + TimeZoneInfo.ConvertTime(record.OccurredOn, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(dateFormat, militaryTime)) + "</td>");
                    content.Append("<td>" + issue.Type.ToString() + "</td>");
                    content.Append("<td>" + record.Status.ToString() + "</td>");
                    content.Append("<td>" + WebUtility.HtmlEncode(record.Message) + "</td>");
                    content.Append("</tr>");
                }
            }
            
            return htmlWrapper.Replace("[[[CONTENT]]]", content.ToString());
        }

        /// <summary>
        /// A time-stamped name is used only when both startTime and timeZone are given, in which
        /// case startTime is taken as UTC and converted. Otherwise startTime is replaced by the
        /// server's local current time. Example: "Muster" and "pdf" give "Muster_&lt;formatted
        /// time&gt;.pdf".
        /// </summary>
        public async Task<string> GenerateFileName(string reportName, string extension, string dateFormat, bool militaryTime, DateTime? startTime = null, string? timeZone = null) {
            if (startTime != null && !String.IsNullOrEmpty(timeZone)) {
                startTime = TimeZoneInfo.ConvertTime(startTime.Value, TimeZoneInfo.Utc, SystemTimeZoneHelper.FindTimeZoneByStandardName(timeZone));
            } else {
                startTime = DateTime.Now;
            }
            
            return string.Format("{0}_{1}.{2}", reportName, startTime.Value.ToString(_dateFormat.GetTitleDateFormatString(dateFormat, militaryTime)), extension);
        }
        
        /// <summary>
        /// Produces "name_start_stop.ext" with both ends converted from UTC into the range's zone.
        /// Both dates must be set, because .Value is read.
        /// </summary>
        public async Task<string> GenerateFileName(string reportName, string extension, DateRangeReport dateRange, string dateFormat, bool militaryTime) {
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(dateRange.TimeZone);

            return string.Format("{0}_{1}_{2}.{3}", reportName, TimeZoneInfo.ConvertTime(dateRange.StartDate.Value, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetTitleDateFormatString(dateFormat, militaryTime)), TimeZoneInfo.ConvertTime(dateRange.StopDate.Value, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetTitleDateFormatString(dateFormat, militaryTime)), extension);
        }

        /// <summary>
        /// Converts only StartDate from site wall-clock time to UTC. Example: 08:00 in a zone whose
        /// base offset is -05:00 becomes 13:00 UTC, or 12:00 UTC when the zone reports daylight
        /// time for that moment.
        /// </summary>
        public void CorrectParamaterDates(MusterReportBase reportSettings)
        {
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            // An unknown zone name stops the conversion before any date is changed.
            if (tzInfo == null)
            {
                throw new InvalidOperationException($"Timezone {reportSettings.TimeZone} is invalid");
            }
            
            // Convert the given Site Time into the UTC offsetted time
            // If the DateTime that came in has a timezone of Utc, then this code will attempt to seperate the time from the "maybe correct" timezone then
            // re-apply it. We need to do this, otherwise the report will be either "an hour off" or try to apply the timezone twice. Neither is desired.
            // So if the reportSettings.StartDate.Value.Kind is Utc, then we call ToLocalTime()
            if (reportSettings.StartDate.Value.Kind == DateTimeKind.Utc)
            {
                // ToLocalTime uses the server's zone, so the wall-clock fields read below are
                // server-local values.
                reportSettings.StartDate = reportSettings.StartDate.Value.ToLocalTime();
            }

            // The offset is built from BaseUtcOffset, which is the standard offset with no
            // daylight adjustment; the next line accounts for daylight time.
            DateTimeOffset startDate = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month,
                reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute,
                reportSettings.StartDate.Value.Second, tzInfo.BaseUtcOffset);
            // When the zone reports daylight time, one hour is subtracted from the UTC result,
            // which assumes a one-hour daylight shift.
            reportSettings.StartDate = tzInfo.IsDaylightSavingTime(startDate) ? startDate.UtcDateTime.AddHours(-1) : startDate.UtcDateTime;
        }

        /// <summary>
        /// Does the same site-to-UTC conversion as CorrectParamaterDates, but for both ends of the
        /// range. It changes reportSettings in place, so calling it twice would shift the dates
        /// again.
        /// </summary>
        public void CorrectParameterDates(DateRangeReport reportSettings)
        {
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(reportSettings.TimeZone);
            if (tzInfo == null)
            {
                throw new InvalidOperationException($"Timezone {reportSettings.TimeZone} is invalid");
            }
            
            // Both ends are needed because each one is read with .Value below.
            if (!reportSettings.StartDate.HasValue || !reportSettings.StopDate.HasValue)
            {
                throw new InvalidOperationException("StartDate and StopDate must be provided (either as DateTime? or as a parsable raw string).");
            }

            if (reportSettings == null) {
                throw new ArgumentNullException(nameof(reportSettings));
            }
            
            // Convert the given Site Time into the UTC offsetted time
            // If the DateTime that came in has a timezone of Utc, then this code will attempt to seperate the time from the "maybe correct" timezone then
            // re-apply it. We need to do this, otherwise the report will be either "an hour off" or try to apply the timezone twice. Neither is desired.
            // So if the reportSettings.StartDate.Value.Kind is Utc, then we call ToLocalTime()
            if (reportSettings.StartDate.Value.Kind == DateTimeKind.Utc)
            {
                reportSettings.StartDate = reportSettings.StartDate.Value.ToLocalTime();
            }

            // StopDate gets the same Utc-kind handling as StartDate, so both ends start from the
            // same kind of wall-clock value.
            if (reportSettings.StopDate.Value.Kind == DateTimeKind.Utc)
            {
                reportSettings.StopDate = reportSettings.StopDate.Value.ToLocalTime();
            }

            DateTimeOffset startDate = new DateTimeOffset(reportSettings.StartDate.Value.Year, reportSettings.StartDate.Value.Month,
                reportSettings.StartDate.Value.Day, reportSettings.StartDate.Value.Hour, reportSettings.StartDate.Value.Minute,
                reportSettings.StartDate.Value.Second, tzInfo.BaseUtcOffset);

            DateTimeOffset stopDate = new DateTimeOffset(reportSettings.StopDate.Value.Year, reportSettings.StopDate.Value.Month,
                reportSettings.StopDate.Value.Day, reportSettings.StopDate.Value.Hour, reportSettings.StopDate.Value.Minute,
                reportSettings.StopDate.Value.Second, tzInfo.BaseUtcOffset);

            // Shift the time back by an hour if it falls in daylight saving time
            reportSettings.StartDate = tzInfo.IsDaylightSavingTime(startDate) ? startDate.UtcDateTime.AddHours(-1) : startDate.UtcDateTime;
            // Each end is checked for daylight time on its own, so a range that crosses a daylight
            // change gets a different adjustment at each end.
            reportSettings.StopDate = tzInfo.IsDaylightSavingTime(stopDate) ? stopDate.UtcDateTime.AddHours(-1) : stopDate.UtcDateTime;
        }

        /// <summary>
        /// The first column sets the primary ordering and each later column adds a secondary key,
        /// for example [Name ascending, Date descending] gives
        /// OrderBy(Name).ThenByDescending(Date). A null or empty list throws, because no ordered
        /// query could be built.
        /// </summary>
        public IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, List<OrderBy> orderBy)
        {
            bool first = true;

            IOrderedQueryable<T> query = null;

            if (orderBy == null || orderBy.Any() == false) {
                throw new ArgumentNullException(nameof(orderBy), "HandleOrderBy requires at least one column");
            }

            foreach (var column in orderBy)
            {
                if (!column.Descending)
                {
                    query = first ? baseQuery.OrderBy(column.Column) : query.ThenBy(column.Column);
                }
                else
                {
                    query = first
                        ? baseQuery.OrderByDescending(column.Column)
                        : query.ThenByDescending(column.Column);
                }

                // Once the first column is applied, later columns extend the existing ordering
                // instead of replacing it.
                first = false;
            }

            return query;
        }
    }
}
