/*
 * Builds three paged history reports (input, door and camera) that all follow the same path. Each
 * method first queries the ids of devices the session may see and the partition ids of those
 * devices, then passes both with the request's date, paging and time-zone settings to
 * ReportHelpers.BuildQuery, along with a projection from each report entry to AccessHistory. The
 * lookups are awaited one after another on the shared MainDatabaseContext, which matters because
 * EF Core does not allow concurrent operations on one context. The camera report can add two more
 * filters: a motion-region predicate and a list of notification ids found through snapshot labels.
 * All three rely on the injected _notificationMetadataProcessor, _ruleMetadataManager and
 * _messageGenerator.
 */
using ProtectorNet.Auth.Abstract;

using Microsoft.EntityFrameworkCore;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;

using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using LinqKit;
using ProtectorNet.Email;
using ProtectorNet.MultiTenant.Abstract;
using ReportBase = ProtectorNet.Reports.ReportBase;

namespace ProtectorNet.Reports;




public partial class ReportQueries : IReportQueries
{
    /// <summary>
    /// Input history report. The device list passed on is the intersection of the input ids
    /// reachable through non-deleted sites and panels with the ids in selectedInputs. The
    /// StartDate! dereference means a request without a start date throws InvalidOperationException
    /// before any report query runs.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildInputHistoryQuery(
        InputActivityReportBase request, IAdminSession session, MainDatabaseContext db,
        int[] partitionIds, List<int> selectedInputs, List<OrderBy> orderBy,
        List<string> notificationTypes = null,
        bool includeDeleted = false)
    {
        var notTypes = notificationTypes?.Count > 0 ? notificationTypes : StateEnumerator.GetNotificationTypes()
            .Where(e => e.Actors.Contains("INPUT")).Select(e => e.Id).ToList();
        
        // Soft-deleted sites and panels are dropped before permission filtering. The permission
        // filter is applied at the panel level, so an input is kept when its parent panel passes,
        // and the query returns the ids of those panels' input configuration items.
        var possibleInputs = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted()
            .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_IO)
            .SelectMany(a => a.InputConfigurationItems).Select(a => a.Id)
            .ToListAsync();
        // Yields one partition id per visible input, so the same partition can appear many times
        // in the list handed on as PartitionIds. The partition is taken from the input's
        // ParentPanel, not from the input itself.
        var possiblePartitions = await db.Panels.FilterSoftDeleted().SelectMany(e => e.InputConfigurationItems).FilterActorByPermission(session,
            e => e.ParentPanel.PartitionId, e => e.Id,
            Permissions.Reporting_IO)
            .Select(a => a.ParentPanel.PartitionId).ToListAsync();
        // The projection is identical across the three reports except for the device columns.
        // CardNumber is null for PIN credentials, hexadecimal for FourByteWiegand (for example,
        // card 255 becomes "FF") and decimal otherwise. SiteCode is null for PIN credentials.
        // HasSnapshot is true when the camera association has a snapshot, and otherwise falls back
        // to the camera notification's own flag. Missing related rows give 0 for ids and null for
        // names. EventDescription comes from the resource key "StateId_" plus the state type, so
        // an unknown state yields null.
        return await ReportHelpers.BuildQuery<AccessHistory>(
            session, _notificationMetadataProcessor, _ruleMetadataManager,
            partitionIds, db, new ReportOptions(possibleInputs.Where(a => selectedInputs.Contains(a)).ToList(), notTypes, orderBy)
            {
                // The options carry the request's paging, time zone, metadata flag and date range
                // unchanged. For this report only, includeDeleted is passed as
                // IncludeDeletedRecords.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Inputs,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,
                ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage, PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            }, a => new AccessHistory
            {
                EventDescription = Enums.ResourceManager.GetString($"StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                HasSnapshot = a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot ?
                    true : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null &&
                             a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? (a.CardNotification.Card.CredentialType != CredentialType.Csn ? a.CardNotification.Card.CardNumber.ToString() : a.CardNotification.Card.CardNumber.ToString("X")) : null,
                InputId = a.InputNotification != null ? a.InputNotification.InputId : 0,
                InputName = a.InputNotification != null && a.InputNotification.Input != null ? a.InputNotification.Input.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a, session.Language),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null
                    ? a.PanelNotification.Panel.Site.Name
                    : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                    ? a.CardNotification.Card.SiteCode.ToString()
                    : null, Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime,
                Metadata = a.Metadata, StateValues = a.StateVal
            });

    }

    /// <summary>
    /// Door activity report. Here a null or empty selectedDoors means every visible door, so the
    /// query is only narrowed when at least one door id is given.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildDoorActivityQuery(
        DoorActivityReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitions,
        List<int> selectedDoors, List<OrderBy> orderBy, List<string> notificationTypes,  bool includeDeleted = false)
    {
        // Doors are reached through non-deleted sites and panels and filtered by permission on the
        // door's parent-panel partition and door id. Soft-deleted doors themselves are then
        // removed after the permission step.
        var possibleDoors = await db.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels).FilterSoftDeleted()
            .SelectMany(a => a.Doors)
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id,
                Permissions.Reporting_DoorActivity)
            .FilterSoftDeleted().Select(a => a.Id).ToListAsync();
        // Partition ids come from AllDoors rather than the site-panel chain and use two permission
        // values. This list can therefore include partitions of doors that the device list above
        // leaves out, and it holds one entry per door, duplicates included.
        var possiblePartitions =
            await db.AllDoors.FilterSoftDeleted().FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id,
                    Permissions.View_Doors, Permissions.Reporting_DoorActivity)
                .Select(a => a.ParentPanel.PartitionId).ToListAsync();
        // The pattern `selectedDoors is {Count: > 0} == false` is true for both null and empty
        // lists, which lets every visible door through.
        return await ReportHelpers.BuildQuery<AccessHistory>(session, _notificationMetadataProcessor, _ruleMetadataManager, partitions, db,
            new ReportOptions(possibleDoors.Where(a => selectedDoors is {Count: > 0} == false || selectedDoors.Contains(a)).ToList(), notificationTypes, orderBy)
            {
                // These options mirror the input report except that DeviceType is Doors.
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Doors,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,ApplyMetaData = request.IncludeMetadata,
                CurrentPage = request.CurrentPage, PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted,
                StartAndEndDates = request.StartAndEndDates,
                SkipCount = request.SkipCount
            },  a => new AccessHistory
            {
                EventDescription = Enums.ResourceManager.GetString($"StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                HasSnapshot = a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot ?
                    true : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null &&
                             a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? (a.CardNotification.Card.CredentialType != CredentialType.Csn ? a.CardNotification.Card.CardNumber.ToString() : a.CardNotification.Card.CardNumber.ToString("X")) : null,
                DoorId = a.DoorNotification != null ? a.DoorNotification.DoorId : 0,
                Doorname = a.DoorNotification != null && a.DoorNotification.Door != null ? a.DoorNotification.Door.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a,session.Language),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null
                    ? a.PanelNotification.Panel.Site.Name
                    : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                    ? a.CardNotification.Card.SiteCode.ToString()
                    : null, Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime, Metadata = a.Metadata, StateValues = a.StateVal
            });
    }
    /// <summary>
    /// Camera activity report. Metadata is always applied, whatever the request asks. When
    /// motionRegion is given, it adds a per-row bitmask predicate, and when labels are given, it
    /// restricts results to notifications whose snapshots carry a matching label at or above
    /// labelConfidence.
    /// </summary>
    public async Task<ReportResponse<AccessHistory>> BuildCameraActivityQuery(
        DateRangeReport request, IAdminSession session, MainDatabaseContext db,
        int[] partitions, List<int> selectedCameras, List<OrderBy> orderBy,
        List<string> notificationTypes, bool includeDeleted, string motionRegion,
        List<string> labels, float labelConfidence)
    {

        // Collects one partition id per visible, non-deleted camera, using the camera integrator's
        // partition. This lookup uses only one permission value, while the camera-id lookup below
        // uses two.
        var possiblePartitions = await db.AllCameras.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.CameraIntegrator.PartitionId, e => e.Id,
                Permissions.Reporting_CameraActivity)
            .Select(e => e.CameraIntegrator.PartitionId).ToListAsync();
        // An empty selectedCameras keeps every visible camera. The resulting id list is reused
        // later to limit the snapshot-label lookup to these same cameras.
        var possibleCameras = await db.AllCameras.FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.CameraIntegrator.PartitionId, e => e.Id,
                Permissions.View_Cameras,
                Permissions.Reporting_CameraActivity)
            .Where(e=>selectedCameras.Count == 0 || selectedCameras.Contains(e.Id))
            .Select(a => a.Id).ToListAsync();
        // Stays null when no motion region is supplied, so the report carries no motion filter.
        Func<IQueryable<IReportEntry>, IQueryable<IReportEntry>> filter = null;
        // motionRegion is a comma-separated list of 18 unsigned integers, one bitmask per row of
        // the motion grid.
        if (!string.IsNullOrEmpty(motionRegion))
        {
            // Parsing happens before the count check. Any value that is not an unsigned integer
            // throws FormatException or OverflowException here, and only a well-formed list with
            // the wrong length reaches the ArgumentException below.
            var pieces = motionRegion.Split(",").Select(uint.Parse).ToList();
            // A string with 17 or 19 values is rejected. The loop below indexes pieces[0] through
            // pieces[17] directly, so the count must be exactly 18.
            if (pieces.Count() != 18)
                throw new ArgumentException("Motion region must be 18 comma seperated ints", nameof(motionRegion));
            // Starting the builder at false means clauses are only ever OR'd together. An entry
            // matches when at least one requested cell bit is also set in the matching motion
            // column.
            var predicateComp = PredicateBuilder.New<IReportEntry>(false);
            // i selects the row, which is both the index into pieces and the MotionY column
            // tested.
            for (var i = 0; i < 18; i++)
            {
                
                // j walks the bit positions within the row, and each position produces its own
                // bitFlag.
                for (var j = 0; j < 36; j++)
                {
                    // bitFlag is declared inside the loop, so every lambda added below captures
                    // its own copy. A single variable shared across iterations would leave every
                    // clause testing whatever value it held last.
                    var bitFlag = 1L << (32 - j);
                    // Bits that are clear in the requested row add no clause. For example, if all
                    // 18 values are 0, no clause is added at all.
                    if ((pieces[i] & bitFlag) == 0)
                        continue;
                    
                    // Each case names its MotionY column directly, so the lambda stays a plain
                    // member access the query provider can translate. Supporting another row needs
                    // both a new case and a new column.
                    switch (i)
                    {
                        // A row-0 cell matches only when every bit of bitFlag is also set in the
                        // entry's MotionY0.
                        case 0:                        predicateComp = predicateComp.Or(e => (e.MotionY0 & bitFlag) == bitFlag);
                            break;
                            // The same test as above, against row 1's column.
                            case 1:                        predicateComp = predicateComp.Or(e => (e.MotionY1 & bitFlag) == bitFlag);
                                break;
                                // Row 2 clause.
                                case 2:                        predicateComp = predicateComp.Or(e => (e.MotionY2 & bitFlag) == bitFlag);
                                    break;
                                    // Row 3 clause.
                                    case 3:                        predicateComp = predicateComp.Or(e => (e.MotionY3 & bitFlag) == bitFlag);
                                        break;
                                        // Row 4 clause.
                                        case 4:                        predicateComp = predicateComp.Or(e => (e.MotionY4 & bitFlag) == bitFlag);
                                            break;
                                            // Row 5 clause.
                                            case 5:                        predicateComp = predicateComp.Or(e => (e.MotionY5 & bitFlag) == bitFlag);
                                                break;
                                                // Row 6 clause.
                                                case 6:                        predicateComp = predicateComp.Or(e => (e.MotionY6 & bitFlag) == bitFlag);
                                                    break;
                                                    // Row 7 clause.
                                                    case 7:                        predicateComp = predicateComp.Or(e => (e.MotionY7 & bitFlag) == bitFlag);
                                                        break;
                                                        // Row 8 clause.
                                                        case 8:                        predicateComp = predicateComp.Or(e => (e.MotionY8 & bitFlag) == bitFlag);
                                                            break;
                                                            // Row 9 clause.
                                                            case 9:                        predicateComp = predicateComp.Or(e => (e.MotionY9 & bitFlag) == bitFlag);
                                                                break;
                                                                // Row 10 clause.
                                                                case 10:                        predicateComp = predicateComp.Or(e => (e.MotionY10 & bitFlag) == bitFlag);
                                                                    break;
                                                                    // Row 11 clause.
                                                                    case 11:                        predicateComp = predicateComp.Or(e => (e.MotionY11 & bitFlag) == bitFlag);
                                                                        break;
                                                                        
                                                                           // Row 12 clause.
                                                                           case 12:                        predicateComp = predicateComp.Or(e => (e.MotionY12 & bitFlag) == bitFlag);
                                                                            break;
                                                                            // Row 13 clause.
                                                                            case 13:                        predicateComp = predicateComp.Or(e => (e.MotionY13 & bitFlag) == bitFlag);
                                                                                break;
                                                                                // Row 14 clause.
                                                                                case 14:                        predicateComp = predicateComp.Or(e => (e.MotionY14 & bitFlag) == bitFlag);
                                                                                    break;
                                                                                    // Row 15 clause.
                                                                                    case 15:                        predicateComp = predicateComp.Or(e => (e.MotionY15 & bitFlag) == bitFlag);
                                                                                        break;
                                                                                        // Row 16 clause.
                                                                                        case 16:                        predicateComp = predicateComp.Or(e => (e.MotionY16 & bitFlag) == bitFlag);
                                                                                            break;
                                                                                            // Row 17, the last row. The count check above
                                                                                            // guarantees i never goes beyond it.
                                                                                            case 17:                        predicateComp = predicateComp.Or(e => (e.MotionY17 & bitFlag) == bitFlag);
                                                                                                break;
                    }
                    
                }


            }

            // The finished OR predicate is wrapped as a query transform and passed on as Filter.
            // It is applied to report entries of type IReportEntry.
            filter = query => query.Where(predicateComp);
        }

        // Stays null when labels is null or empty, so no label-based id list is passed on.
        List<Guid> uniqueIdFilter = null;
        // The `is { Count: > 0 }` pattern treats null and empty alike, so labelConfidence has no
        // effect without at least one label.
        if (labels is { Count: > 0 })
        {
            // Only snapshots that have both a camera id among the visible cameras and a linked
            // notification id are considered. A notification whose snapshot has several matching
            // labels, or several snapshots, appears more than once in the list.
            uniqueIdFilter = await db.CameraSnapshotMetadata.Where(e => e.Snapshot.CameraId.HasValue
                                                                        && possibleCameras.Contains(e.Snapshot.CameraId.Value) &&
                                                                        e.Confidence >= labelConfidence &&
                                                                        labels.Contains(e.Label) &&
                                                                        e.Snapshot.NotificationId.HasValue)
                .Select(e => e.Snapshot.NotificationId!.Value).ToListAsync();
        }


        // Unlike the input and door reports, this one passes the full visible-camera list with no
        // further intersection. The projection also fills CameraId and CameraName, along with the
        // door fields.
        return await ReportHelpers.BuildQuery<AccessHistory>(
            session, _notificationMetadataProcessor,_ruleMetadataManager,
            partitions, db, new ReportOptions(possibleCameras, notificationTypes, orderBy)
            {
                PartitionIds = possiblePartitions,
                DeviceType = ReportDeviceType.Camera,
                StartDate = request.StartDate!.Value,
                EndDate = request.StopDate,
                TimeZone = request.TimeZone,ApplyMetaData =true,
                CurrentPage = request.CurrentPage, PageSize = request.PageSize,
                IncludeDeletedRecords = includeDeleted, Filter = filter,
                StartAndEndDates = request.StartAndEndDates,
                UniqueIdFilter = uniqueIdFilter,
                SkipCount = request.SkipCount
            }, a => new AccessHistory
            {
                EventDescription = Enums.ResourceManager.GetString($"StateId_" + a.StateType),
                CustomerId = session.CustomerId,
                CameraId = a.CameraNotification != null ? a.CameraNotification.CameraId : 0,
                    CameraName = a.CameraNotification != null && a.CameraNotification.Camera != null ? a.CameraNotification.Camera.Name : null,
                CameraAssociationDevice = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationDevice : null,
                CameraAssociationTime = a.CameraNotificationAssociation != null ? a.CameraNotificationAssociation.CameraAssociationTime : null,
                HasSnapshot = a.CameraNotificationAssociation != null && a.CameraNotificationAssociation.HasSnapshot ?
                    true : (a.CameraNotification != null && a.CameraNotification.HasSnapshot),
                CardNumber = a.CardNotification != null && a.CardNotification.Card != null &&
                             a.CardNotification.Card.CredentialType != CredentialType.PinOnly ? (a.CardNotification.Card.CredentialType != CredentialType.Csn ? a.CardNotification.Card.CardNumber.ToString() : a.CardNotification.Card.CardNumber.ToString("X")) : null,
                DoorId = a.DoorNotification != null ? a.DoorNotification.DoorId : 0,
                Doorname = a.DoorNotification != null && a.DoorNotification.Door != null ? a.DoorNotification.Door.Name : null,
                Id = a.Id,
                LocalTime = a.LocalTime,
                Message = _messageGenerator.ConvertToOldMessageSync(session.TenantId, a,session.Language),
                PanelId = a.PanelNotification != null ? a.PanelNotification.PanelId : 0,
                PanelName = a.PanelNotification != null && a.PanelNotification.Panel != null ? a.PanelNotification.Panel.Name : null,
                PartitionId = a.PartitionId,
                NotificiationIdentifier = a.StateType,
                ReaderId = a.ReaderNotification != null ? a.ReaderNotification.ReaderId : 0,
                ReaderName = a.ReaderNotification != null && a.ReaderNotification.Reader != null ? a.ReaderNotification.Reader.Name : null,
                SiteName = a.PanelNotification != null && a.PanelNotification.Panel != null && a.PanelNotification.Panel.Site != null
                    ? a.PanelNotification.Panel.Site.Name
                    : null,
                SiteCode = a.CardNotification != null && a.CardNotification.Card != null && a.CardNotification.Card.CredentialType != CredentialType.PinOnly
                    ? a.CardNotification.Card.SiteCode.ToString()
                    : null, Title = null,
                UserId = a.UserNotification != null ? a.UserNotification.UserId : 0,
                UserName = a.UserNotification != null && a.UserNotification.User != null ? a.UserNotification.User.Name : null,
                UtcTime = a.UtcTime,
                Metadata = a.Metadata,
                StateValues = a.StateVal
            });
    }
}
