/*
 * Serves the notification and administrative-activity reports as paged JSON, CSV downloads and
 * HTML downloads. Each endpoint gets the tenant database context and admin session, then passes
 * the request to a shared query builder: BuildNotificationQuery for notifications and
 * BuildAdminReportQuery for administrative activity. The CSV and HTML variants force a single page
 * of size int.MaxValue so that one page holds every matching row. They then format each row's UTC
 * time in the requested time zone and the session's date format. CorrectParameterDates must run on
 * the request before its StartDate and StopDate are read, because the query builders and HTML
 * headers use those values.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.DateHelpers;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;
using ProtectorNet.Database.SQL;
using LinqKit;
using System.Threading.Tasks;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.AdminActivity;
using System.Text;
using ProtectorNet.Auth.Abstract;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ProtectorNet.Controllers;
using ProtectorNet.NCE.Expressions;
using System.Collections.Concurrent;
using ProtectorNet.Config.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Health.Abstract;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.CommonActors;
using ProtectorNet.Auth;
using ProtectorNet.ACE;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
        private readonly IDatabaseOperations _databaseOperations;
        private readonly MessageGenerator _messageGenerator;
        private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
        private readonly IRuleMetadataManager _ruleMetadataManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IAdminActivityMessageGenerator _adminActivityMessageGenerator;
        /// <summary>
        /// Turns the session's date format and military-time flag into the format string used for
        /// every exported timestamp.
        /// </summary>
        private readonly IDateString _dateFormat;
        private readonly IHealthTracker _healthTracker;
        private readonly IReportQueries _reportQueries;

        /// <summary>
        /// The first five dependencies go to the base constructor, and the rest are kept in the
        /// readonly fields above.
        /// </summary>
        public ReportsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ACE.Server.ILinkingManager linkingManager, MessageGenerator messageGenerator, IDatabaseOperations databaseOperations, INotificationMetadataProcessor notificationMetadataProcessor,
            IRuleMetadataManager ruleMetadataManager,ITimeProvider timeProvider, IAdminActivityMessageGenerator adminActivityMessageGenerator,
             IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IDateString dateFormat, IHealthTracker healthTracker, IReportQueries reportQueries) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _timeProvider = timeProvider;
            _messageGenerator = messageGenerator;
            _databaseOperations = databaseOperations;
            _ruleMetadataManager = ruleMetadataManager;
            _notificationMetadataProcessor = notificationMetadataProcessor;
            _adminActivityMessageGenerator = adminActivityMessageGenerator;
            _dateFormat = dateFormat;
            _healthTracker = healthTracker;
            _reportQueries = reportQueries;
        }

        /// <summary>
        /// Returns one page of notifications, using the paging values exactly as the client sent
        /// them, unlike the exports below.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_Notifications)]
        [HttpGet("/api/Reports/Notifications")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<NotificationReportResponse>> NotificationReport([FromQuery] NotificationReport request,[FromQuery] int[] partitions = null,
            [FromQuery] List<string> notificationTypes = null, [FromQuery] List<OrderBy> orderBy = null, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // This must run before BuildNotificationQuery, which reads StartDate.Value and
            // StopDate.Value from the request.
            CorrectParameterDates(request);

            var response = await this.BuildNotificationQuery(request, session, db, partitions, notificationTypes, orderBy, includeDeleted);
            return Ok(response);
        }

        /// <summary>
        /// Exports every matching notification as a CSV file with columns for time, event and
        /// message.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_Notifications)]
        [HttpGet("/api/Reports/Notifications/CSV")]
        [LiceningBlockedGetRequestFilter]
        [Produces("application/csv", "application/json")]
        public async Task<IActionResult> NotificationReportCSV([FromQuery] NotificationReportCSV request, [FromQuery] int[] partitions = null,
            [FromQuery] List<string> notificationTypes = null, [FromQuery] List<OrderBy> orderBy = null, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The zone is found by its standard name and is used only to render each UTC time as
            // local time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            CorrectParameterDates(request);
            // Forcing page 1 with a page size of int.MaxValue makes the single page hold every
            // matching notification, so nothing is left out of the download.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await this.BuildNotificationQuery(request, session, db, partitions, notificationTypes, orderBy, includeDeleted);

            // The three headers are paired in order with the three selectors that follow, so
            // adding a column needs both a header and a selector in the same position.
            var output = GenerateCSVContent(results.Results, new[]
            {
                Lang.Reporting.Column_Time,
                Lang.Reporting.Column_Event,
                Lang.Reporting.Column_Message
            }, a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
             a => Lang.Enums.ResourceManager.GetString("StateId_" + a.NotificiationIdentifier),
            a => a.Message);

            return new FileContentResult(output, "application/csv")
            {
                FileDownloadName = await this.GenerateFileName(Lang.Reporting.File_Notifications, "csv", request)
            };
        }

        /// <summary>
        /// Exports every matching notification as an HTML file whose header shows the requested
        /// range in the caller's time zone.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_Notifications)]
        [HttpGet("/api/Reports/Notifications/HTML")]
        [Produces("text/html", "application/json")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> NotificationReportHTML([FromQuery] NotificationReportHTML request, [FromQuery] int[] partitions = null,
            [FromQuery] List<string> notificationTypes = null, [FromQuery] List<OrderBy> orderBy = null, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            CorrectParameterDates(request);
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await this.BuildNotificationQuery(request, session, db, partitions, notificationTypes, orderBy, includeDeleted);

            // The stored start and stop dates are UTC, so both are converted into the requested
            // zone before they go into the report header.
            var htmlContent = GenerateHtmlContent(Lang.Reporting.Title_NotificationReport, TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, results.Results,
                new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Event, Lang.Reporting.Column_Message },
                a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
            a => Lang.Enums.ResourceManager.GetString("StateId_" + a.NotificiationIdentifier),
               a => a.Message);

            // The HTML string is written through a StreamWriter into memory, which with this
            // constructor encodes it as UTF-8.
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // AutoFlush pushes each write into the MemoryStream at once, which is needed
                    // because ToArray is called while the writer is still open; without it,
                    // buffered text could be missing from the file.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    return new FileContentResult(ms.ToArray(), "text/html")
                    {
                        FileDownloadName = await this.GenerateFileName(Lang.Reporting.File_Notifications, "html", request)
                    };
                }
            }
        }

        /// <summary>
        /// Works out which partitions the caller may report on and hands them, with the date range,
        /// paging, type filter and ordering, to ReportHelpers.BuildQuery, which projects each row
        /// into a NotificationHistory.
        /// </summary>
        private async Task<ReportResponse<NotificationHistory>> BuildNotificationQuery(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
        {
            // Soft-deleted partitions and those the session lacks Reporting_Notifications
            // permission for are removed first. An empty partitionIds array then means all
            // remaining partitions. For example, with permitted partitions 3 and 5 and a request
            // for 3 and 7, only 3 is kept.
            var possiblePartitions = await db.Partitions.FilterSoftDeleted().FilterPartitionByPermission(session, Db.Permissions.Reporting_Notifications).Where(e => partitionIds.Count() == 0 || partitionIds.Contains(e.Id)).Select(e => e.Id).ToListAsync();

            // ApplyMetaData and IncludeDeletedRecords are passed through, and the time zone is
            // forwarded as its name rather than as the resolved TimeZoneInfo.
            return await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, possiblePartitions.ToArray(), db, new ReportOptions(null, notificationTypes, orderBy)
            {
                StartDate = request.StartDate.Value,
                EndDate = request.StopDate.Value,
                TimeZone = request.TimeZone,
                ApplyMetaData = true,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted
            }, a => new NotificationHistory
            {
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                EventDescription = Lang.Enums.ResourceManager.GetString("StateId_" + a.StateType),
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
                UtcTime = a.UtcTime,
            });
        }

        /// <summary>
        /// Returns one page of top-level administrative activities, each carrying its related child
        /// entries as nested sub-records.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_AdministrativeLog)]
        [HttpGet("/api/Reports/AdministrativeLog")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<AdministrativeReportResponse>> AdministrativeReport([FromQuery] AdministrativeReport request, [FromQuery] List<int> selectedAdministrators, [FromQuery] List<int> partitionIds, [FromQuery] List<OrderBy> orderBy)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Only entries without a ParentId are listed and counted; entries with a parent appear
            // only through their parent's Related collection.
            var baseQuery = (await BuildAdminReportQuery(db, request, session, selectedAdministrators, partitionIds, orderBy)).Where(e => !e.ParentId.HasValue);

            // The count is taken before ordering and paging, so it covers the whole filtered set.
            var totalRecords = await baseQuery.CountAsync();
            var totalPages = 0;
            // For example, 45 records with a page size of 20 give ceil(2.25) = 3 pages, and zero
            // records leave totalPages at 0.
            if (totalRecords > 0) totalPages = (int)Math.Ceiling((double)totalRecords / request.PageSize);

            // Without a caller-supplied order, the newest entries come first, and Id breaks ties
            // between equal timestamps so the page boundaries stay stable.
            if (!(orderBy?.Count > 0)) baseQuery = baseQuery.OrderByDescending(e => e.ChangedOn).ThenBy(e => e.Id);
            // Page 3 with a page size of 20 skips 40 rows and takes 20; Include loads each entry's
            // related children in the same query.
            baseQuery = baseQuery.Include(e => e.Related).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);

            var records = await baseQuery.ToListAsync();

            // Top-level entries are generated with both flags false, while related entries use
            // true and true, which is the same form the exports use for every row.
            var result = records.Select(e => new AdministrativeReportRecord
            {
                Id = e.Id,
                ChangedOn = e.ChangedOn,
                AdministratorId = e.AdministratorId,
                Changes = _adminActivityMessageGenerator.ParseChanges(e.Changes, request.TimeZone),
                Administrator = e.Administrator.Name,
                Type = e.ActivityType,
                IpAddress = e.IpAddress,
                LogEntry = _adminActivityMessageGenerator.Generate(e, request.TimeZone, false, false),
                Related = e.Related.Select(f => new SubAdminRecord
                {
                    Type = f.ActivityType,
                    LogEntry = _adminActivityMessageGenerator.Generate(f, request.TimeZone, true, true)
                }).ToList()
            });

            return Ok(new AdministrativeReportResponse(totalPages, request.CurrentPage, request.PageSize, result.ToList()));
        }

        /// <summary>
        /// Exports matching administrative activities as CSV. Unlike the paged report, no ParentId
        /// filter is applied, so every matching activity, including child entries, becomes its own
        /// row.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_AdministrativeLog)]
        [HttpGet("/api/Reports/AdministrativeLog/CSV")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> AdministrativeReportCSV([FromQuery] AdministrativeReportCSV request, [FromQuery] List<int> selectedAdministrators, [FromQuery] List<int> partitionIds, [FromQuery] List<OrderBy> orderBy)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // These paging values are set on the request, but the query built below is not skipped
            // or taken by them.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            // OrderByDescending starts a new primary sort on ChangedOn, applied after any ordering
            // that BuildAdminReportQuery added.
            var baseQuery = (await BuildAdminReportQuery(db, request, session, selectedAdministrators, partitionIds, orderBy)).OrderByDescending(a => a.ChangedOn);
            var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var output = GenerateCSVContent(baseQuery, new[]
            {
                Lang.Reporting.Column_Time,
                Lang.Reporting.Column_Administrator,
                 Lang.Reporting.Column_Message
            }, a =>  TimeZoneInfo.ConvertTime(a.ChangedOn, TimeZoneInfo.Utc, timeZone).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
            a => a.Administrator.Name,
            a => _adminActivityMessageGenerator.Generate(a, request.TimeZone, true, true));

            return new FileContentResult(output, "application/csv")
            {
                FileDownloadName = await this.GenerateFileName(Lang.Reporting.File_AdminLog, "csv", request)
            };
        }

        /// <summary>
        /// Exports matching administrative activities as an HTML file, with the same rows and
        /// ordering as the CSV export.
        /// </summary>
        [RequiresAccessToAnyPartition(Db.Permissions.Reporting_AdministrativeLog)]
        [HttpGet("/api/Reports/AdministrativeLog/HTML")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> AdministrativeReportHTML([FromQuery] AdministrativeReportHTML request, [FromQuery] List<int> selectedAdministrators, [FromQuery] List<int> partitionIds, [FromQuery] List<OrderBy> orderBy)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;
            var baseQuery = (await BuildAdminReportQuery(db, request, session, selectedAdministrators, partitionIds, orderBy)).OrderByDescending(a => a.ChangedOn);

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            // As in the notification export, the range in this header is converted from UTC
            // into the user's zone.
            var htmlContent = GenerateHtmlContent(Lang.Reporting.Title_AdministrativeHistory, TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), tzInfo, baseQuery,
                new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Administrator, Lang.Reporting.Column_Message },
                a => TimeZoneInfo.ConvertTime(a.ChangedOn, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                a => a.Administrator.Name,
                a => _adminActivityMessageGenerator.Generate(a, request.TimeZone, true, true));

            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // As in the notification HTML export, AutoFlush is needed because ToArray is
                    // read before the writer is disposed.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    return new FileContentResult(ms.ToArray(), "text/html")
                    {
                        FileDownloadName = await this.GenerateFileName(Lang.Reporting.File_AdminLog, "html", request)
                    };
                }
            }
        }

        /// <summary>
        /// Builds, but does not run, the filtered activity query shared by the paged report and
        /// both exports; callers add counting, ordering and paging.
        /// </summary>
        private async Task<IQueryable<AdministrativeActivity>> BuildAdminReportQuery(MainDatabaseContext db, AdministrativeReportBase request, IAdminSession session, List<int> selectedAdministrators, List<int> partitionIds, List<OrderBy> orderBy)
        {
            // This must come first because the date filter below captures request.StartDate and
            // request.StopDate.
            this.CorrectParameterDates(request);

            // Both bounds are inclusive, so an activity stamped exactly at StopDate is still
            // included.
            var baseQuery = db.AdministrativeActivity.Include(e => e.Administrator).Where(a => a.ChangedOn >= request.StartDate && a.ChangedOn <= request.StopDate);
            // The permitted administrator ids are loaded into a list here so that the Contains
            // below becomes a fixed id list in SQL. An empty selectedAdministrators means all
            // permitted administrators, and if none are permitted, no activity matches.
            var possibleAdmins = db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Db.Permissions.View_Administrators, Db.Permissions.Reporting_AdministrativeLog).Where(e => selectedAdministrators.Count == 0 || selectedAdministrators.Contains(e.Id)).Select(e => e.Id).ToList();

            baseQuery = baseQuery.Where(a => possibleAdmins.Contains(a.AdministratorId));

            // The partition list is filtered by permission only; soft-deleted partitions are not
            // removed here, unlike in the notification query.
            var possiblePartitions = await db.Partitions.FilterPartitionByPermission(session, Db.Permissions.Reporting_AdministrativeLog).Select(a => a.Id).ToListAsync();

            // Activities with no partition always pass. An activity in partition 4 is kept only if
            // partition 4 is in the permitted list.
            baseQuery = baseQuery.Where(e => !e.PartitionId.HasValue || possiblePartitions!.Contains(e.PartitionId.Value));
            // A caller's partition selection narrows the set further, but activities with no
            // partition still pass.
            if (partitionIds?.Count > 0) baseQuery = baseQuery.Where(a => !a.PartitionId.HasValue || partitionIds.Contains(a.PartitionId.Value));

            // Ordering is applied only when the caller asks for it. Otherwise the result has no
            // defined order here, and AdministrativeReport supplies a default order for paging.
            if (orderBy?.Count > 0) baseQuery = ReportHelpers.HandleOrderBy(baseQuery, orderBy);
            // The query is returned unexecuted, so each caller's further Where, OrderBy, Skip and
            // Take calls all run as one database query.
            return baseQuery;
        }
    }
}
