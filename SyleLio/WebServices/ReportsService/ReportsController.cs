/*
 * Serves floor and elevator activity reports as a paged result, a CSV file or an HTML file, and
 * builds the input history query for this partial controller. Each public action fetches a
 * database context and an admin session, passes the request through CorrectParameterDates, and
 * then calls a private builder. Each builder does four things. It picks default notification types
 * when none are given. It loads the device IDs and partition IDs the session may report on. It
 * keeps only the selected IDs that are also permitted. It then hands these to
 * ReportHelpers.BuildQuery along with a projection of each notification into an AccessHistory row.
 * The CSV and HTML actions ask for one page that holds every row, and render it with a fixed set
 * of seven columns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using LinqKit;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// Builds one page of input notifications as AccessHistory rows. The caller's partitionIds
        /// go to BuildQuery as a separate argument, while the options carry the permitted
        /// partitions computed below. The includeDeleted flag is passed through unchanged as
        /// IncludeDeletedRecords.
        /// </summary>
        async Task<ReportResponse<AccessHistory>> BuildInputHistoryQuery(InputActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {
            // When notificationTypes is null or empty, every notification type whose actor list
            // contains "INPUT" is used. For null, "?.Count" gives null, and "null > 0" is false. A
            // non-empty list is used as given and is not checked against that set.
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("INPUT")).Select(e => e.Id).ToList();

            // These are the input IDs the administrator may report on: inputs on sites and panels
            // that are not soft-deleted, where the panel passes the permission filter for
            // View_Panels or Reporting_IO.
            var possibleInputs = await db.Sites.FilterSoftDeleted()
                               .SelectMany(a => a.Panels)
                               .FilterSoftDeleted()
                               .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_IO)
                               .SelectMany(a => a.InputConfigurationItems)
                               .Select(a => a.Id)
                               .ToListAsync();

            // These are the partition IDs of panels that own at least one input the administrator
            // can see with Reporting_IO. There is one entry per input, so a partition can
            // appear more than once.
            var possiblePartitions = await db.Panels
                                   .FilterSoftDeleted()
                                   .SelectMany(e => e.InputConfigurationItems)
                                   .FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.Reporting_IO)
                                   .Select(a => a.ParentPanel.PartitionId)
                                   .ToListAsync();

            // Only selected inputs that also appear in possibleInputs reach the query, kept in
            // possibleInputs order. An ID the caller selects without permission is dropped
            // silently. For example, possibleInputs [3, 5, 8] and selectedInputs [5, 9] give [5].
            // An empty selection gives an empty list.
            return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db, new ReportOptions(possibleInputs.Where(a => selectedInputs.Contains(a)).ToList(), notTypes, orderBy)
            {
                // StartDate is read with .Value, so it must be set by now, while StopDate is
                // passed still nullable. In the projection, each navigation is null-checked before
                // use, so a missing link gives 0 for an ID and null for a name. PinOnly
                // credentials get no card number or site code. EventDescription is the Enums
                // resource whose key is "StateId_" followed by the state type. Message is built
                // synchronously per row for the session's tenant.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Inputs,
                StartDate = request.StartDate.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
            }, a => new AccessHistory()
            {
                EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.CardNumber.ToString() : null,
                InputId = a.InputNotification != null ? a.InputNotification.InputId : 0,
                InputName = a.InputNotification != null && a.InputNotification.Input != null ? a.InputNotification.Input.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.SiteCode.ToString() : null,
                Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime,
                Metadata = a.Metadata,
                StateValues = a.StateVal
            });
        }

        /// <summary>
        /// Returns one page of floor activity for the selected floors. The floor IDs, notification
        /// types, sort order and partition IDs all bind from the query string.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        [HttpGet("/api/Reports/FloorActivity")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<ActionResult<FloorActivityReportResponse>> FloorActivity([FromQuery] FloorActivityReport request, [FromQuery] List<int> selectedFloors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            // The context and session fetched here are shared by every query the builder runs.
            var db = await GetDb();
            var session = await GetAdminSession();

            // This must run before the builder, which reads StartDate, StopDate and TimeZone from
            // this same request object.
            CorrectParameterDates(request);

            // The selected floors are narrowed to permitted ones inside the builder, so this
            // action passes them through unfiltered.
            var results = await BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);

            // The response echoes CurrentPage and PageSize from the request, and only TotalPages
            // and Results come from the builder. ElevatorActivity takes all its paging values from
            // the result instead.
            return Ok(new FloorActivityReportResponse()
            {
                TotalPages = results.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = results.Results
            });
        }

        /// <summary>
        /// Exports every floor activity row that matches the filters as a CSV download, instead of
        /// a single page.
        /// </summary>
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        [HttpGet("/api/Reports/FloorActivity/CSV")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<IActionResult> FloorActivityCSV([FromQuery] FloorActivityReportCSV request, [FromQuery] List<int> selectedFloors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            CorrectParameterDates(request);

            // This zone is captured by the Time column expression and used to convert every row's
            // UTC time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Page 1 with PageSize int.MaxValue makes one page hold every matching row, so the
            // file is not cut to a screen-sized page. Both values must be set before the builder
            // call, which copies them into ReportOptions.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);

            // The header array and the expression array are parallel: the nth header labels the
            // nth expression, so both need the same length and order, seven here. Time converts
            // UtcTime from UTC to tzInfo and formats it with the session's date format and 24-hour
            // setting. The card column joins the site code and card number with a hyphen. For
            // example, site code 12 and card 4501 give "12-4501". The column is null whenever
            // CardNumber is null, which includes PinOnly credentials.
            var output = GenerateCSVContent(results.Results, 
                new[] { Reporting.Column_Time
                        , Reporting.Column_Site
                        , Reporting.Column_Elevator
                        , Reporting.Column_Floor
                        , Reporting.Column_User
                        , Reporting.Column_CardNumber
                        , Reporting.Column_Message },
                new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]
                {
                    a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                    a => a.SiteName,
                    a => a.Elevatorname,
                    a => a.Floorname,
                    a => a.UserName,
                    a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                    a => a.Message
                }
            );

            // The CSV bytes are returned whole as one file result, with no streaming.
            var fcr = new FileContentResult(output, "application/csv");

            // The download name is built from the floor activity file label, the "csv" extension
            // and the request.
            fcr.FileDownloadName = await GenerateFileName(Reporting.File_FloorActivity, "csv", request);

            return fcr;
        }

        /// <summary>
        /// Exports every floor activity row that matches the filters as an HTML download, using the
        /// same columns as the CSV export.
        /// </summary>
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_FloorActivity)]
        [HttpGet("/api/Reports/FloorActivity/HTML")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<IActionResult> FloorActivityHTML([FromQuery] FloorActivityReportHTML request, [FromQuery] List<int> selectedFloors, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            CorrectParameterDates(request);

            // The same zone converts the report's date range in the header and each row's time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // These force a single page with all rows, as in the CSV export, and must be set
            // before the builder reads them.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await BuildFloorActivityQuery(request, session, db, partitionIds, selectedFloors, orderBy, notificationTypes, includeDeleted);

            // The header shows StartDate and StopDate converted from UTC to the chosen zone.
            // StopDate.Value needs a stop date here, whereas the builder accepts a null one.
            var htmlContent = GenerateHtmlContent(Reporting.Title_FloorActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new[] { Reporting.Column_Time
                            , Reporting.Column_Site
                            , Reporting.Column_Elevator
                            , Reporting.Column_Floor
                            , Reporting.Column_User
                            , Reporting.Column_CardNumber
                            , Reporting.Column_Message },
                new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]
                {
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                        a => a.SiteName,
                        a => a.Elevatorname,
                        a => a.Floorname,
                        a => a.UserName,
                        a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                        a => a.Message
                });

            // The HTML string is encoded into bytes by a StreamWriter over a MemoryStream. A
            // StreamWriter built on a stream alone writes UTF-8 without a byte order mark.
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // AutoFlush pushes each Write into ms at once, so ToArray below sees the whole
                    // document. Without it the bytes could still sit in the writer's buffer,
                    // because the writer is not disposed until after the return.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    // ToArray copies the bytes, so the result stays valid after both using blocks
                    // dispose the writer and stream on return.
                    var fcr = new FileContentResult(ms.ToArray(), "text/html");
                    fcr.FileDownloadName = await GenerateFileName(Reporting.File_FloorActivity, "html", request);
                    return fcr;
                }
            }
        }

        /// <summary>
        /// This builds the paged floor activity. Its permission rules match the elevator report,
        /// where partitions come from the panels of the permitted elevators.
        /// </summary>
        async Task<ReportResponse<AccessHistory>> BuildFloorActivityQuery(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {
            // When no types are given, the default is every notification type whose actor list
            // shares at least one of the seven listed actor names. For example, a type whose
            // actors include READER qualifies even if it lists other actors too.
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Intersect(new[] { "PANEL", "INPUT", "OUTPUT", "READER", "REQUESTTOEXITDEVICE", "READEROUTPUT", "READERINPUT" }).Any()).Select(e => e.Id).ToList();

            // These are the floors of the elevators the administrator may report on, under the
            // View_Elevators or Reporting_FloorActivity.
            var possibleFloors = await db.Elevators.FilterSoftDeleted()
                               .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_FloorActivity)
                               .SelectMany(e => e.Floors).FilterSoftDeleted().Select(a => a.Id)
                               .ToListAsync();

            // For floors and elevators, the partition of each permitted elevator's panel is
            // used as its partition ID.
            var possiblePartitions = await db.Elevators.FilterSoftDeleted()
                                   .FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.View_Elevators, Permissions.Reporting_FloorActivity)
                                   .Select(a => a.ParentPanel.PartitionId)
                                   .ToListAsync();

            // Only selected floors that also belong to a permitted elevator are kept; others are
            // dropped silently. This projection sets Floorname and Elevatorname, null-checked like
            // the other names. It leaves EventDescription, PartitionId, NotificiationIdentifier,
            // Metadata and StateValues at their defaults, which the input query fills.
            return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db, new ReportOptions(possibleFloors.Where(a => selectedFloors.Contains(a)).ToList(), notTypes, orderBy)
            {
                // Partitions come from the permitted elevators' panels, as the summary above
                // describes. The caller's partitionIds travel separately as BuildQuery's fourth
                // argument.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Floors,
                StartDate = request.StartDate.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted
            }, a => new AccessHistory()
            {
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.CardNumber.ToString() : null,
                InputId = a.InputNotification != null ? a.InputNotification.InputId : 0,
                InputName = a.InputNotification != null && a.InputNotification.Input != null ? a.InputNotification.Input.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.SiteCode.ToString() : null,
                Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime,
                Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null ? a.FloorNotification.Floor.Name : null,
                Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null ? a.ElevatorNotification.Elevator.Name : null,
            });
        }

        /// <summary>
        /// Returns one page of elevator activity for the selected elevators. It needs
        /// Reporting_ElevatorActivity rather than the floor report's permission.
        /// </summary>
        [ServiceReturnType(typeof(FloorActivityReportResponse))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ElevatorActivity)]
        [HttpGet("/api/Reports/ElevatorActivity")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<ActionResult<FloorActivityReportResponse>> ElevatorActivity([FromQuery] ElevatorActivityReport request, [FromQuery] List<int> selectedElevators, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            // The context and session are fetched once and shared by the builder's queries.
            var db = await GetDb();
            var session = await GetAdminSession();

            // This runs before the builder reads the request's dates and zone.
            CorrectParameterDates(request);

            // The selected elevators are narrowed to permitted ones inside the builder.
            var resp = await BuildElevatorActivityQuery(request, session, db, partitionIds, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // TotalPages, CurrentPage and PageSize are all copied from the builder's result, not
            // from the request.
            return Ok(new DoorActivityReportResponse()
            {
                TotalPages = resp.TotalPages,
                CurrentPage = resp.CurrentPage,
                PageSize = resp.PageSize,
                Results = resp.Results
            });
        }

        /// <summary>
        /// Exports every elevator activity row as CSV. Its headers and expressions match the floor
        /// CSV one for one.
        /// </summary>
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ElevatorActivity)]
        [HttpGet("/api/Reports/ElevatorActivity/CSV")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<IActionResult> ElevatorActivityCSV([FromQuery] ElevatorActivityReportCSV request, [FromQuery] List<int> selectedElevators, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            CorrectParameterDates(request);

            // This zone is captured by the Time expression for every row.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Page 1 with PageSize int.MaxValue returns every matching row in one page. Both
            // values must be set before the builder copies them into ReportOptions.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await BuildElevatorActivityQuery(request, session, db, partitionIds, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // The seven headers and seven expressions pair up by position, so any added column
            // needs an entry in both arrays. The card column shows "sitecode-cardnumber" only when
            // a card number exists.
            var output = GenerateCSVContent(results.Results,
                new[] { Reporting.Column_Time
                        , Reporting.Column_Site
                        , Reporting.Column_Elevator
                        , Reporting.Column_Floor
                        , Reporting.Column_User
                        , Reporting.Column_CardNumber
                        , Reporting.Column_Message },
                new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]
                {
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                        a => a.SiteName,
                        a => a.Elevatorname,
                        a => a.Floorname,
                        a => a.UserName,
                        a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                        a => a.Message
                });

            // The whole CSV is built in memory and returned as one file result.
            var fcr = new FileContentResult(output, "application/csv");

            // The file name uses the elevator activity label and the "csv" extension.
            fcr.FileDownloadName = await GenerateFileName(Reporting.File_ElevatorActivity, "csv", request);

            return fcr;
        }

        /// <summary>
        /// Exports every elevator activity row as an HTML download, with the same columns as the
        /// CSV export.
        /// </summary>
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_ElevatorActivity)]
        [HttpGet("/api/Reports/ElevatorActivity/HTML")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.UnlimitedInputReports)]
        public async Task<IActionResult> ElevatorActivityHTML([FromQuery] ElevatorActivityReportHTML request, [FromQuery] List<int> selectedElevators, [FromQuery] List<string> notificationTypes, [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            CorrectParameterDates(request);

            // This zone converts both the header's date range and each row's time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // These force one page holding all rows, and must come before the builder call.
            request.CurrentPage = 1;
            request.PageSize = int.MaxValue;

            var results = await BuildElevatorActivityQuery(request, session, db, partitionIds, selectedElevators, orderBy, notificationTypes, includeDeleted);

            // The header range converts StartDate and StopDate from UTC to tzInfo. Both dates need
            // values here.
            var htmlContent = GenerateHtmlContent(Reporting.Title_FloorActivity,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                TimeZoneInfo.ConvertTime(request.StopDate.Value, TimeZoneInfo.Utc, tzInfo),
                tzInfo,
                results.Results,
                new[] { Reporting.Column_Time
                            , Reporting.Column_Site
                            , Reporting.Column_Elevator
                            , Reporting.Column_Floor
                            , Reporting.Column_User
                            , Reporting.Column_CardNumber
                            , Reporting.Column_Message },
                new System.Linq.Expressions.Expression<Func<AccessHistory, string>>[]
                {
                        a => TimeZoneInfo.ConvertTime(a.UtcTime, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)),
                        a => a.SiteName,
                        a => a.Elevatorname,
                        a => a.Floorname,
                        a => a.UserName,
                        a => a.CardNumber != null ? a.SiteCode + "-" + a.CardNumber : null,
                        a => a.Message
                });

            // The HTML text is written through a StreamWriter into a MemoryStream to get its UTF-8
            // bytes.
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // Without AutoFlush, ToArray could run before the buffered characters reach
                    // the stream, because disposal only happens after the return.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    // ToArray copies the bytes out, so disposing the stream on return leaves the
                    // result intact.
                    var fcr = new FileContentResult(ms.ToArray(), "text/html");
                    fcr.FileDownloadName = await GenerateFileName(Reporting.File_ElevatorActivity, "html", request);
                    return fcr;
                }
            }
        }

        /// <summary>
        /// Builds one page of elevator notifications. The partitions parameter is the caller's
        /// list, passed to BuildQuery unchanged.
        /// </summary>
        async Task<ReportResponse<AccessHistory>> BuildElevatorActivityQuery(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int [] partitions, List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
        {
            // With no types given, every notification type whose actor list contains "ELEVATOR" is
            // used. A non-empty list is used as given.
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("ELEVATOR")).Select(e => e.Id).ToList();

            // Despite its name, possibleFloors holds elevator IDs: the non-deleted elevators the
            // session may see under View_Elevators or Reporting_ElevatorActivity.
            var possibleFloors = await db.Elevators.FilterSoftDeleted()
                               .FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.View_Elevators, Permissions.Reporting_ElevatorActivity)
                               .Select(a => a.Id)
                               .ToListAsync();

            // Each permitted elevator contributes its panel's partition. The list can repeat
            // a partition once for each elevator.
            var possiblePartitions = await db.Elevators.FilterSoftDeleted()
                                   .FilterActorByPermission(session, a => a.ParentPanel.PartitionId, a => a.Id, Permissions.View_Elevators, Permissions.Reporting_ElevatorActivity)
                                   .Select(a => a.ParentPanel.PartitionId)
                                   .ToListAsync();

            // Only selected elevators that are also permitted reach the query. For example,
            // permitted [1, 4] and selected [4, 7] give [4]. An empty selection gives an empty
            // list.
            return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db, new ReportOptions(possibleFloors.Where(a => selectedElevators.Contains(a)).ToList(), notTypes, orderBy)
            {
                // The options and projection mirror the floor query, with floor and elevator names
                // null-checked, except that DeviceType is Elevators.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Elevators,
                StartDate = request.StartDate.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted
            }, a => new AccessHistory()
            {
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.CardNumber.ToString() : null,
                InputId = a.InputNotification != null ? a.InputNotification.InputId : 0,
                InputName = a.InputNotification != null && a.InputNotification.Input != null ? a.InputNotification.Input.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null ? a.PanelNotification.Panel.Site.Name : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.SiteCode.ToString() : null,
                Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime,
                Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null ? a.FloorNotification.Floor.Name : null,
                Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null ? a.ElevatorNotification.Elevator.Name : null,
            });
        }
    }
}
