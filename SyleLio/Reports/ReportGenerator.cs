/*
 * Turns alert history and health history query results into CSV files, PDF tables or HTML for an
 * administrator, e-mails them, and builds an HTML time-tracking report. Each export method first
 * corrects the request dates, resolves the request's time zone and runs the matching query from
 * _reportQueries. For CSV and PDF it then flattens parent records into one row per child and hands
 * the rows, headers and per-column formatters to a shared generator. The send methods call the
 * export methods, build a file name from the same request and pass the result to the e-mail
 * helpers. The time-tracking method checks reader ids against the session's permissions before
 * querying and returns null on any failure.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Produces the alert history as CSV bytes, with one row per acknowledgement and one row
        /// per requirement of each alert.
        /// </summary>
        public async Task<byte[]> AlertHistoryCSV(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds)
        {
            // Runs on the request before the query is built, so the query, and later the file name
            // built by SendAlertHistoryEmail, both see the corrected dates.
            this._reportQueries.CorrectParameterDates(request);
            // The resolved zone is captured by the formatting lambdas below, so every timestamp in
            // the file is shown in the request's time zone rather than the stored UTC.
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<AlertHistory> query = await _reportQueries.BuildAlertHistoryQuery(request, session, db, partitionIds);

            // Flatten the results to include children records.
            List<AlertHistoryCSV> results = new List<AlertHistoryCSV>();
                        
            // An alert with neither acknowledgements nor requirements adds no row, so it does not
            // appear in the CSV at all.
            foreach (var alert in query.Results)
            {
                // Include an entry for each acknowledgement.
                foreach (var acknowledgement in alert.Acknowledgements)
                    results.Add(new AlertHistoryCSV
                    {
                        Date = alert.Date,
                        Message = alert.Message,
                        AcknowledgementDate = acknowledgement.AcknowledgedOn,
                        AcknowledgementMessage = acknowledgement.Message,
                        AcknowledgementAdminId = acknowledgement.AdministratorId,
                        AcknowledgementAdmin = acknowledgement.Administrator
                    });

                // Add an entry for each requirement(user)
                foreach (var requirement in alert.Requirements)
                    results.Add(new AlertHistoryCSV
                    {
                        Date = alert.Date,
                        Message = alert.Message
                    });
            }

            // Header names and formatter expressions are matched by position, five of each; adding
            // or reordering a column means changing both arrays together. Stored times are marked
            // as UTC before conversion so that ConvertTime, given TimeZoneInfo.Utc as the source,
            // accepts them. For example, 14:00 UTC becomes 16:00 in a zone two hours ahead. Rows
            // built from requirements have no acknowledgement date, so their acknowledgement time
            // cell is the empty string.
            return this._reportQueries.GenerateCSVContent(results, new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Message, Lang.Reporting.Column_AckTime, Lang.Reporting.Column_AckAdmin, Lang.Reporting.Column_AckMessage },
                                                                           new Expression<Func<AlertHistoryCSV, string>>[] {
                                                                                a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.Date, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), 
                                                                                a => a.Message, 
                                                                                a => a.AcknowledgementDate.HasValue ? TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.AcknowledgementDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session) : "",
                                                                                a => a.AcknowledgementAdmin, 
                                                                                a => a.AcknowledgementMessage
                                                                           });
        }

        /// <summary>
        /// Same flattening as AlertHistoryCSV, but the rows are rendered by GenerateTable into PDF
        /// bytes under the alert history title.
        /// </summary>
        public async Task<byte[]> AlertHistoryPDF(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds)
        {
            this._reportQueries.CorrectParameterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<AlertHistory> query = await _reportQueries.BuildAlertHistoryQuery(request, session, db, partitionIds);

            // Flatten the results to include children records.
            List<AlertHistoryPDF> results = new List<AlertHistoryPDF>();

            // Produces one row per acknowledgement, carrying its time, admin and message, plus one
            // row per requirement holding only the alert's date and message.
            foreach (var alert in query.Results)
            {
                // Include an entry for each acknowledgement.
                foreach (var acknowledgement in alert.Acknowledgements)
                    results.Add(new AlertHistoryPDF
                    {
                        Date = alert.Date,
                        Message = alert.Message,
                        AcknowledgementDate = acknowledgement.AcknowledgedOn,
                        AcknowledgementMessage = acknowledgement.Message,
                        AcknowledgementAdminId = acknowledgement.AdministratorId,
                        AcknowledgementAdmin = acknowledgement.Administrator
                    });

                // Add an entry for each requirement(user)
                foreach (var requirement in alert.Requirements)
                    results.Add(new AlertHistoryPDF
                    {
                        Date = alert.Date,
                        Message = alert.Message
                    });
            }

            // The title is followed by three null arguments and then the rows. Headers and
            // formatters are again paired by position. The acknowledgement time is formatted with
            // a format string built from the session's date format and military-time flag, while
            // the alert time uses ToAdminDateTimeFormat.
            return this._reportQueries.GenerateTable(Lang.Reporting.Title_AlertHistory, null, null, null, results, new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Message, Lang.Reporting.Column_AckTime, Lang.Reporting.Column_AckAdmin, Lang.Reporting.Column_AckMessage },
                                                                           new Expression<Func<AlertHistoryPDF, string>>[] {
                                                                                a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.Date, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                                                                                a => a.Message,
                                                                                a => a.AcknowledgementDate.HasValue ? TimeZoneInfo.ConvertTime(a.AcknowledgementDate.Value, TimeZoneInfo.Utc, tzInfo)
                                                                                                                       .ToString(this._dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)) : "",
                                                                                a => a.AcknowledgementAdmin,
                                                                                a => a.AcknowledgementMessage
                                                                           });
        }

        /// <summary>
        /// Unlike the CSV and PDF variants, no rows are flattened here; the raw alert results go to
        /// the HTML generator along with the zone, date format and military-time flag, and the
        /// generator does its own formatting.
        /// </summary>
        public async Task<string> AlertHistoryHTML(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds)
        {
            this._reportQueries.CorrectParameterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<AlertHistory> query = await _reportQueries.BuildAlertHistoryQuery(request, session, db, partitionIds);

            // ToArray materialises the results so the HTML generator receives a fixed array.
            return await this._reportQueries.GenerateAlertHistoryHtmlContent<AlertHistory>(Lang.Reporting.Title_AlertHistory, tzInfo, session.DateFormat, session.MilitaryTime, query.Results.ToArray());
        }

        /// <summary>
        /// Builds the alert report in the requested format and e-mails it to the session's own
        /// address, copying ccAdmins. It returns true on success and false if generating or sending
        /// threw.
        /// </summary>
        public async Task<bool> SendAlertHistoryEmail(AlertHistoryReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, string reportName, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
        {
            try
            {
                // Only CSV and PDF are matched explicitly; any other attachment type value falls
                // through to the HTML branch.
                switch (attachmentType)
                {
                    case ReportAttachementType.Csv:
                        {
                            byte[] csv = await AlertHistoryCSV(request, session, db, partitionIds);
                            // The file name is built after the export has run, so it is based on
                            // the request as already corrected by CorrectParameterDates.
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_AlertActivity, "csv", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                            break;
                        }
                    case ReportAttachementType.Pdf:
                        {
                            byte[] pdf = await AlertHistoryPDF(request, session, db, partitionIds);
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_AlertActivity, "pdf", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                            break;
                        }
                    default:
                        {
                            string htmlContent = await AlertHistoryHTML(request, session, db, partitionIds);
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_AlertActivity, "html", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                            break;
                        }
                }

                return true;
            }
            catch (Exception e)
            {
                // Every exception from building or sending is caught here and written to the
                // console. The caller sees only the false result, not the cause.
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the health history query response as is, with no time zone lookup or flattening,
        /// for callers that format the data themselves.
        /// </summary>
        public async Task<ReportResponse<HealthHistory>> HealthHistory(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<string> types, List<OrderBy> orderBy)
        {
            this._reportQueries.CorrectParameterDates(request);

            // Type names that do not parse as HealthIssueType are silently dropped, so the query
            // receives only valid values. Because these overloads are case-sensitive, "battery" is
            // dropped if the member is named Battery. Numeric strings are accepted as the matching
            // enum value.
            List<HealthIssueType> healthTypes = types.Where(e => Enum.TryParse<HealthIssueType>(e, out _))
                                                     .Select(e => Enum.Parse<HealthIssueType>(e))
                                                     .ToList();
            return await this._reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
        }

        /// <summary>
        /// Produces the health history as CSV bytes, with one row per record of each health issue.
        /// </summary>
        public async Task<byte[]> HealthHistoryCSV(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<string> types, List<OrderBy> orderBy)
        {
            // Parsing the type filter before the date correction is independent of it; the order
            // of these two steps does not matter.
            List<HealthIssueType> healthTypes = types.Where(e => Enum.TryParse<HealthIssueType>(e, out _))
                                                     .Select(e => Enum.Parse<HealthIssueType>(e))
                                                     .ToList();
            this._reportQueries.CorrectParameterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<HealthHistory> query = await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
            List<HealthHistoryCSV> results = new List<HealthHistoryCSV>();

            // Each record becomes a row tagged with its parent issue's type, so an issue with no
            // records contributes nothing to the file.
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
                        Value = record.Value
                    });
                }
            }

            // Five headers are paired by position with five formatters. The time column is
            // converted from UTC into the request's zone, type and status are written with their
            // enum names, and the message and value are passed through unchanged.
            return this._reportQueries.GenerateCSVContent(results, new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Type, Lang.Reporting.Column_Status, 
                                                                                           Lang.Reporting.Column_Message, Lang.Reporting.Column_Value },
                                                                            new Expression<Func<HealthHistoryCSV, string>>[] { 
                                                                                a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.Date, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                                                                                a => a.Type.ToString(),
                                                                                a => a.Status.ToString(),
                                                                                a => a.Message, 
                                                                                a => a.Value
                                                                            });
        }

        /// <summary>
        /// Same rows as HealthHistoryCSV, rendered into a PDF table under the health history title.
        /// </summary>
        public async Task<byte[]> HealthHistoryPDF(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<string> types, List<OrderBy> orderBy)
        {
            List<HealthIssueType> healthTypes = types.Where(e => Enum.TryParse<HealthIssueType>(e, out _))
                                                     .Select(e => Enum.Parse<HealthIssueType>(e))
                                                     .ToList();
            this._reportQueries.CorrectParameterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<HealthHistory> query = await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);
            List<HealthHistoryPDF> results = new List<HealthHistoryPDF>();

            foreach (var issue in query.Results)
            {
                foreach (var record in issue.Records)
                {
                    results.Add(new HealthHistoryPDF
                    {
                        Date = record.OccurredOn,
                        Type = issue.Type,
                        Status = record.Status,
                        Message = record.Message,
                        Value = record.Value
                    });
                }
            }

            // The formatters match the CSV version, so the PDF and CSV show identical cell text
            // for the same record.
            return this._reportQueries.GenerateTable(Lang.Reporting.Title_HealthHistory, null, null, null, results, new string[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Type, Lang.Reporting.Column_Status, 
                                                                                           Lang.Reporting.Column_Message, Lang.Reporting.Column_Value },
                                                                            new Expression<Func<HealthHistoryPDF, string>>[] { 
                                                                                a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.Date, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                                                                                a => a.Type.ToString(),
                                                                                a => a.Status.ToString(),
                                                                                a => a.Message, 
                                                                                a => a.Value
                                                                            });
        }

        /// <summary>
        /// Passes the unflattened issues, with their records, to the HTML generator together with
        /// the zone and the session's date settings.
        /// </summary>
        public async Task<string> HealthHistoryHTML(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<string> types, List<OrderBy> orderBy)
        {
            List<HealthIssueType> healthTypes = types.Where(e => Enum.TryParse<HealthIssueType>(e, out _))
                                                     .Select(e => Enum.Parse<HealthIssueType>(e))
                                                     .ToList();
            this._reportQueries.CorrectParameterDates(request);
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            ReportResponse<HealthHistory> query = await _reportQueries.BuildHealthHistoryQuery(request, session, db, healthTypes, orderBy);

            return await this._reportQueries.GenerateHealthHistoryHtmlContent<HealthHistory>(Lang.Reporting.Title_HealthHistory, tzInfo, session.DateFormat, session.MilitaryTime, query.Results.ToArray());
        }

        /// <summary>
        /// Mirrors SendAlertHistoryEmail for health history. The types and orderBy lists are
        /// forwarded unchanged to the chosen export method.
        /// </summary>
        public async Task<bool> SendHealthHistoryEmail(HealthHistoryReportBase request, IAdminSession session, MainDatabaseContext db, List<string> types, List<OrderBy> orderBy, string reportName, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
        {
            try
            {
                // Any attachment type other than CSV or PDF is sent as HTML.
                switch (attachmentType)
                {
                    case ReportAttachementType.Csv:
                        {
                            byte[] csv = await HealthHistoryCSV(request, session, db, types, orderBy);
                            // The file name is built after the export has run, so it uses the
                            // request dates as corrected inside HealthHistoryCSV.
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_HealthHistory, "csv", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                            break;
                        }
                    case ReportAttachementType.Pdf:
                        {
                            byte[] pdf = await HealthHistoryPDF(request, session, db, types, orderBy);
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_HealthHistory, "pdf", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                            break;
                        }
                    default:
                        {
                            string htmlContent = await HealthHistoryHTML(request, session, db, types, orderBy);
                            string fileName = await this._reportQueries.GenerateFileName(Lang.Reporting.File_HealthHistory, "html", request, session.DateFormat, session.MilitaryTime);

                            await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                            break;
                        }
                }

                return true;
            }
            catch (Exception e)
            {
                // Failures in generation or sending are written to the console and reported to the
                // caller only as false.
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns null whenever the reader lists fail validation or name a reader the session
        /// cannot see. Otherwise it returns HTML listing each permitted user's in and out times and
        /// hours.
        /// </summary>
        public async Task<string?> UserTimeTrackingHTML(MainDatabaseContext db, IAdminSession session, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds)
        {
            // Any non-null validation result is discarded here; the caller gets only null, not the
            // reason.
            ValidationResult? valResult = _reportQueries.ValidateTimeTrackingReaders(inReaderIds, outReaderIds);

            if (valResult != null)
                return null;

            // Selects readers on panels the session may view, skipping soft-deleted ones and
            // keeping only the requested ids.
            var inReaders = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                                                         .SelectMany(a => a.Readers)
                                                         .FilterSoftDeleted()
                                                         .Where(a => inReaderIds.Contains(a.Id))
                                                         .ToListAsync();
            // FirstOrDefault yields 0 when every requested id was found, so a non-zero value means
            // a reader was missing or not permitted. For example, requesting [4, 7] when only 4 is
            // visible gives 7, and the method returns null.
            int? failedIn = inReaderIds.Where(a => !inReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
            if (failedIn != 0)
                return null;

            // Repeats the same permission and soft-delete lookup for the exit readers.
            var outReaders = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                                                          .SelectMany(a => a.Readers)
                                                          .FilterSoftDeleted()
                                                          .Where(a => outReaderIds.Contains(a.Id))
                                                          .ToListAsync();
            // Any exit reader id not found among the visible readers ends the report with null, as
            // for the entry readers.
            int? failedOut = outReaderIds.Where(a => !outReaders.Select(b => b.Id).Contains(a)).FirstOrDefault();
            if (failedOut != 0)
                return null;

            // Collects ids of undeleted users in undeleted partitions of the session's customer
            // that the session may view. Distinct is needed because a user in several partitions
            // would otherwise be listed once per partition.
            var users = await db.Partitions.SelectMany(e => e.Users)
                                        .Where(e => e.User.DeletedOn == null && e.Partition.DeletedOn == null && e.User.CustomerId == session.CustomerId)
                                        .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_UserTimeTracking)
                                        .Select(e => e.User)
                                        .Distinct()
                                        .Select(e => e.Id)
                                        .ToListAsync();

            // The query is limited to the validated reader ids and to the permitted user ids
            // gathered above.
            var sqlResults = await _reportQueries.BuildUserTrackingQuery(session, db, request, inReaderIds, outReaderIds, users);

            // The SQL rows are materialised and grouped in memory by user. Card number, site code
            // and names are taken from the user's first row. Each row becomes one time entry, with
            // hours rounded to two decimals, so 7.456 becomes 7.46.
            var results = sqlResults.ToList().GroupBy(a => a.UserId).Select(a => new UserTimeTrackingEntry
            {
                CardNumber = a.First().CardNumber,
                SiteCode = a.First().SiteCode,
                FirstName = a.First().FirstName,
                LastName = a.First().LastName,
                UserId = a.Key,
                Entries = a.Select(b => new UserTimeTrackingEntry.UserTimeTrackingTimeEntry
                {
                    Hours = Math.Round(b.Hours, 2),
                    InTime = b.InTime,
                    OutTime = b.OutTime
                }).ToList()
            }).AsQueryable();

            // ToArray runs the in-memory grouping and hands the finished entries to the HTML
            // generator under the time-tracking title.
            return this._reportQueries.GenerateUserTimeTrackingHtmlContent(Lang.Reporting.Title_UserTimeTracking, results.ToArray());
        }
    }
}
