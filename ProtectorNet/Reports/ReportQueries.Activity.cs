/*
 * The user, RENBELIX alarm, floor and elevator activity queries and the panel network
 * configuration query of IReportQueries, as the reports controller's own twins build them: the
 * devices and partitions the session may report on, handed with the request's dates and paging to
 * ReportHelpers.BuildQuery with a projection to AccessHistory.
 */
using ProtectorNet.Auth.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Abstract;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Reports;

public partial class ReportQueries : IReportQueries
{
    /// <summary>
    /// User activity. A null selectedUsers means every user the session may report on.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildUserActivityQuery(UserActivityReportBase request, IAdminSession session,
        MainDatabaseContext db, int[] partitionIds, List<int> selectedUsers, List<OrderBy> orderBy,
        List<string> notificationTypes, bool includeDeleted = false)
    {
        // An empty or null notificationTypes falls back to every notification type whose actor
        // list contains "USER", so the report is never left without types to match. A caller that
        // passes a non-empty list gets exactly that list, without any check that the types belong
        // to users.
        var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("USER")).Select(e => e.Id).ToList();
        // This query collects the user ids the session may report on. It starts from the
        // customer's partitions that are not soft-deleted and flattens them into their user links.
        // It keeps only the links that pass the permission check for View_Users and
        // Reporting_UserActivity, where the partition comes from PartitionId and the actor from
        // UserId.
        var possibleUsers = await db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
            .SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_UserActivity)
            .Select(a => a.UserId).ToListAsync();
        // This uses the same filter as the query above but yields the distinct partitions of those
        // permitted user links. It is awaited only after the first query finishes, because an EF
        // Core context does not allow two operations at the same time.
        var possiblePartitions = await db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId)
            .SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users, Permissions.Reporting_UserActivity)
            .Select(a => a.PartitionId).Distinct().ToListAsync();
        // Actor ids are the permitted users narrowed to the selection. For example, permitted
        // [3,5,8] with selected [5,9] gives [5], and a null selection gives [3,5,8]. In the
        // projection, every navigation is tested for null before it is read, so a notification
        // without that kind of link gets 0 for the id and null for the name. A card that is not
        // PinOnly gets its number as hex for Csn and as decimal otherwise, so card 255 gives "FF"
        // or "255". PinOnly cards leave both number and site code null.
        return await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db,
            new ReportOptions(possibleUsers.Where(e => selectedUsers == null || selectedUsers.Contains(e)).ToList(), notTypes, orderBy)
            {
                // PartitionIds carries the permitted partitions from the query above, while the
                // partitionIds parameter goes to BuildQuery as its own argument. StartDate must be
                // set, because .Value on an empty nullable throws InvalidOperationException. The
                // stop date, time zone, metadata flag, paging and skip-count are passed through
                // from the request unchanged.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Users,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            }, a => new AccessHistory
            {
                EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                    ? (a.CardNotification.Card.CredentialType != CredentialType.Csn ? a.CardNotification.Card.CardNumber.ToString() : a.CardNotification.Card.CardNumber.ToString("X")) : null,
                ElevatorId = a.ElevatorNotification != null ? a.ElevatorNotification.ElevatorId : 0,
                Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null ? a.ElevatorNotification.Elevator.Name : null,
                FloorId = a.FloorNotification != null ? a.FloorNotification.FloorId : 0,
                Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null ? a.FloorNotification.Floor.Name : null,
                DoorId = a.DoorNotification != null ? a.DoorNotification.DoorId : 0,
                Doorname = a.DoorNotification != null && a.DoorNotification.Door != null ? a.DoorNotification.Door.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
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
    /// RENBELIX alarm-partition activity; only the selected alarm partitions the session may see.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildRENBELIXAlarmActivityQuery(RENBELIXAlarmActivityReportBase request, IAdminSession session,
        MainDatabaseContext db, int[] partitions, List<int> selectedAlarmPartitions, List<OrderBy> orderBy,
        List<string> notificationTypes, bool includeDeleted = false)
    {
        // An empty or null notificationTypes falls back to the types whose actors include
        // "ALARM_PARTITION", in the same way the user report falls back to "USER".
        var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes().Where(e => e.Actors.Contains("ALARM_PARTITION")).Select(e => e.Id).ToList();
        // Permission is checked per alarm partition, using the partition of its alarm panel's site
        // as the partition and the alarm partition's own Id as the actor. Only rows that are not
        // soft-deleted are considered.
        var possiblePartitions = await db.AlarmPartitions.FilterSoftDeleted().FilterActorByPermission(session,
            e => e.AlarmPanel.Site.PartitionId, e => e.Id, Permissions.View_AlarmPartitions, Permissions.Reporting_RENBELIXAlarmActivity).Select(a => a.Id).ToListAsync();
        // Only permitted alarm partitions that were also selected become actor ids. For example,
        // permitted [1,2] with selected [2,7] gives [2], and an empty selection gives no actors.
        // The projection fills only the user and alarm-partition columns alongside the common
        // time, message and state fields, so the device columns the other reports fill stay at
        // their defaults.
        return await ReportHelpers.BuildQuery(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db,
            new ReportOptions(possiblePartitions.Where(e => selectedAlarmPartitions.Contains(e)).ToList(), notTypes, orderBy)
            {
                // Unlike the other activity reports here, these options set no PartitionIds.
                // Partition scoping comes only from the partitions argument passed to BuildQuery
                // above.
                DeviceType = ReportDeviceType.RENBELIXAlarm,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            }, a => new AccessHistory
            {
                EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                AlarmPartitionId = a.AlarmPartitionNotification != null ? a.AlarmPartitionNotification.AlarmPartitionId : 0,
                AlarmPartitionName = a.AlarmPartitionNotification != null && a.AlarmPartitionNotification.Partition != null ? a.AlarmPartitionNotification.Partition.Name : null,
                UtcTime = a.UtcTime,
                Metadata = a.Metadata,
                StateValues = a.StateVal
            });
    }

    /// <summary>
    /// Floor activity; only the selected floors of elevators the session may report on.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildFloorActivityQuery(FloorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedFloors, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        // A floor counts as reportable only through an elevator that is not soft-deleted and that
        // passes the Reporting_FloorActivity check. That check takes the elevator's parent panel's
        // partition as the partition and the elevator Id as the actor. Floors that are themselves
        // soft-deleted are then dropped.
        var possibleFloors = await db.Elevators.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_FloorActivity)
            .SelectMany(e => e.Floors).FilterSoftDeleted().Select(a => a.Id).ToListAsync();
        // This repeats the elevator filter of the floor query and yields each permitted elevator's
        // parent-panel partition. Because both queries use the same filter, the partitions match
        // the elevators whose floors were collected.
        var possiblePartitions = await db.Elevators.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_FloorActivity)
            .Select(a => a.ParentPanel.PartitionId).ToListAsync();
        // Actor ids are the permitted floors narrowed to selectedFloors. notificationTypes is
        // passed through as given, which may be null by default, with no actor-based fallback like
        // the user and alarm reports use. Rows are shaped by ElevatorHistory, the same projection
        // the elevator report uses. ElevatorHistory writes card numbers in decimal for every
        // credential type except PinOnly, which gets null.
        return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitionIds, db,
            new ReportOptions(possibleFloors.Where(a => selectedFloors.Contains(a)).ToList(), notificationTypes, orderBy)
            {
                // The partitions come from the elevators' parent panels as queried above, so both
                // the floors and their partitions follow from the same permitted elevators.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Floors,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            }, ElevatorHistory(session));
    }

    /// <summary>
    /// Elevator activity; only the selected elevators the session may report on.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildElevatorActivityQuery(ElevatorActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitions, List<int> selectedElevators, List<OrderBy> orderBy, List<string> notificationTypes = null, bool includeDeleted = false)
    {
        // Elevators are filtered like the floor report's, but with Reporting_ElevatorActivity, so
        // a session can hold one of these permissions without the other and see different
        // elevators in the two reports.
        var possibleElevators = await db.Elevators.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_ElevatorActivity)
            .Select(a => a.Id).ToListAsync();
        // This is the same elevator filter as above, projected to each permitted elevator's
        // parent-panel partition for the options below.
        var possiblePartitions = await db.Elevators.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_ElevatorActivity)
            .Select(a => a.ParentPanel.PartitionId).ToListAsync();
        // Only permitted elevators that were selected become actor ids. For example, permitted
        // [4,6] with selected [6] gives [6]. Notification types pass through unchanged, and rows
        // use the shared ElevatorHistory projection.
        return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db,
            new ReportOptions(possibleElevators.Where(a => selectedElevators.Contains(a)).ToList(), notificationTypes, orderBy)
            {
                // PartitionIds holds the parent-panel partitions of the permitted elevators. The
                // paging and date fields follow the request exactly as in the floor report.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Elevators,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage,
                PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            }, ElevatorHistory(session));
    }

    /// <summary>
    /// The row of the floor and elevator reports.
    /// </summary>
    private System.Linq.Expressions.Expression<System.Func<StoredNotification, AccessHistory>> ElevatorHistory(IAdminSession session) => a => new AccessHistory
    {
        EventDescription = Enums.ResourceManager.GetString("StateId_" + a.StateType),
        CustomerId = session.CustomerId,
        CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
        CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
        CardNumber = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? a.CardNotification.Card.CardNumber.ToString() : null,
        Id = a.Id,
        LocalTime = a.LocalTime,
        Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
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
        FloorId = a.FloorNotification != null ? a.FloorNotification.FloorId : 0,
        Floorname = a.FloorNotification != null && a.FloorNotification.Floor != null ? a.FloorNotification.Floor.Name : null,
        ElevatorId = a.ElevatorNotification != null ? a.ElevatorNotification.ElevatorId : 0,
        Elevatorname = a.ElevatorNotification != null && a.ElevatorNotification.Elevator != null ? a.ElevatorNotification.Elevator.Name : null,
        Metadata = a.Metadata,
        StateValues = a.StateVal
    };

    /// <summary>
    /// Network settings of the door controllers in the given partitions, sorted by site so that the
    /// HTML groups one site's panels together.
    /// </summary>
    public async Task<IOrderedQueryable<PanelNetworkConfigurationItem>> BuildPanelNetworkConfigurationQuery(IAdminSession session, MainDatabaseContext db, List<int> validPartIds)
    {
        // The permitted panel ids are loaded into memory first, using View_Panels and
        // Reporting_Configuration with the check's default partition and actor selectors. The
        // query below can then use them in a Contains test, which EF Core turns into an IN list.
        var validPanels = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_Configuration)
            .Select(e => e.Id).ToListAsync();
        // The query is returned without being run, so it executes only when the caller enumerates
        // it, and db must still be alive at that point. A panel appears only if it is not
        // soft-deleted, lies in validPartIds and is in the permitted list, so an empty
        // validPartIds yields no rows. Sorting uses SiteName alone, so the order of panels within
        // one site is left to the database.
        return db.Panels.FilterSoftDeleted()
            .Where(a => validPartIds.Contains(a.PartitionId) && validPanels.Contains(a.Id))
            .Select(a => new PanelNetworkConfigurationItem
            {
                ConnectionModeVal = a.ConnectionModeVal,
                DNSServer = a.DnsIPAddress,
                Gateway = a.GatewayIPAddress,
                IPAddress = a.PanelIPAddress,
                MacAddress = a.PanelMacAddress,
                PanelId = a.Id,
                PanelModel = a.PanelModel,
                PanelName = a.Name,
                PartitionId = a.PartitionId,
                PartitionName = a.Partition.Name,
                SiteId = a.SiteId,
                SiteName = a.Site.Name,
                SubnetMask = a.PanelSubnetMask
            })
            .OrderBy(a => a.SiteName);
    }
}
