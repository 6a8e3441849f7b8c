/*
 * Builds three kinds of report data: user activity rows, activity rows for the RENBELIX alarm
 * partitions, and muster lists of people by area, sent either as paged JSON or as a CSV download.
 * Both activity builders first query the database for the actor ids the session may see. They
 * intersect those ids with the caller's selection and fill in default notification types from
 * StateEnumerator by actor tag. They then hand a ReportOptions object and a row projection into
 * AccessHistory to ReportHelpers.BuildQuery. The muster endpoints resolve the permitted sites and
 * areas, reject the request when no area is left, and pass the resolved area ids to
 * BuildMusterQuery. Each endpoint gets the database and the session first, then corrects the
 * request dates, and only then builds the query.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using ProtectorNet.Reports;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// Collects the user ids and partition ids the session may report on, narrows the users to
        /// the caller's selection, and lets ReportHelpers.BuildQuery page the results into
        /// AccessHistory rows. request.StartDate must hold a value by this point, because reading
        /// .Value on an empty nullable throws InvalidOperationException.
        /// </summary>
        private async Task<ReportResponse<AccessHistory>> BuildUserActivityQuery(UserActivityReportBase request, IAdminSession session,
            MainDatabaseContext db, int[] partitionIds, List<int> selectedUsers, List<OrderBy> orderBy,
            List<string> notificationTypes, bool includeDeleted = false)
        {
            // A null list and an empty list both fall back to the defaults, since null?.Count > 0
            // is false. The defaults are every notification type whose Actors contain "USER", so
            // the report then covers all user events.
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("USER")).Select(e => e.Id).ToList();

            // Only users reachable through non-deleted partitions of this customer, where the
            // session holds both View_Users and Reporting_Notifications, are candidates; a user in several
            // partitions can appear more than once here.
            var possibleUsers = await db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
                .SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_Notifications)
                .Select(a => a.UserId).ToListAsync();

            // Uses the same permission filter as possibleUsers but keeps the distinct partition
            // ids, which become ReportOptions.PartitionIds. This costs a second database round
            // trip.
            var possiblePartitions = await db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
                .SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_Notifications)
                .Select(a => a.PartitionId).Distinct().ToListAsync();



            // A null selectedUsers keeps every permitted user, while a non-null empty list keeps
            // none. For example, possibleUsers [4, 7, 9] and selectedUsers [7, 12] give [7], and
            // 12 is dropped because the session may not see it. The caller's partitionIds go to
            // BuildQuery as a separate argument from the permitted PartitionIds set below.
            return await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db,
                new ReportOptions(possibleUsers.Where(e => selectedUsers == null || selectedUsers.Contains(e)).ToList(), notTypes, orderBy)
                {
                    // In the projection below, each related notification that is absent yields 0
                    // for its id and null for its name. Card number and site code are left null
                    // for PinOnly credentials. EventDescription is looked up in the enum resources
                    // under the key "StateId_" plus the state type.
                    PartitionIds = possiblePartitions,
                    DeviceType = ReportDeviceType.Users,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted
                }, a =>
            new AccessHistory
            {
                EventDescription = Lang.Enums.ResourceManager.GetString("StateId_" + a.StateType),
                CustomerId = session.CustomerId,

                CameraAssociationDevice = a.CameraNotificationAssociation != null
                                            ? a.CameraNotificationAssociation.CameraAssociationDevice
                                            : null,

                CameraAssociationTime = a.CameraNotificationAssociation != null
                                            ? a.CameraNotificationAssociation.CameraAssociationTime
                                            : null,



                CardNumber = a.CardNotification != null && a.CardNotification.Card != null &&
                             a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                                 ? a.CardNotification.Card.CardNumber.ToString()
                                 : null,
                ElevatorId = a.ElevatorNotification != null
                                 ? a.ElevatorNotification.ElevatorId
                                 : 0,
                Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null
                                 ? a.ElevatorNotification.Elevator.Name
                                 : null,
                FloorId = a.FloorNotification != null
                                 ? a.FloorNotification.FloorId
                                 : 0,
                Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null
                                 ? a.FloorNotification.Floor.Name
                                 : null,
                DoorId = a.DoorNotification != null
                                 ? a.DoorNotification.DoorId
                                 : 0,
                Doorname = a.DoorNotification != null && a.DoorNotification.Door != null
                                 ? a.DoorNotification.Door.Name
                                 : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                PanelId = a.PanelNotification != null
                                 ? a.PanelNotification.PanelId
                                 : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null
                                 ? a.PanelNotification.Panel.Name
                                 : null,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                ReaderId = a.ReaderNotification != null
                                 ? a.ReaderNotification.ReaderId
                                 : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null
                                 ? a.ReaderNotification.Reader.Name
                                 : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null &&
                                         a.PanelNotification.Panel.Site != null
                                 ? a.PanelNotification.Panel.Site.Name
                                 : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null &&
                                           a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                                 ? a.CardNotification.Card.SiteCode.ToString()
                                 : null,
                Title = null,
                UserId = a.UserNotification != null
                                         ? a.UserNotification.UserId
                                         : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null
                                 ? a.UserNotification.User.Name
                                 : null,
                UtcTime = a.UtcTime,
                Metadata = a.Metadata,
                StateValues = a.StateVal
            });
        }


        /// <summary>
        /// Callers need Reporting_RENBELIXAlarmActivity on at least one partition to reach this
        /// endpoint. It returns one page of alarm partition activity.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_RENBELIXAlarmActivity)]
        [HttpGet("/api/Reports/RENBELIXAlarmActivity")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<UserActivityReportResponse>> RENBELIXAlarmActivity([FromQuery] RENBELIXAlarmActivityReport request,
            [FromQuery] List<int> selectedAlarmPartitions, [FromQuery] List<string> notificationTypes,
            [FromQuery] List<OrderBy> orderBy, [FromQuery] int[] partitionIds, [FromQuery] bool includeDeleted = false)
        {
            var db = await GetDb();

            var session = await GetAdminSession();
            // The dates are corrected before the builder reads StartDate and StopDate, so the
            // query uses the corrected values.
            CorrectParameterDates(request);
            // The caller's partitionIds are passed through as the builder's partitions argument.
            // selectedAlarmPartitions sets which alarm partitions are kept.
            var baseQuery = await BuildRENBELIXAlarmActivityQuery(request, session, db, partitionIds, selectedAlarmPartitions, orderBy, notificationTypes, includeDeleted);

            // CurrentPage and PageSize are echoed from the request, while TotalPages comes from
            // the built query.
            return new OkObjectResult(new RENBELIXAlarmActivityReportResponse
            {
                TotalPages = baseQuery.TotalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.Results
            });
        }

        /// <summary>
        /// Same flow as BuildUserActivityQuery, but the actors are alarm partitions. An alarm
        /// partition is checked against the partition of its alarm panel's site. Only ids that are
        /// both permitted and in selectedAlarmPartitions survive, so an empty selection gives an
        /// empty report.
        /// </summary>
        private async Task<ReportResponse<AccessHistory>> BuildRENBELIXAlarmActivityQuery(RENBELIXAlarmActivityReport request, IAdminSession session,
            MainDatabaseContext db, int[] partitions, List<int> selectedAlarmPartitions, List<OrderBy> orderBy,
            List<string> notificationTypes, bool includeDeleted = false)
        {
            // When no types are given, the defaults are every notification type whose Actors
            // contain "ALARM_PARTITION".
            var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("ALARM_PARTITION")).Select(e => e.Id).ToList();
            // Both View_AlarmPartitions and Reporting_RENBELIXAlarmActivity are required, and
            // soft-deleted alarm partitions are excluded before the check.
            var possiblePartitions = await db.AlarmPartitions.FilterSoftDeleted().FilterActorByPermission(session,
                e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.View_AlarmPartitions, Permissions.Reporting_RENBELIXAlarmActivity).Select(a => a.Id).ToListAsync();

            // For example, permitted [2, 5] and selected [5, 8] give [5]. Unlike the user builder,
            // ReportOptions.PartitionIds is not set here.
            return await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db,
                new ReportOptions(possiblePartitions.Where(e => selectedAlarmPartitions.Contains(e)).ToList(), notTypes, orderBy)
                {
                    // The projection matches the user report, except that it adds AlarmPartitionId
                    // and AlarmPartitionName, which are 0 and null when no alarm partition
                    // notification is attached, and it does not fill StateValues.
                    DeviceType = ReportDeviceType.RENBELIXAlarm,
                    StartDate = request.StartDate.Value,
                    EndDate = request.StopDate,
                    TimeZone = request.TimeZone,
                    ApplyMetaData = request.IncludeMetadata,
                    CurrentPage = request.CurrentPage,
                    PageSize = request.PageSize,
                    IncludeDeletedRecords = includeDeleted
                }, a =>
               new AccessHistory
               {
                   EventDescription = Lang.Enums.ResourceManager.GetString("StateId_" + a.StateType),
                   CustomerId = session.CustomerId,

                   CameraAssociationDevice = a.CameraNotificationAssociation != null
                                               ? a.CameraNotificationAssociation.CameraAssociationDevice
                                               : null,

                   CameraAssociationTime = a.CameraNotificationAssociation != null
                                               ? a.CameraNotificationAssociation.CameraAssociationTime
                                               : null,



                   CardNumber = a.CardNotification != null && a.CardNotification.Card != null &&
                                a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                                    ? a.CardNotification.Card.CardNumber.ToString()
                                    : null,
                   ElevatorId = a.ElevatorNotification != null
                                    ? a.ElevatorNotification.ElevatorId
                                    : 0,
                   Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null
                                    ? a.ElevatorNotification.Elevator.Name
                                    : null,
                   FloorId = a.FloorNotification != null
                                    ? a.FloorNotification.FloorId
                                    : 0,
                   Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null
                                    ? a.FloorNotification.Floor.Name
                                    : null,
                   DoorId = a.DoorNotification != null
                                    ? a.DoorNotification.DoorId
                                    : 0,
                   Doorname = a.DoorNotification != null && a.DoorNotification.Door != null
                                    ? a.DoorNotification.Door.Name
                                    : null,
                   Id = a.Id,
                   LocalTime = a.LocalTime,
                   Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a),
                   PanelId = a.PanelNotification != null
                               ? a.PanelNotification.PanelId
                               : 0,
                   PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null
                                    ? a.PanelNotification.Panel.Name
                                    : null,
                   PartitionId = a.PartitionId,
                   NotificiationIdentifier = a.StateType,
                   ReaderId = a.ReaderNotification != null
                                    ? a.ReaderNotification.ReaderId
                                    : 0,
                   ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null
                                    ? a.ReaderNotification.Reader.Name
                                    : null,
                   SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null &&
                                            a.PanelNotification.Panel.Site != null
                                   ? a.PanelNotification.Panel.Site.Name
                                   : null,
                   SiteCode = a.CardNotification != null && a.CardNotification.Card != null &&
                                              a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                                   ? a.CardNotification.Card.SiteCode.ToString()
                                   : null,
                   Title = null,
                   UserId = a.UserNotification != null
                                            ? a.UserNotification.UserId
                                            : 0,
                   UserName = a.UserNotification != null && a.UserNotification.User != null
                                   ? a.UserNotification.User.Name
                                   : null,
                   AlarmPartitionId = a.AlarmPartitionNotification != null
                                            ? a.AlarmPartitionNotification.AlarmPartitionId
                                            : 0,
                   AlarmPartitionName = a.AlarmPartitionNotification != null && a.AlarmPartitionNotification.Partition != null
                                   ? a.AlarmPartitionNotification.Partition.Name
                                   : null,
                   UtcTime = a.UtcTime,
                   Metadata = a.Metadata
               });
        }

        /// <summary>
        /// Needs Reporting_UserList on some partition, and is served only while the
        /// VendorFeatureFlags.DataExchangeOverHostedLoopTiled feature is enabled; otherwise the
        /// feature gate rejects the request.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        [HttpGet("/api/Reports/Muster")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.DataExchangeOverHostedLoopTiled)]

        public async Task<ActionResult<MusterReportDetailedResponse>> Muster([FromQuery] MusterReport request, [FromQuery] List<int> areaIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The custom field is parsed once and stored on the request, so the later steps that
            // receive the request get the parsed form.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);

            // Runs before BuildMusterQuery receives the request, so the muster query sees the
            // corrected dates.
            CorrectParamaterDates(request);
            // Sites are reached only through this customer's non-deleted partitions. The session
            // needs both View_Sites and Reporting_UserList for them.
            var query = db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
                .SelectMany(a => a.Sites).FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);

            // A SiteId outside the permitted sites leaves no areas, so the request ends in the
            // AreasRequired error below.
            if (request.SiteId.HasValue)
                query = query.Where(e => e.Id == request.SiteId.Value);

            var areaQuery = query.SelectMany(a => a.Areas);

            // A null or empty areaIds means all areas of the permitted sites. Otherwise only the
            // requested areas that also belong to those sites remain.
            if (areaIds != null && areaIds.Count > 0)
               areaQuery = areaQuery.Where(a => areaIds.Contains(a.Id));

            // areaIds is replaced by the resolved list, so ids the caller may not see, or that
            // match no area, never reach BuildMusterQuery.
            areaIds = areaQuery.Select(a => a.Id).ToList();

            // This is reached when the permitted sites have no areas, or when the SiteId or
            // areaIds filters exclude all of them.
            if (areaIds.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.AreasRequired));

            var baseQuery = await BuildMusterQuery(db, request, areaIds);

            // A value of -1 marks an unpaged response. It is kept when PageSize or CurrentPage is
            // zero or negative, and then every row is returned.
            int totalPages = -1;
            if (request.PageSize>0 && request.CurrentPage>0)
            {
                // The count is taken before Skip and Take, so it covers the whole result. For
                // example, 45 rows with PageSize 20 give Ceiling(2.25) = 3 pages.
                totalPages = (int)Math.Ceiling(baseQuery.Count() / (double)request.PageSize);

                // Pages are 1-based: CurrentPage 3 with PageSize 20 skips 40 rows and takes the
                // remaining rows of that page. The rows are sorted by area, then last name, then
                // first name before Skip/Take, so each page is a slice of that sorted order.
                baseQuery = baseQuery.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName)
                    .Skip(request.PageSize * (request.CurrentPage - 1))
                    .Take(request.PageSize);
            }

            // The final sort applies the area, last name, first name order to unpaged results too.
            // For a paged result it sorts only the rows of that page.
            return new OkObjectResult(new MusterReportDetailedResponse
            {
                TotalPages = totalPages,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                Results = baseQuery.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName).ToList()
            });
        }

        /// <summary>
        /// A CSV download of the muster report. It resolves the areas the same way as Muster, but
        /// it always returns every row with no paging.
        /// </summary>
        [ProtectorNet.ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permissions.Reporting_UserList)]
        [HttpGet("/api/Reports/Muster/CSV")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.DataExchangeOverHostedLoopTiled)]

        public async Task<IActionResult> MusterCSV([FromQuery] MusterReportCSV request, [FromQuery] List<int> areaIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);

            CorrectParamaterDates(request);
            // The time zone is found by its standard name from the request and is used to convert
            // each row's LastActivity from UTC.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var query = db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
                .SelectMany(a => a.Sites).FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);

            if (request.SiteId.HasValue)
                query = query.Where(e => e.Id == request.SiteId.Value);

            var areaQuery = query.SelectMany(a => a.Areas);

            if (areaIds != null && areaIds.Count > 0)
                areaQuery = areaQuery.Where(a => areaIds.Contains(a.Id));

            // The area ids are resolved before BuildMusterQuery for the same reason as in Muster.
            areaIds = await areaQuery.Select(a => a.Id).ToListAsync();

            if (areaIds.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.AreasRequired));

            var baseQuery = await BuildMusterQuery(db, request, areaIds);

            // The five headers pair up with the five selectors in order, so a column added or
            // moved must change both lists together. Last activity is converted from UTC into the
            // request's time zone and formatted with the session's date format and 24-hour clock
            // setting.
            var output = GenerateCSVContent(baseQuery.OrderBy(a => a.AreaName).ThenBy(a => a.LastName).ThenBy(a => a.FirstName).ToList(),
                    new string[] {Lang.Reporting.Column_Area, Lang.Reporting.Column_FirstName,
                        Lang.Reporting.Column_LastName, Lang.Reporting.Column_Reader, Lang.Reporting.Column_LastActivity},
                    a => a.AreaName, a => a.FirstName, a => a.LastName, a => a.ReaderName,
                    a => TimeZoneInfo.ConvertTime(a.LastActivity, TimeZoneInfo.Utc, tzInfo).ToString(_dateFormat.GetDateFormatString(session.DateFormat, session.MilitaryTime)));


            // The download name is built from the muster report file label, the "csv" extension,
            // the request's StartDate and its time zone. StartDate must therefore hold a value
            // after date correction.
            return new FileContentResult(output, "application/csv")
            {
                FileDownloadName = await GenerateFileName(Lang.Reporting.File_MusterReport, "csv", request.StartDate.Value, request.TimeZone)
            };
        }

    }
}
