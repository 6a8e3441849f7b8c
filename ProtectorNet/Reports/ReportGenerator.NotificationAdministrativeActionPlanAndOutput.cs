/*
 * Produces administrator activity reports in two forms: paged results for on-screen viewing, and
 * CSV, PDF or HTML exports of notification history, administrator change logs, action plan
 * activity and output activity. Each export sets the request to page 1 with a page size of
 * int.MaxValue. It then has _reportQueries build the rows and passes them, with parallel arrays of
 * column headers and string selectors, to a CSV, table or HTML generator. Stored UTC times are
 * converted per row to the request's time zone and formatted with the session's date settings. The
 * Send...Email methods copy a DateRangeReport into the specific request type, call the matching
 * export, name the file and mail it, and turn any exception into false.
 */
using ProtectorNet.AdminActivity;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Reports;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using System;

using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Reports
{
    using DateHelpers = ProtectorNet.Data.Helpers.DateHelpers;

    public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Builds the notification history PDF over every matching row, not one page. The three
        /// headers and the three selectors list Time, Event and Message in the same order.
        /// </summary>
        public async Task<byte[]> NotificationReportPDF(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
        {
            // Resolved from the request's standard zone name and captured by the Time selector,
            // which shifts each row's UtcTime into the administrator's zone.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            // Runs before the query is built, so any change it makes to the request is what
            // BuildNotificationQuery reads.
            _reportQueries.CorrectParameterDates(request);

            // Page 1 with a size of int.MaxValue makes a single page hold every match, and the
            // skip works out to (1 - 1) * size = 0. These assignments also change the caller's
            // request object.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            // Only Results is used from the response; its paging figures play no part in the PDF.
            ReportResponse<NotificationHistory> results = await _reportQueries.BuildNotificationQuery(request, session, db, partitionIds, notificationTypes, orderBy, includeDeleted);

            // The three nulls mean no date range or zone is given for the header. In the Time
            // selector, SpecifyKind marks the stored value as UTC so its kind agrees with the
            // source zone handed to ConvertTime. ConvertTime throws when a Local-kind value is
            // paired with a non-local source. The Event selector builds a resource key from
            // "StateId_" followed by the identifier. ResourceManager.GetString returns null when
            // no entry exists for that key.
            return _reportQueries.GenerateTable(Reporting.Title_NotificationReport, null, null, null, results.Results, new[]
            {
                Reporting.Column_Time,
                Reporting.Column_Event,
                Reporting.Column_Message
            }, new Expression<Func<NotificationHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => Enums.ResourceManager.GetString("StateId_" + a.NotificiationIdentifier),
                a => a.Message
            });
        }

        /// <summary>
        /// Mails a notification report in the chosen format after copying the caller's
        /// DateRangeReport into a NotificationReportBase. It returns true only when building,
        /// naming and sending the file all finish without throwing.
        /// </summary>
        public async Task<bool> SendNotificationReportEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<string> notificationTypes, List<OrderBy> orderBy, string reportName, bool includeDeleted,
            ReportAttachementType attachmentType, List<string> ccAdmins = null)
        {
            try
            {

                // The serialize-then-deserialize round trip copies every property the two types
                // share by JSON name into a new NotificationReportBase. Properties that
                // DateRangeReport lacks keep their defaults. A null request serializes to "null"
                // and comes back as null.
                NotificationReportBase reportBase =
                    JsonConvert.DeserializeObject<NotificationReportBase>(JsonConvert.SerializeObject(request));

                // Catches the null-request case before any query runs.
                if (reportBase == null)
                    return false;

                // Only CSV and PDF are tested explicitly; any other attachment value falls through
                // to the HTML branch.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    // The export is built from the copied reportBase, while the file name below is
                    // built from the original request.
                    var csv = await NotificationReportCSV(reportBase, session, db, partitionIds,
                        notificationTypes, orderBy, includeDeleted);

                    // The name combines the notifications file label, the extension and the
                    // request's dates, formatted with the session's date format and 24-hour
                    // setting.
                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_Notifications, "csv", request, session.DateFormat, session.MilitaryTime);

                    // Sent to the session administrator's address within the session's tenant,
                    // with ccAdmins as extra recipients; a null ccAdmins is passed on as is.
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var csv = await NotificationReportPDF(reportBase, session, db, partitionIds,
                        notificationTypes, orderBy, includeDeleted);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_Notifications, "pdf", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailPDF(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else
                {
                    // The HTML branch yields a string body rather than bytes, so it goes through
                    // SendEmailHtml instead of an attachment sender.
                    string htmlContent = await NotificationReportHTML(reportBase, session, db, partitionIds,
                        notificationTypes, orderBy, includeDeleted);


                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_Notifications, "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);

                }

                return true;
            }
            catch (Exception ex)
            {
                // Only the message is written. The exception is swallowed, and the caller learns
                // of the failure solely through the false result.
                Console.WriteLine(ex.Message);
                return false;
            }

        }




        /// <summary>
        /// Returns one page of administrator change-log entries for on-screen viewing. Only
        /// top-level entries are paged, and each one carries its child entries through Related.
        /// </summary>
        public async Task<AdministrativeReportResponse> AdministrativeReport(MainDatabaseContext db, AdministrativeReportBase request,
            IAdminSession session, List<int> selectedAdministrators, List<int> selectedUsers, List<int> partitionIds, string filter,
            List<OrderBy> orderBy)
        {
            // Keeps only entries with no ParentId. Child entries therefore never count toward the
            // total or take a row of their own; they are reached through Related instead.
            var baseQuery = (await _reportQueries.BuildAdminReportQuery(db, request, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy)).Where(e => !e.ParentId.HasValue);

            // The count runs on the filtered query before Skip and Take, so the total covers all
            // pages.
            int total = await baseQuery.CountAsync();
            int pages = 0;

            // With zero records, pages stays 0. Otherwise it rounds up: 45 records at a PageSize
            // of 20 give ceil(2.25) = 3 pages.
            if (total > 0)
                pages = (int)(Math.Ceiling((double)total / request.PageSize));

            // Include loads each entry's Related children along with it. CurrentPage counts from
            // 1, so page 2 at size 20 skips 20 rows and takes the next 20.
            baseQuery = baseQuery.Include(e => e.Related).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

            // Materializing here means the projection below runs in memory, where ParseChanges and
            // Generate can be called on the loaded entities.
            var records = await baseQuery.ToListAsync();

            // Change text and log lines are rendered in the request's time zone. Top-level entries
            // call Generate with false, false, and related entries with true, true.
            // GetValueOrDefault turns a null Source into its type's default. The projection is
            // lazy and runs once, at ToList below.
            var result = records.Select(e => new AdministrativeReportRecord
            {
                Id = e.Id,
                ChangedOn = e.ChangedOn,
                AdministratorId = e.AdministratorId,
                Changes = _adminActivityMessageGenerator.ParseChanges(e.Changes, request.TimeZone),
                Administrator = e.Administrator.Name,
                Type = e.ActivityType,
                IpAddress = e.IpAddress,
                Source = e.Source.GetValueOrDefault(),
                LogEntry = _adminActivityMessageGenerator.Generate(e, request.TimeZone, false, false),
                Related = e.Related.Select(f => new SubAdminRecord
                {
                    Type = f.ActivityType,
                    LogEntry = _adminActivityMessageGenerator.Generate(f, request.TimeZone, true, true)
                }).ToList(),
            });

            // Page number and size are echoed from the request; pages is the figure computed
            // above.
            return new AdministrativeReportResponse(pages, request.CurrentPage, request.PageSize, result.ToList());
        }

        /// <summary>
        /// Exports the change log as CSV. The ParentId filter used by the paged view is not applied
        /// here, so every row the query builder returns is written.
        /// </summary>
        public async Task<byte[]> AdministrativeReportCSV(MainDatabaseContext db, AdministrativeReportBase request,
            IAdminSession session, List<int> selectedAdministrators, List<int> selectedUsers, List<int> partitionIds, string filter,
            List<OrderBy> orderBy)
        {
            // Forces one page holding every row, and modifies the caller's request in place.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildAdminReportQuery(db, request, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

            // Looked up once and captured by the Time selector for every row.
            TimeZoneInfo timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Each row's administrator name is read through its Administrator navigation. Every
            // message is generated with true, true, the same flags used for nested entries on the
            // paged view.
            return _reportQueries.GenerateCSVContent<AdministrativeActivity>(baseQuery, new[]
            {
                Reporting.Column_Time,
                Reporting.Column_Administrator,
                Reporting.Column_Message
            }, new Expression<Func<AdministrativeActivity, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.ChangedOn, DateTimeKind.Utc), TimeZoneInfo.Utc, timeZone), session),
                a => a.Administrator.Name,
                a => _adminActivityMessageGenerator.Generate(a, request.TimeZone, true, true)
            });
        }

        /// <summary>
        /// PDF form of the change log, with the same three columns as the CSV; the table header
        /// also receives the date range and zone.
        /// </summary>
        public async Task<byte[]> AdministrativeReportPDF(MainDatabaseContext db, AdministrativeReportBase request,
            IAdminSession session, List<int> selectedAdministrators, List<int> selectedUsers, List<int> partitionIds, string filter,
            List<OrderBy> orderBy)
        {
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildAdminReportQuery(db, request, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

            TimeZoneInfo timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // StartDate and StopDate go to the header as stored on the request, together with the
            // zone looked up again by name.
            return _reportQueries.GenerateTable(Reporting.Title_AdministrativeHistory, request.StartDate, request.StopDate, SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone), baseQuery, new[]
            {
                Reporting.Column_Time,
                Reporting.Column_Administrator,
                Reporting.Column_Message
            }, new Expression<Func<AdministrativeActivity, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.ChangedOn, DateTimeKind.Utc), TimeZoneInfo.Utc, timeZone), session),
                a => a.Administrator.Name,
                a => _adminActivityMessageGenerator.Generate(a, request.TimeZone, true, true)
            });
        }

        /// <summary>
        /// HTML form of the change log. Its headers and selectors match the CSV and PDF exports, so
        /// a change to one column set should be mirrored in the other two.
        /// </summary>
        public async Task<string> AdministrativeReportHTML(MainDatabaseContext db, AdministrativeReportBase request,
            IAdminSession session, List<int> selectedAdministrators, List<int> selectedUsers, List<int> partitionIds, string filter,
            List<OrderBy> orderBy)
        {
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildAdminReportQuery(db, request, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            string htmlContent = _reportQueries.GenerateHtmlContent(Reporting.Title_AdministrativeHistory, request.StartDate, request.StopDate,
                SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone), baseQuery,
                new[]
                {
                    Reporting.Column_Time,
                    Reporting.Column_Administrator,
                    Reporting.Column_Message
                },
                new Expression<Func<AdministrativeActivity, string>>[]
                {
                    a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.ChangedOn, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                    a => a.Administrator.Name,
                    a => _adminActivityMessageGenerator.Generate(a, request.TimeZone, true, true)
                }
                );
            return htmlContent;


        }

        /// <summary>
        /// Mails the change log after copying the DateRangeReport into an AdministrativeReportBase;
        /// the result follows the same true/false rule as the notification email.
        /// </summary>
        public async Task<bool> SendAdministrativeReportEmail(MainDatabaseContext db, DateRangeReport request,
            IAdminSession session, List<int> selectedAdministrators, List<int> partitionIds, List<OrderBy> orderBy,
            string reportName, ReportAttachementType attachmentType, List<string> ccAdmins = null)
        {
            try
            {

                // Same JSON round trip as the other emails: shared properties are copied by name,
                // and a null request yields null.
                AdministrativeReportBase adminReportBase = JsonConvert.DeserializeObject<AdministrativeReportBase>(JsonConvert.SerializeObject(request));



                // The email path takes no user or text-filter inputs, so an empty user list and a
                // null filter are passed to the export.
                List<int> selectedUsers = new List<int>();
                string filter = null;

                // Checked after the locals are set, but still before any query runs.
                if (adminReportBase == null)
                    return false;

                // Only CSV and PDF are matched explicitly; every other value produces an HTML
                // body.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await AdministrativeReportCSV(db, adminReportBase, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

                    // Uses the admin-log file label with the original request's dates and the
                    // session's date settings.
                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_AdminLog, "csv", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var pdf = await AdministrativeReportPDF(db, adminReportBase, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_AdminLog, "pdf", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailCSV(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    // Builds the HTML body from the same query path as the on-demand HTML export.
                    string htmlContent = await AdministrativeReportHTML(db, adminReportBase, session, selectedAdministrators, selectedUsers, partitionIds, filter, orderBy);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_AdminLog, "html", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }


                return true;
            }
            catch (Exception ex)
            {

                // Only the message is logged, and failure reaches the caller as false.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns paged action plan activity for on-screen viewing. Unlike the exports, it keeps
        /// the caller's page number and page size.
        /// </summary>
        public async Task<DoorActivityReportResponse> ActionPlanActivity(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            // Adjusts the request's dates before the history query reads them.
            _reportQueries.CorrectParameterDates(request);

            // The builder does the paging itself. Its total pages, current page, page size and
            // results are copied field by field into a DoorActivityReportResponse.
            var resp = await _reportQueries.BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans,
                partitionIds, orderBy, notificationTypes, includeDeleted);

            return new DoorActivityReportResponse
            {
                TotalPages = resp.TotalPages,
                CurrentPage = resp.CurrentPage,
                PageSize = resp.PageSize,
                Results = resp.Results
            };
        }

        /// <summary>
        /// Exports action plan activity as CSV, with columns for time, action plan name and
        /// message.
        /// </summary>
        public async Task<byte[]> ActionPlanActivityCSV(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            // Date correction runs first, ahead of the zone lookup, the paging override and the
            // query.
            _reportQueries.CorrectParameterDates(request);

            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans,
                partitionIds, orderBy, notificationTypes, includeDeleted);

            // Receives the materialized Results list rather than a query. The selectors read
            // UtcTime, ActionPlanName and Message from each AccessHistory row.
            return _reportQueries.GenerateCSVContent<AccessHistory>(baseQuery.Results, new[]
            {
                Reporting.Column_Time,
                Reporting.Column_ActionPlan,
                Reporting.Column_Message
            }, new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.ActionPlanName,
                a => a.Message
            });
        }

        /// <summary>
        /// HTML export of action plan activity. Its header range and every row time are shown in
        /// the request's zone.
        /// </summary>
        public async Task<string> ActionPlanActivityHTML(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);

            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans,
                partitionIds, orderBy, notificationTypes, includeDeleted);

            // StartDate.Value and StopDate.Value throw InvalidOperationException if either date is
            // null after correction. Each date is marked UTC and then converted, so the header
            // shows the range in the administrator's zone.
            string htmlContent = _reportQueries.GenerateHtmlContent(Reporting.Title_ActionPlanActivity,
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                tzInfo, baseQuery.Results,
                new[]
                {
                    Reporting.Column_Time,
                    Reporting.Column_ActionPlan,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[]
                {
                    a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                    a => a.ActionPlanName,
                    a => a.Message
                }
            );
            return htmlContent;
        }

        /// <summary>
        /// PDF export of action plan activity, with the same columns and selectors as the CSV and
        /// HTML forms.
        /// </summary>
        public async Task<byte[]> ActionPlanActivityPDF(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);

            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildActionPlanHistoryQuery(request, session, db, selectedActionPlans,
                partitionIds, orderBy, notificationTypes, includeDeleted);

            // The header range is converted from UTC into tzInfo. Value throws if either date is
            // null after correction.
            byte[] actionPlan = _reportQueries.GenerateTable(Reporting.Title_ActionPlanActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo, baseQuery.Results,
                new[]
                {
                    Reporting.Column_Time,
                    Reporting.Column_ActionPlan,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[]
                {
                    a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                    a => a.ActionPlanName,
                    a => a.Message
                }
            );
            return actionPlan;
        }

        /// <summary>
        /// Mails action plan activity; attachmentType defaults to CSV when the caller leaves it
        /// out.
        /// </summary>
        public async Task<bool> SendActionPlanActivityEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db,
            List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, string reportName,
            List<string> notificationTypes = null, bool includeDeleted = false, ReportAttachementType attachmentType = ReportAttachementType.Csv,
            List<string> ccAdmins = null)
        {
            try
            {

                // Copies the shared properties of the DateRangeReport into a new
                // ActionPlanActivityReportBase; a null request comes back as null.
                ActionPlanActivityReportBase reportBase =
                    JsonConvert.DeserializeObject<ActionPlanActivityReportBase>(JsonConvert.SerializeObject(request));

                if (reportBase == null)
                    return false;


                // CSV and PDF are tested explicitly, and every other value takes the HTML branch.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await ActionPlanActivityCSV(reportBase, session, db, selectedActionPlans, partitionIds, orderBy, notificationTypes, includeDeleted);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_ActionPlanActivity, "csv", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var pdf = await ActionPlanActivityPDF(reportBase, session, db, selectedActionPlans, partitionIds, orderBy, notificationTypes, includeDeleted);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_ActionPlanActivity, "pdf", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    // The HTML body is built through ActionPlanActivityHTML, which throws if
                    // either date is still null; that exception ends in the catch below.
                    string htmlContent = await ActionPlanActivityHTML(reportBase, session, db, selectedActionPlans,
                        partitionIds, orderBy, notificationTypes, includeDeleted);

                    string fileName = await _reportQueries.GenerateFileName(Reporting.File_ActionPlanActivity, "html", request, session.DateFormat, session.MilitaryTime);

                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);

                }

                return true;
            }
            catch (Exception ex)
            {
                // Logs only the message, and reports failure to the caller as false.
                Console.WriteLine(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns paged output activity. Total pages come from the query result, while the page
        /// number and page size are echoed from the request.
        /// </summary>
        public async Task<OutputActivityReportResponse> OutputActivity(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            // Adjusts the request's dates before BuildOutputHistoryQuery reads them.
            _reportQueries.CorrectParameterDates(request);

            var baseQuery =
                await _reportQueries.BuildOutputHistoryQuery(request, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);

            return new OutputActivityReportResponse
            {
                TotalPages = baseQuery.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.Results
            };
        }

        /// <summary>
        /// Exports output activity as CSV, with four columns: time, panel, output and message.
        /// </summary>
        public async Task<byte[]> OutputActivityCSV(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
            int[] partitionIds, List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);

            // Captured by the Time selector to convert each row's UtcTime, marked as UTC, into the
            // administrator's zone.
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery =
                await _reportQueries.BuildOutputHistoryQuery(request, session, db, partitionIds, selectedOutputs, orderBy, notificationTypes, includeDeleted);

            // Panel and output names come straight from each AccessHistory row. The header array
            // and the selector array both have four entries in the same order.
            byte[] output = _reportQueries.GenerateCSVContent<AccessHistory>(baseQuery.Results, new[]
            {
                Reporting.Column_Time,
                Reporting.Column_Panel,
                Reporting.Column_Output,
                Reporting.Column_Message
            }, new Expression<Func<AccessHistory, string>>[]
            {
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
                a => a.PanelName,
                a => a.OutputName,
                a => a.Message
            });

            return output;
        }


    }
}
