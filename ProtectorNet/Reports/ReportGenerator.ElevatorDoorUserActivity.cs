/*
 * Builds elevator, door and user activity reports from access-history rows for one admin session.
 * Every export follows the same path: correct the request's dates, look up the report time zone,
 * widen paging to one page that holds every row, and run the matching query. The rows then go to a
 * CSV, HTML or PDF builder along with an array of headers and a matching array of per-row
 * selectors. DoorActivity and UserActivity skip the paging override and return a single page with
 * its paging figures. The email methods copy a date-range request into the report's own request
 * type, build one attachment through an export method and send it. Requests passed to the export
 * methods are changed in place.
 */
using System.Linq.Expressions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Newtonsoft.Json;
using ProtectorNet.Data.Helpers;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        #region Elevator Activity

        /// <summary>
        /// Returns every matching elevator activity row as CSV bytes, seven columns per row. The
        /// request is changed in place: its dates by the correction step and its paging fields
        /// below. A caller that reuses the request afterwards sees page 1 and an unbounded page
        /// size.
        /// </summary>
        public async Task<byte[]> ElevatorActivityCSV(
            ElevatorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedElevators,
            List<OrderBy> orderBy,
            List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            // This runs before the time zone lookup and the query, so both read the corrected
            // start and stop dates.
            _reportQueries.CorrectParameterDates(request);

            // The zone is looked up once and captured by the Time selector below, so every row is
            // shown in the report's zone rather than the server's.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            // Page 1 with a page size of int.MaxValue makes the paged query return every matching
            // row in one page. Without these two lines the export would hold only the caller's
            // current page.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            // Partitions, selected elevators, notification types and includeDeleted pass through
            // unchanged. With the widened page, Results holds the full row set.
            var results = await _reportQueries.BuildElevatorActivityQuery(request, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // Headers and selectors pair up by index, seven of each, so adding or moving a column
            // means changing both arrays together. The Time selector marks UtcTime as UTC before
            // converting it: 14:30 UTC in a zone at UTC−5 becomes 09:30, which is then formatted
            // with the admin's date settings. The card column is null when there is no card
            // number; otherwise it joins site code and card with a hyphen, so 12 and 3456 give
            // "12-3456".
            return _reportQueries.GenerateCSVContent(
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Elevator, Reporting.Column_Floor, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Elevatorname, a => a.Floorname, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.Message });
        }

        /// <summary>
        /// Uses the same query and the same seven columns as the CSV export, rendered as an HTML
        /// document under the floor activity title.
        /// </summary>
        public async Task<string> ElevatorActivityHTML(
            ElevatorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedElevators,
            List<OrderBy> orderBy,
            List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await _reportQueries.BuildElevatorActivityQuery(request, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // The heading's start and stop are marked as UTC and converted into the report zone,
            // so the range is shown as the admin chose it. Both .Value calls throw if a date is
            // still null after correction.
            return _reportQueries.GenerateHtmlContent<AccessHistory>(
                Reporting.Title_FloorActivity,
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Elevator, Reporting.Column_Floor, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Elevatorname, a => a.Floorname, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.Message });
        }

        /// <summary>
        /// Builds a PDF with five columns instead of seven: elevator and floor share one cell, and
        /// so do user and card, each pair joined by "::".
        /// </summary>
        public async Task<byte[]> ElevatorActivityPDF(
            ElevatorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedElevators,
            List<OrderBy> orderBy,
            List<string> notificationTypes = null,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await _reportQueries.BuildElevatorActivityQuery(request, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // Elevator "Car 2" and floor "Lobby" give the cell "Car 2::Lobby". A user "Alice" with
            // no card number gives "Alice::", because concatenating null adds an empty string. The
            // header array has five entries to match the five selectors.
            return _reportQueries.GenerateTable(
                Reporting.Title_FloorActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Elevator, Reporting.Column_User, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Elevatorname + "::" + a.Floorname, a => a.UserName + "::" + (a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber), a => a.Message });
        }

        /// <summary>
        /// Builds one elevator activity attachment and emails it to the session admin and any
        /// ccAdmins in the session's tenant. Returns true once the send call completes. Returns
        /// false on any failure, whether in the query, the rendering or the mail step; the error is
        /// only written to the console.
        /// </summary>
        public async Task<bool> SendElevatorActivityEmail(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedElevators,
            List<OrderBy> orderBy,
            string reportName,
            List<string> notificationTypes = null,
            bool includeDeleted = false,
            ReportAttachementType attachmentType = ReportAttachementType.Csv,
            List<string> ccAdmins = null)
        {
            try
            {
                // Serialising and then deserialising copies the DateRangeReport's values into an
                // ElevatorActivityReportBase by matching JSON property names. Properties the
                // source lacks keep their defaults. The export changes only this copy, so the
                // caller's request stays as it was.
                var reportBase = JsonConvert.DeserializeObject<ElevatorActivityReportBase>(JsonConvert.SerializeObject(request));
                // Deserialising gives null only for a JSON null, so this check stops a null
                // request from reaching the exports.
                if (reportBase == null) return false;

                // Csv and Pdf are matched explicitly; every other attachment type falls through to
                // HTML.
                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await ElevatorActivityCSV(reportBase, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);
                    // The file name comes from the original request, not the copy, so date
                    // corrections and paging changes made during export do not reach it. The
                    // admin's date format and 24-hour setting shape the name.
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_ElevatorActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    // The PDF is rendered from the copy, so its heading shows the copy's corrected
                    // dates.
                    var pdf = await ElevatorActivityPDF(reportBase, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_ElevatorActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    var htmlContent = await ElevatorActivityHTML(reportBase, session, db, partitions, selectedElevators, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_ElevatorActivity, "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                }

                return true;
            } catch (Exception ex)
            {
                // Catching here keeps the result a plain boolean; the exception details appear
                // only in console output.
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        #endregion

        #region Door Activity

        /// <summary>
        /// Returns one page of door activity. Unlike the exports, it leaves CurrentPage and
        /// PageSize as the caller set them and copies all paging figures from the query result.
        /// </summary>
        public async Task<DoorActivityReportResponse> DoorActivity(
            DoorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedDoors,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            // Dates are corrected before the query, so the filter uses the same range the door
            // exports would use.
            _reportQueries.CorrectParameterDates(request);
            var resp = await _reportQueries.BuildDoorActivityQuery(request, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);
            
            return new DoorActivityReportResponse
            {
                TotalPages = resp.TotalPages,
                CurrentPage = resp.CurrentPage,
                PageSize = resp.PageSize,
                Results = resp.Results
            };
        }

        /// <summary>
        /// Exports door activity as CSV. The flow matches the elevator export, with door and reader
        /// columns in place of elevator and floor.
        /// </summary>
        public async Task<byte[]> DoorActivityCSV(
            DoorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedDoors,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            // Forces a single page holding every row, as every export here does.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await _reportQueries.BuildDoorActivityQuery(request, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);

            // Seven headers and seven selectors, aligned by index. The reader column holds
            // ReaderName alone here, while the PDF merges it into the door cell.
            return _reportQueries.GenerateCSVContent(
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Door, Reporting.Column_Reader, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Doorname, a => a.ReaderName, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.Message });
        }

        /// <summary>
        /// Renders the same door rows and columns as HTML under the door activity title.
        /// </summary>
        public async Task<string> DoorActivityHTML(
            DoorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedDoors,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await _reportQueries.BuildDoorActivityQuery(request, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);

            // The range heading converts the corrected UTC start and stop into the report zone; a
            // date still null after correction throws at .Value.
            return _reportQueries.GenerateHtmlContent<AccessHistory>(
                Reporting.Title_DoorActivity,
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Door, Reporting.Column_Reader, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Doorname, a => a.ReaderName, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.Message });
        }

        /// <summary>
        /// Builds a door PDF with five columns. Door and reader share a cell as "Door::Reader".
        /// User and card share one as "User::Site-Card", or just "User::" when there is no card.
        /// </summary>
        public async Task<byte[]> DoorActivityPDF(
            DoorActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedDoors,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            _reportQueries.CorrectParameterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await _reportQueries.BuildDoorActivityQuery(request, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);

            // Five headers match the five selectors; the Time selector converts each row's UTC
            // time exactly as the CSV does.
            return _reportQueries.GenerateTable(
                Reporting.Title_DoorActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_Door, Reporting.Column_User, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.Doorname + "::" + a.ReaderName, a => a.UserName + "::" + (a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber), a => a.Message });
        }

        /// <summary>
        /// Works like SendElevatorActivityEmail for doors: the same JSON copy, here into
        /// DoorActivityReportBase, and the same Csv/Pdf/otherwise-HTML choice. It also gives the
        /// same true/false result and logs failures to the console. notificationTypes has no
        /// default here, so callers must pass it, though null still compiles.
        /// </summary>
        public async Task<bool> SendDoorActivityEmail(
            DateRangeReport request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitions,
            List<int> selectedDoors,
            List<OrderBy> orderBy,
            string reportName,
            List<string> notificationTypes,
            bool includeDeleted = false,
            ReportAttachementType attachmentType = ReportAttachementType.Csv,
            List<string> ccAdmins = null)
        {
            try
            {
                // The copy, not the caller's request, receives the date correction and the paging
                // override.
                var reportBase = JsonConvert.DeserializeObject<DoorActivityReportBase>(JsonConvert.SerializeObject(request));
                if (reportBase == null) return false;

                if (attachmentType == ReportAttachementType.Csv)
                {
                    var csv = await DoorActivityCSV(reportBase, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_DoorActivity, "csv", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailCSV(session.TenantId, session.Email, csv, fileName, reportName, ccAdmins);
                }
                else if (attachmentType == ReportAttachementType.Pdf)
                {
                    var pdf = await DoorActivityPDF(reportBase, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_DoorActivity, "pdf", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailPDF(session.TenantId, session.Email, pdf, fileName, reportName, ccAdmins);
                }
                else
                {
                    var htmlContent = await DoorActivityHTML(reportBase, session, db, partitions, selectedDoors, orderBy, notificationTypes, includeDeleted);
                    var fileName = await _reportQueries.GenerateFileName(Reporting.File_DoorActivity, "html", request, session.DateFormat, session.MilitaryTime);
                    await SendEmailHtml(session.TenantId, session.Email, htmlContent, fileName, reportName, ccAdmins);
                    
                }

                // This line is reached only after the send call returns without throwing.
                return true;
            } catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        #endregion

        #region User Activity

        /// <summary>
        /// Returns one page of user activity. TotalPages comes from the query, but CurrentPage and
        /// PageSize are taken from the request, so they echo what the caller asked for.
        /// </summary>
        public async Task<UserActivityReportResponse> UserActivity(
            UserActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedUsers,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            try
            {
                // The custom field text is parsed into a query object before the dates are
                // corrected and the query is built, so the query can filter on it. Every user
                // report method repeats this as its first step.
                request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);

                _reportQueries.CorrectParameterDates(request);

                ReportResponse<AccessHistory> baseQuery = await _reportQueries.BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

                return new UserActivityReportResponse
                {
                    TotalPages = baseQuery.TotalPages,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    Results = baseQuery.Results
                };
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying the original message; the original
                // exception type and stack trace are not carried over.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Exports user activity as CSV, with two device columns that cover both door and elevator
        /// events in one row layout.
        /// </summary>
        public async Task<byte[]> UserActivityCSV(
            UserActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedUsers,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);

            _reportQueries.CorrectParameterDates(request);

            // The zone is captured by the Time selector, so rows appear in the report's zone
            // rather than the server's.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            ReportResponse<AccessHistory> baseQuery = await _reportQueries.BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

            // Device1 shows the reader when there is one, otherwise the floor; Device2 shows the
            // door, otherwise the elevator. A door event with reader "Main In" and door "Lobby"
            // gives "Main In" and "Lobby". An elevator event with no reader or door gives its
            // floor and elevator. Seven headers match seven selectors by index.
            return _reportQueries.GenerateCSVContent(
                baseQuery.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Device1, Reporting.Column_Device2, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.ReaderName != null ? a.ReaderName : a.Floorname, a =>  a.Doorname != null ? a.Doorname : a.Elevatorname, a => a.Message });
        }

        /// <summary>
        /// Renders the user activity export as HTML, with the same seven columns as the CSV and the
        /// same custom field parsing and paging override.
        /// </summary>
        public async Task<string> UserActivityHTML(
            UserActivityReportBase request,
            IAdminSession session,
            MainDatabaseContext db,
            int[] partitionIds,
            List<int> selectedUsers,
            List<OrderBy> orderBy,
            List<string> notificationTypes,
            bool includeDeleted = false)
        {
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);

            _reportQueries.CorrectParameterDates(request);

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            ReportResponse<AccessHistory> baseQuery = await _reportQueries.BuildUserActivityQuery(request, session, db, partitionIds, selectedUsers, orderBy, notificationTypes, includeDeleted);

            // The heading uses the corrected start and stop, marked as UTC and shifted into the
            // report zone. Rows go through the same selectors as the CSV, so both formats show
            // identical cell values.
            return _reportQueries.GenerateHtmlContent<AccessHistory>(
                Reporting.Title_UserActivity,
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                baseQuery.Results,
                new string[] { Reporting.Column_Time, Reporting.Column_Site, Reporting.Column_User, Reporting.Column_CardNumber, Reporting.Column_Device1, Reporting.Column_Device2, Reporting.Column_Message },
                new Expression<Func<AccessHistory, string>>[] { a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session), a => a.SiteName, a => a.UserName, a => a.CardNumber == null ? null : a.SiteCode + "-" + a.CardNumber, a => a.ReaderName != null ? a.ReaderName : a.Floorname, a => a.Doorname != null ? a.Doorname : a.Elevatorname, a => a.Message });
        }

        #endregion
    }
}
