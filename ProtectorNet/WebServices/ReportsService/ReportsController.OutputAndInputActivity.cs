/*
 * Serves output and input activity reports from the notification history, each in three forms: a
 * paged JSON result, a CSV download and an HTML download. Every endpoint loads the database
 * context and admin session, adjusts the request dates, then calls a private builder. The builder
 * narrows the caller's selected device IDs to those the session may see, picks default
 * notification types when none are given, and passes a ReportOptions and a row projection to
 * ReportHelpers.BuildQuery. The download endpoints ask for every row in a single page and show
 * each time in the requested time zone using the session's date format. An equivalent builder
 * exists for action plan history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// Builds one page of action plan history as AccessHistory rows, limited to action plans
        /// and partitions the session may view, in the same way as the output builder further down.
        /// </summary>
        private async Task<ReportResponse<AccessHistory>> BuildActionPlanHistoryQuery(ActionPlanActivityReportBase request, IAdminSession session, MainDatabaseContext db, List<int> selectedActionPlans, int[] partitionIds, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {
            // Only a null list falls back to every notification type whose Actors include
            // "ACTIONPLAN"; an empty list is passed on as is, unlike the output builder, which
            // also replaces an empty list.
            var notTypes = notificationTypes ??
                           StateEnumerator.GetNotificationTypes()
                               .Where(e => e.Actors.Contains("ACTIONPLAN")).Select(e => e.Id).ToList();
            // Collects the IDs of non-deleted action plans across all partitions that pass the
            // session's Edit_ActionPlans / View_ActionPlans permission check; this is the ceiling
            // for what the caller may select.
            var possibleActionPlans = await db.Partitions.SelectMany(a => a.ActionPlans)
                .FilterSoftDeleted().FilterActorByPermission(session,
                    Permissions.Edit_ActionPlans, Permissions.View_ActionPlans)
                .Select(a => a.Id).ToListAsync();
            
            // Partitions that pass the View_ActionPlans check; these go into
            // ReportOptions.PartitionIds, while the caller's own partitionIds array is passed to
            // BuildQuery as a separate argument.
            var possiblePartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.View_ActionPlans)
                .Select(a => a.Id).ToListAsync();


            // The device list is the intersection of permitted and selected IDs, e.g. permitted
            // [1,2,3] and selected [2,5] give [2], so an ID outside the session's permissions is
            // dropped without an error. StartDate.Value throws if StartDate has no value at this
            // point. In the projection, Message takes the stored message text when one exists and
            // only otherwise generates it, and ActionPlanId is 0 when the notification has no
            // action plan link.
            var query = await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db,
                new ReportOptions(possibleActionPlans.Where(a => selectedActionPlans.Contains(a)).ToList(),
                    notTypes, orderBy)
                {
                    PartitionIds = possiblePartitions,
                    DeviceType = ReportDeviceType.ActionPlans,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted
                }, a => new AccessHistory
                {
                    EventDescription =
                        Lang.Enums.ResourceManager.GetString("StateId_" + a.StateType),
                    CustomerId = session.CustomerId,
                    CameraAssociationDevice = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationDevice
                        : null,
                    CameraAssociationTime = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationTime
                        : null,
                    Id = a.Id,
                    LocalTime = a.LocalTime,
                    Message = a.MessageNotification != null
                        ? a.MessageNotification.Message
                        : _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                    PartitionId = a.PartitionId,
                    NotificiationIdentifier = a.StateType,
                    UtcTime = a.UtcTime,
                    ActionPlanId = a.ActionPlanNotification != null ? a.ActionPlanNotification.ActionPlanId : 0, 
                    ActionPlanName = a.ActionPlanNotification != null
                        && a.ActionPlanNotification.ActionPlan != null ? a.ActionPlanNotification.ActionPlan.Name : null,
                    Metadata = a.Metadata,
                    StateValues = a.StateVal
                });
            return query;
        }

        
        // Gets a output report
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/OutputActivity")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<OutputActivityReportResponse>> OutputActivity(
            [FromQuery] OutputActivityReport request,
            [FromQuery] List<int> selectedOutputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds,
            [FromQuery]
            bool includeDeleted = false)
        {
            // The context and session are fetched first because the builder needs both for its
            // permission filters and for the tenant and customer values in each row.
            var db = await GetDb();
            var session = await GetAdminSession();
            // Adjusts the request dates before the builder reads StartDate.Value and StopDate.
            CorrectParameterDates(request);
            
            // The JSON endpoint passes the client's CurrentPage and PageSize through, so only one
            // page of results is returned.
            var baseQuery = await BuildOutputHistoryQuery(request, session, db, partitionIds,
                    selectedOutputs, orderBy, notificationTypes, includeDeleted);

            // TotalPages comes from the query result, while CurrentPage and PageSize are echoed
            // from the request.
            return new OkObjectResult(new OutputActivityReportResponse()
            {
                TotalPages = baseQuery.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.Results
            });
        }

        // Gets an output report as a CSV download
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/OutputActivity/CSV")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> OutputActivityCSV(
            [FromQuery] OutputActivityReportCSV request,
            [FromQuery] List<int> selectedOutputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds,
            [FromQuery]
            bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            CorrectParameterDates(request);
            // The time zone is looked up by its standard name and used to turn each row's UtcTime
            // into local time for the file.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            
            // The download ignores the client's paging: page 1 with the maximum page size makes
            // the one returned page hold every matching row.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue; // send all records

            var baseQuery = await BuildOutputHistoryQuery(request, session, db, partitionIds,
                selectedOutputs, orderBy, notificationTypes, includeDeleted);
            // The four header captions and the four value selectors match by position (time,
            // panel, output, message), so adding or reordering a column means changing both. For
            // example, a UtcTime of 14:00 in a zone five hours behind UTC is written as 09:00,
            // formatted with the session's date format and 24-hour setting.
            var output = this.GenerateCSVContent(baseQuery.Results,
                new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Output, Lang.Reporting.Column_Message },
                a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                a => a.PanelName, a => a.OutputName, x => x.Message);

            // Returns the CSV bytes as an attachment whose name is built from the localized report
            // file name, the extension and the request.
            return new FileContentResult(output, "application/csv")
            {
                FileDownloadName =
                    await GenerateFileName(Lang.Reporting.File_OutputActivity, "csv", request)
            };
        }

        // Gets an output report as an HTML download
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/OutputActivity/HTML")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> OutputActivityHTML(
            [FromQuery] OutputActivityReportHTML request,
            [FromQuery] List<int> selectedOutputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds,
            [FromQuery]
            bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            CorrectParameterDates(request);
            // Resolved before the query so it can convert both the report range shown in the page
            // header and each row's time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            

            // As in the CSV download, paging is overridden so the HTML page lists every matching
            // row.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue; // send all records
    
            var baseQuery = await BuildOutputHistoryQuery(request, session, db, partitionIds,
                selectedOutputs, orderBy, notificationTypes, includeDeleted);
            // The header range converts StartDate and StopDate from UTC to the requested zone;
            // StopDate.Value throws if StopDate has no value. The column captions and selectors
            // follow the same order as the CSV export.
            var htmlContent = this.GenerateHtmlContent(Lang.Reporting.Title_OutputActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo), 
                tzInfo, 
                baseQuery.Results, 
                new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Output, Lang.Reporting.Column_Message }, a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo)
                        .ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                a => a.PanelName, a => a.OutputName, x => x.Message);


            // The HTML string is written through a StreamWriter into memory so the response body
            // holds its encoded bytes.
            using (var ms = new MemoryStream())
            using (var writer = new StreamWriter(ms))
            {
                // AutoFlush pushes each write into the MemoryStream at once; without it, text
                // could still sit in the writer's buffer when ToArray runs, and the file would be
                // cut short or empty.
                writer.AutoFlush = true;
                writer.Write(htmlContent);

                // ToArray copies the bytes, so the result stays valid after the using blocks
                // dispose the writer and stream.
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName =
                        await GenerateFileName(Lang.Reporting.File_OutputActivity, "html", request)
                };
            }
        }

        /// <summary>
        /// Builds output (relay) history as AccessHistory rows, limited to outputs on panels the
        /// session may see and to the date range and page in the request.
        /// </summary>
        private async Task<ReportResponse<AccessHistory>> BuildOutputHistoryQuery(OutputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<int> selectedOutputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {
            // Falls back to every notification type whose Actors include "OUTPUT" when the list is
            // null or empty: null and [] both get the defaults, while ["X"] is used as given.
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : 
                           StateEnumerator.GetNotificationTypes()
                               .Where(e => e.Actors.Contains("OUTPUT")).Select(e => e.Id).ToList();
            // Permitted outputs are the relay configuration items of non-deleted panels on
            // non-deleted sites, where the panel passes the View_Panels / Reporting_IO check.
            var possibleOutputs = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels)
                .FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_IO)
                .SelectMany(p => p.RelayConfigurationItems).Select(a => a.Id).ToListAsync();

            // Partition IDs are taken from each permitted relay item's parent panel, one entry per
            // item, so a partition with several permitted outputs appears more than once.
            var possiblePartitions = await db.Panels.FilterSoftDeleted()
                .SelectMany(e => e.RelayConfigurationItems)
                .FilterActorByPermission(session, a => a.ParentPanel.PartitionId,
                    a => a.Id, Permissions.View_Panels, Permissions.Reporting_IO).Select(a => a.ParentPanel.PartitionId).ToListAsync();

            // Selected outputs are intersected with the permitted ones before the query. In the
            // projection, each related ID falls back to 0 and each name to null when its
            // notification link is missing. Card number and site code are left null for PinOnly
            // credentials. Message is always generated from the notification rather than read from
            // stored text, and Title is always null.
            var query = await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager,
                partitionIds, db, new ReportOptions(possibleOutputs.Where(a => selectedOutputs.Contains(a)).ToList(),
                    notTypes, orderBy)
                {
                    PartitionIds = possiblePartitions,
                    DeviceType = ReportDeviceType.Outputs,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted
                }, a => new AccessHistory
                {
                    EventDescription =
                        Lang.Enums.ResourceManager.GetString("StateId_" + a.StateType),
                    CustomerId = session.CustomerId,
                    CameraAssociationDevice = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationDevice
                        : null,
                    CameraAssociationTime = a.CameraNotificationAssociation != null
                        ? a.CameraNotificationAssociation.CameraAssociationTime
                        : null,
                    CardNumber = (a.CardNotification != null && a.CardNotification.Card != null
                                                             && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                        ? a.CardNotification.Card.CardNumber.ToString()
                        : null),
                    OutputId = a.OutputNotification != null ? a.OutputNotification.OutputId : 0,
                    OutputName = a.OutputNotification != null &&
                                 a.OutputNotification.Output != null
                        ? a.OutputNotification.Output.Name
                        : null,
                    Id = a.Id,
                    LocalTime = a.LocalTime,
                    Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                    PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                    PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null
                        ? a.PanelNotification.Panel.Name
                        : null,
                    PartitionId = a.PartitionId,
                    NotificiationIdentifier = a.StateType,
                    ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                    ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null
                        ? a.ReaderNotification.Reader.Name
                        : null,
                    SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null
                               && a.PanelNotification.Panel.Site != null
                        ? a.PanelNotification.Panel.Site.Name
                        : null,
                    SiteCode = (a.CardNotification != null && a.CardNotification.Card != null
                                                           && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                        ? a.CardNotification.Card.SiteCode.ToString()
                        : null),
                    Title = null,
                    UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                    UserName = a.UserNotification != null && a.UserNotification.User != null
                        ? a.UserNotification.User.Name
                        : null,
                    UtcTime = a.UtcTime,
                    Metadata = a.Metadata,
                    StateValues = a.StateVal
                });
            return query;
        }

        // Gets a input report
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/InputActivity")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<InputActivityReportResponse>> InputActivity(
            [FromQuery] InputActivityReport request,
            [FromQuery] List<int> selectedInputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds,
            [FromQuery]
            bool includeDeleted = false)
        {
            // The input endpoints follow the same steps as the output ones, using the input
            // history builder and the selectedInputs list.
            var db = await GetDb();
            var session = await GetAdminSession();
            CorrectParameterDates(request);

            // The partitionIds array comes before selectedInputs in this call, matching the order
            // in the output builder's call.
            var baseQuery = await BuildInputHistoryQuery(request, session, db, partitionIds,
                selectedInputs, orderBy, notificationTypes, includeDeleted);

            // Paging values are echoed from the request, and TotalPages comes from the query.
            return new OkObjectResult(new InputActivityReportResponse()
            {
                TotalPages = baseQuery.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.Results
            });
        }

        // Gets a input report as a CSV download
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/InputActivity/CSV")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> InputActivityCSV(
            [FromQuery] InputActivityReportCSV request,
            [FromQuery] List<int> selectedInputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds, 
            [FromQuery]
            bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            CorrectParameterDates(request);
            // Used to convert every row's UTC time into the requested zone in the CSV.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // The client's paging is replaced so the CSV covers all matching inputs in one page.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue; // send all records

            var baseQuery = await BuildInputHistoryQuery(request, session, db, partitionIds,
                selectedInputs, orderBy, notificationTypes, includeDeleted);
            // Columns are time, panel, input and message; each header caption pairs by position
            // with the selector at the same index.
            var output = this.GenerateCSVContent(baseQuery.Results,
                new[] { Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Input, Lang.Reporting.Column_Message },
                a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                a => a.PanelName, a => a.InputName, x => x.Message);

            // The file name comes from the localized input activity name with a csv extension.
            return new FileContentResult(output, "application/csv")
            {
                FileDownloadName =
                    await GenerateFileName(Lang.Reporting.File_InputActivity, "csv", request)
            };
        }

        // Gets a input report as an HTML download
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_IO)]
        [HttpGet("/api/Reports/InputActivity/HTML")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> InputActivityHTML(
            [FromQuery] InputActivityReportHTML request,
            [FromQuery] List<int> selectedInputs,
            [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy,
            [FromQuery] int[] partitionIds,
            [FromQuery]
            bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            CorrectParameterDates(request);
            // Converts both the report range in the header and each row's time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // The HTML download likewise ignores client paging so every row is rendered.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue; // send all records
            
            var results = await BuildInputHistoryQuery(request, session, db, partitionIds,
                selectedInputs, orderBy, notificationTypes, includeDeleted);
            // The header range and rows are converted from UTC to the requested zone, and
            // StopDate.Value throws if StopDate has no value.
            var htmlContent = this.GenerateHtmlContent(Lang.Reporting.Title_InputActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results, 
                new[] {  Lang.Reporting.Column_Time, Lang.Reporting.Column_Panel, Lang.Reporting.Column_Input, Lang.Reporting.Column_Message }, a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo)
                        .ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                a => a.PanelName, a => a.InputName, x => x.Message);

            // Same memory stream pattern as the output HTML download: write the whole string, then
            // copy out the bytes.
            using (var ms = new MemoryStream())
            using (var writer = new StreamWriter(ms))
            {
                // Without AutoFlush, the buffered text might not reach the stream before ToArray.
                writer.AutoFlush = true;
                writer.Write(htmlContent);
                
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName =
                        await GenerateFileName(Lang.Reporting.File_InputActivity, "html", request)
                };
            }
        }
    }
}
