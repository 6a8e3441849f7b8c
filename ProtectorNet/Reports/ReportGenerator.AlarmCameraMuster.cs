/*
 * Builds activity and muster reports for a building access-control system and returns them as
 * paged responses, CSV bytes, HTML strings or PDF bytes, or emails them as attachments. Each
 * export method follows the same steps. It adjusts the request dates through _reportQueries,
 * resolves the time zone, and widens paging to a single page that holds every row. It then has
 * _reportQueries build the query and render the rows, using an array of column headers and a
 * matching array of expressions that turn each AccessHistory row into strings. The Send*Email
 * methods choose an export by attachment type, build a file name, send the result through the
 * SendEmail* helpers and turn any exception into a false return. Muster first narrows the
 * requested areas to the sites the session may read, then builds the report.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using System.Data;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime;
using System.Security.Cryptography;
using MailKit;
using MimeKit;
using ProtectorNet.Auth.Abstract;
using LinqKit;
using String = System.String;
using ProtectorNet.NCE;
using ProtectorNet.Config.Abstract;
using Microsoft.VisualStudio.Threading;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using MigraDoc.Rendering;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes.Charts;
using ProtectorNet.CommonActors;
using Newtonsoft.Json.Linq;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Renders every matching user-activity row into PDF bytes. The method changes the caller's
        /// request object: it adjusts the dates and resets the paging, so a caller that reuses the
        /// request later sees those changes.
        /// </summary>
        public async Task<byte[]> UserActivityPDF(UserActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedUsers, List<OrderBy> orderBy,
            List<string> notificationTypes, bool includeDeleted = false)
        {
            // Runs before the paging reset and before the query is built, so both the query and
            // the title's period use the adjusted dates.
            _reportQueries.CorrectParameterDates(request);
            // The zone is looked up from the request's standard name. The row lambdas below
            // capture it, so the period header and every row time are shown in the same zone.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            // CurrentPage 1 with int.MaxValue as page size makes the single page cover the whole
            // result, so the query's Results hold every row rather than one screen's worth.
            request.PageSize = int.MaxValue;

            // This must come after the paging reset; built earlier, it would return only the page
            // the caller had asked for.
            var baseQuery = await _reportQueries.BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);
            // Headers and expressions are parallel arrays, and the nth header labels the nth
            // expression. A new column needs an entry in both arrays at the same index. Device
            // shows the door name, or the elevator name when the door is null, then "::" and the
            // reader, or the floor when the reader is null. For example, door "Lobby" with reader
            // "In" gives "Lobby::In", and an elevator "Car 1" at floor "3" gives "Car 1::3". User
            // gives "user1::12-3456" with a card, or "user1::" without one, because C#
            // concatenates null as empty.
            var output = _reportQueries.GenerateTable(
                Reporting.Title_UserActivity,
                request.StartDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                request.StopDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Site,
                    Reporting.Column_Device,
                    Reporting.Column_User,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.SiteName,
                    a => (a.Doorname != null ? a.Doorname : a.Elevatorname) + "::" + (a.ReaderName != null ? a.ReaderName : a.Floorname),
                    a => a.UserName + "::" + (a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null),
                    a => a.Message,
                });

            return output;
        }

        /// <summary>
        /// Generate, save, and email generated user activity report.
        /// </summary>
        public async Task<bool> SendUserActivityEmail(DateRangeReport request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedUsers, List<OrderBy> orderBy, string reportName, List<string> notificationTypes, bool includeDeleted = false, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
        {
            // Every failure, including a failure to send the email, is written to the console and
            // reported only as false, so callers never see the exception.
            try
            {
                // The JSON round-trip copies the DateRangeReport into a new
                // UserActivityReportBase, matching properties by name. Properties the request
                // lacks keep their defaults. A null request serializes to "null", deserializes to
                // null and returns false here.
                var reportBase = JsonConvert.DeserializeObject<UserActivityReportBase>(JsonConvert.SerializeObject(request));
                if (reportBase == null) return false;
                // Only CSVFile and PDFFile are checked, so every other attachment type produces
                // HTML.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    // The export works on the copy in reportBase, so its date and paging changes
                    // do not reach request. The file name below is therefore built from the
                    // request exactly as the caller passed it.
                    byte[] csv = await UserActivityCSV(reportBase, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_UserActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                    // The session's email is the recipient and ccAdmins is passed through
                    // unchanged, even when it is null.
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    byte[] pdf = await UserActivityPDF(reportBase, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_UserActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    var htmlContent = await UserActivityHTML(reportBase, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_UserActivity, "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }

                return true;
            }
            catch (Exception e)
            {
                // The exception text goes only to the console, and the caller just gets false.
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns one page of alarm-panel activity. Unlike the exports, this keeps the caller's
        /// CurrentPage and PageSize, and it echoes them back from the request next to the query's
        /// TotalPages.
        /// </summary>
        public async Task<RENBELIXAlarmActivityReportResponse> RENBELIXAlarmActivity(
            RENBELIXAlarmActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedAlarmPartitions,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);

            var baseQuery = await _reportQueries.BuildRENBELIXAlarmActivityQuery(request, session, db, partitions, selectedAlarmPartitions, orderBy, notificationTypes, includeDeleted);

            return new RENBELIXAlarmActivityReportResponse
            {
                TotalPages = baseQuery.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.Results
            };
        }

        /// <summary>
        /// Exports every matching alarm-panel row as CSV. It uses the same five columns as the HTML
        /// and PDF variants, but it passes no title, period or zone, because GenerateCSVContent
        /// takes only the rows, headers and expressions.
        /// </summary>
        public async Task<byte[]> RENBELIXAlarmActivityCSV(
            RENBELIXAlarmActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedAlarmPartitions,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildRENBELIXAlarmActivityQuery(request, session, db, partitions, selectedAlarmPartitions, orderBy, notificationTypes, includeDeleted);
            // The panel name fills the Column_Device1 header and the user name comes before it, so
            // the column order differs from the user-activity layout.
            var output = _reportQueries.GenerateCSVContent(baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Site,
                    Reporting.Column_User,
                    Reporting.Column_Device1,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.SiteName,
                    a => a.UserName,
                    a => a.PanelName,
                    a => a.Message,
                });

            return output;
        }

        /// <summary>
        /// Exports every matching alarm-panel row as an HTML string with a title and the report
        /// period. Before conversion, the period bounds are marked as UTC with SpecifyKind, the
        /// same way each row's UtcTime is.
        /// </summary>
        public async Task<string> RENBELIXAlarmActivityHTML(
            RENBELIXAlarmActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedAlarmPartitions,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildRENBELIXAlarmActivityQuery(request, session, db, partitions, selectedAlarmPartitions, orderBy, notificationTypes, includeDeleted);
            string htmlContent = _reportQueries.GenerateHtmlContent(
                Reporting.Title_RENBELIXAlarmActivity,
                request.StartDate.Value.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo),
                request.StopDate.Value.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Site,
                    Reporting.Column_User,
                    Reporting.Column_Device1,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.SiteName,
                    a => a.UserName,
                    a => a.PanelName,
                    a => a.Message,
                });
            return htmlContent;
        }

        /// <summary>
        /// Exports every matching alarm-panel row as PDF bytes. It uses the same paging reset,
        /// title and five columns as the HTML variant, but renders through GenerateTable.
        /// </summary>
        public async Task<byte[]> RENBELIXAlarmActivityPDF(
            RENBELIXAlarmActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedAlarmPartitions,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildRENBELIXAlarmActivityQuery(request, session, db, partitions, selectedAlarmPartitions, orderBy, notificationTypes, includeDeleted);
            var output = _reportQueries.GenerateTable(
                Reporting.Title_RENBELIXAlarmActivity,
                request.StartDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                request.StopDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Site,
                    Reporting.Column_User,
                    Reporting.Column_Device1,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.SiteName,
                    a => a.UserName,
                    a => a.PanelName,
                    a => a.Message,
                });

            return output;
        }

        /// <summary>
        /// Returns one page of camera activity. It calls BuildCameraActivityQuery directly, without
        /// adjusting dates here, and it copies CurrentPage and PageSize from the query's response
        /// instead of the request. The motion region, labels and labelConfidence are passed through
        /// as filters.
        /// </summary>
        public async Task<ReportResponse<AccessHistory>> CameraActivity(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedCameras,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted,
            string motionRegion,
            List<string> labels,
            float labelConfidence)
        {
            var resp = await _reportQueries.BuildCameraActivityQuery(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, labels, labelConfidence);

            return new ReportResponse<AccessHistory>
            {
                TotalPages = resp.TotalPages,
                CurrentPage = resp.CurrentPage,
                PageSize = resp.PageSize,
                Results = resp.Results
            };
        }

        /// <summary>
        /// Exports every matching camera event as CSV with six columns. The Type column joins
        /// EventDescription and StateValues with a space: "Motion" and "On" give "Motion On", and a
        /// null StateValues leaves a trailing space, as in "Motion ".
        /// </summary>
        public async Task<byte[]> CameraActivityCSV(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedCameras,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted,
            string motionRegion,
            List<string> labels,
            float labelConfidence)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildCameraActivityQuery(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, labels, labelConfidence);
            var output = _reportQueries.GenerateCSVContent(baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Type,
                    Reporting.Column_Site,
                    Reporting.Column_Device1,
                    Reporting.Column_User,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.EventDescription + " " + a.StateValues,
                    a => a.SiteName,
                    a => a.CameraName,
                    a => a.UserName,
                    a => a.Message,
                });

            return output;
        }
        /// <summary>
        /// The HTML variant of the camera export. It marks the period bounds as UTC before
        /// converting them to the site zone and uses the same six columns as the CSV.
        /// </summary>
        public async Task<string> CameraActivityHTML(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedCameras,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted,
            string motionRegion,
            List<string> labels,
            float labelConfidence)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildCameraActivityQuery(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, labels, labelConfidence);
            string htmlContent = _reportQueries.GenerateHtmlContent(
                Reporting.Title_CameraActivity,
                request.StartDate.Value.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo),
                request.StopDate.Value.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Type,
                    Reporting.Column_Site,
                    Reporting.Column_Device1,
                    Reporting.Column_User,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.EventDescription + " " + a.StateValues,
                    a => a.SiteName,
                    a => a.CameraName,
                    a => a.UserName,
                    a => a.Message
                });
            return htmlContent;
        }
        /// <summary>
        /// The PDF variant of the camera export. It passes the title, the converted period and the
        /// zone to GenerateTable along with the six camera columns.
        /// </summary>
        public async Task<byte[]> CameraActivityPDF(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedCameras,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted,
            string motionRegion,
            List<string> labels,
            float labelConfidence)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // return all results
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var baseQuery = await _reportQueries.BuildCameraActivityQuery(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, labels, labelConfidence);
            var output = _reportQueries.GenerateTable(
                Reporting.Title_CameraActivity,
                request.StartDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                request.StopDate.Value.ConvertTime(TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new[] {
                    Reporting.Column_Time,
                    Reporting.Column_Type,
                    Reporting.Column_Site,
                    Reporting.Column_Device1,
                    Reporting.Column_User,
                    Reporting.Column_Message
                },
                new Expression<Func<AccessHistory, string>>[] {
                    a => a.UtcTime.SpecifyKind(DateTimeKind.Utc).ConvertTime(TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => a.EventDescription + " " + a.StateValues,
                    a => a.SiteName,
                    a => a.CameraName,
                    a => a.UserName,
                    a => a.Message
                });

            return output;
        }

        /// <summary>
        /// Generate, save, and email generated Camera Events report.
        /// </summary>
        public async Task<bool> SendCameraActivityEmail(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedCameras,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted,
            string motionRegion,
            string reportName,
            ReportAttachementType attachmentType = ReportAttachementType.Csv,
            List<string> ccAdmins = null)
        {
            // This method has no labels or confidence parameters, so every branch passes null
            // labels and a confidence of 0.5.
            try
            {
                if (attachmentType == ReportAttachementType.Csv)
                {
                    // The request is passed straight through, not copied, so the export's date and
                    // paging changes are already applied when GenerateFileName reads the request
                    // on the next line.
                    var csv = await CameraActivityCSV(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, null, .5f);
                    // The file name prefix here is the literal "Camera Activity", not a Reporting
                    // resource as in the other reports.
                    var fileName = await _reportQueries.GenerateFileName("Camera Activity", "csv", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var pdf = await CameraActivityPDF(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, null, .5f);
                    var fileName = await _reportQueries.GenerateFileName("Camera Activity", "pdf", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    // Any attachment type other than CSVFile or PDFFile ends here and is sent as
                    // HTML.
                    var htmlContent = await CameraActivityHTML(request, session, db, partitionIds, selectedCameras, orderBy, notificationTypes, includeDeleted, motionRegion, null, 0.5f);
                    var fileName = await _reportQueries.GenerateFileName("Camera Activity", "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, from querying to sending, is written to the console and becomes
                // false.
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Build the muster report for the areas of the sites the user is allowed to see.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="request"></param>
        /// <param name="session">Logged in context</param>
        /// <returns></returns>
        public async Task<MusterReportDetailedResponse> Muster(
            MainDatabaseContext db,
            MusterReportBase request,
            List<int> areaIds,
            IAdminSession session
            )
        {
            // The parsed custom-field query is stored on the request before BuildMusterQuery runs,
            // so the query can use it.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);
            _reportQueries.CorrectParamaterDates(request);

            //Get the sites that the user is allowed to see
            var query = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Sites)
                .FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);
            // A SiteId narrows the permitted sites to that single site. If the user may not read
            // that site, nothing is left.
            if (request.SiteId.HasValue)
            {
                query = query.Where(e => e.Id == request.SiteId.Value);
            }
            // Areas are taken only from permitted sites. A null or empty areaIds list therefore
            // means every area of those sites, while a non-empty list is intersected with them.
            // For example, a request for [3, 9] by a user who can see areas 3 and 5 yields [3].
            var areaQuery = query.SelectMany(a => a.Areas);
            if (areaIds != null && areaIds.Count > 0)
                areaQuery = areaQuery.Where(a => areaIds.Contains(a.Id));

            // ToList runs the permission query now and replaces the caller's list with the
            // permitted ids only, so BuildMusterQuery never receives an area outside the user's
            // sites.
            areaIds = areaQuery.Select(a => a.Id).ToList();

            // When no permitted area remains, the method returns null rather than an empty
            // response, so every caller must check for null.
            if (areaIds.Count == 0)
                return null;

            // Only the filtered id list is passed on. The paging values in the response come from
            // the query's result.
            var response = await _reportQueries.BuildMusterQuery(request, session, db, areaIds);

            // output results
            return new MusterReportDetailedResponse
            {
                TotalPages = response.TotalPages,
                CurrentPage = response.CurrentPage,
                PageSize = response.PageSize,
                Results = response.Results
            };
        }

        /// <summary>
        /// Generate, save, and email generated muster report.
        /// </summary>
        public async Task<bool> SendMusterEmail(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session, string reportName, ReportAttachementType attachmentType = ReportAttachementType.Csv, List<string> ccAdmins = null)
        {
            // Only CSV is checked, so PDFFile and every other type are sent as HTML.
            try
            {
                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await MusterCSV(db, request, areaIds, session);
                    // A null export sends no email and returns false.
                    if (csv == null) return false;
                    // This overload builds the name from StartDate and the time zone instead of
                    // the whole request. A missing StartDate makes .Value throw, and the catch
                    // below turns that into false.
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_MusterReport, "csv", session.DateFormat, session.MilitaryTime, request.StartDate.Value, request.TimeZone);
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else
                {
                    var htmlContent = await MusterHTML(db, request, areaIds, session);
                    if (htmlContent == null) return false;
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_MusterReport, "html", session.DateFormat, session.MilitaryTime, request.StartDate.Value, request.TimeZone);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }

                return true;
            }
            catch (Exception e)
            {
                // Failures reach the caller only as false, with the details written to the
                // console.
                Console.WriteLine(e.ToString());
                return false;
            }
        }
    }
}
