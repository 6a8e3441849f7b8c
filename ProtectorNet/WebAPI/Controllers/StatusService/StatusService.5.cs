/*
 * Assembles the status tree that the State endpoints return. ProcessStatus builds a tab of entity
 * counters and one tab each for sites, cameras, intercoms and locations, then hangs them under a
 * root node from GetEntityStatus. Device tabs go through ConvertDeviceIntoStatus, which buckets
 * devices by site or partition and calls a per-type converter to merge database rows with live
 * data from _statusTracker and _recordingSessionStore. Every list passes through the tenant's
 * partition filter before it is returned. All public actions refuse requests while the session
 * carries the database-setup code, and otherwise wrap the tree under a single "Status" key.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Edge;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Locations.Db;
using ProtectorNet.Notifications.Handlers;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Rules.Db;
using ProtectorNet.Rules.Db.VMS;
using ProtectorNet.RulesEngine.ActionBlocks;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager.Abstract;
using ProtectorNet.WebAPI.Common.Enrichers;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CameraIntegrationService;
using ProtectorNet.WebServices.Common;
using ProtectorNet.WebServices.IntercomIntegrationService;
using ProtectorNet.WebServices.LocationIntegrationService;
using ProtectorNet.WebServices.Status;
using ProtectorNet.WebServices.Status.Common;
using ProtectorNet.WebServices.Status.Site;
using System.Data;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// Listen server events
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class StatusService : SydeRo
    {
        /// <summary>
        /// Merges a camera row with its live status entity, which is looked up under its parent
        /// group for the session's tenant, and loads its enabled profiles from the database, so
        /// each camera costs one profile query.
        /// </summary>
        private async Task<CameraStatusRecord> ConvertCamera(CameraDevice row)
        {
            // The tracked entity may be absent or may not be a CameraStatusEntity; the cast then
            // yields null, so Health falls back to Undefined and State stays null.
            var children = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Group, row.ParentId, StatusEntityCategory.Camera, row.Id) as CameraStatusEntity;

            // Online reflects whether a recording session exists for the camera's ParentId, not
            // for the camera's own Id, so all cameras under the same parent report the same value.
            var children2 = new CameraStatusRecord
            {
                Id = row.Id,
                Name = row.Name,
                Category = row.Category,
                Type = row.Type,
                StatusId = $"{StatusEntityCategory.Camera}::{row.Id}",
                Online = _recordingSessionStore.TryGetSession(session.TenantId, row.ParentId, out var _),
                Health = children?.GetHealthSummary(true) ?? HealthStatus.Unknown,
                State = children?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                PartitionId = row.PartitionId,
                IpAddress = row.IpAddress,
                Enable = row.Enable,
                ParentId = row.ParentId,
                Description = row.Description,
                Abilities = row.Abilities,
                PTZPresets = row.PTZPresets,
                PrimaryProfileId = row.PrimaryProfileId,
                SecondaryProfileId = row.SecondaryProfileId,
                SupportPTZ = row.SupportPTZ,
            };

            // Only enabled profiles that are not soft-deleted are listed; a profile with no video
            // encoder configuration reports frame rate and resolution as 0 instead of failing the
            // projection.
            var CameraProfiles = await db.CameraProfiles
                .Include(e => e.VideoEncoderConfiguration)
                .FilterSoftDeleted()
                .Where(e => e.Enable && e.CameraId == row.Id)
                .Select(e => new CameraProfileViewModel()
                {
                    Id = e.Id,
                    Name = e.Name,
                    CameraId = e.CameraId,
                    FrameRate = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.FrameRateLimit : 0,
                    ResolutionWidth = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionWidth : 0,
                    ResolutionHeight = e.VideoEncoderConfiguration != null ? e.VideoEncoderConfiguration.ResolutionHeight : 0,
                    MotionEngine = e.MotionEngine
                })
                .ToListAsync();

            children2.Profiles = CameraProfiles;

            foreach (var CameraProfile in children2.Profiles)
            {
                // Each profile's state comes from a child of the camera's status entity obtained
                // through GetOrAddChild; when the camera has no tracked entity, the
                // null-conditional leaves the profile's State null.
                var child = children?.GetOrAddChild(_statusTracker, StatusEntityCategory.CameraProfile, CameraProfile.Id);
                CameraProfile.State = child?.States.ToDictionary(e => e.Key, e => e.Value.Value);
            }

            return children2;
        }

        /// <summary>
        /// Follows the same pattern as ConvertCamera but has no profiles: health and state come
        /// from the tracked intercom entity, Online comes from the parent's recording session, and
        /// no database query is made.
        /// </summary>
        private async Task<IntercomStatusRecord> ConvertIntercom(IntercomDevice row)
        {
            var children = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Group, row.ParentId, StatusEntityCategory.Intercom, row.Id) as IntercomStatusEntity;

            var children2 = new IntercomStatusRecord
            {
                Id = row.Id,
                Name = row.Name,
                Category = row.Category,
                Type = row.Type,
                StatusId = $"{StatusEntityCategory.Intercom}::{row.Id}",
                Online = _recordingSessionStore.TryGetSession(session.TenantId, row.ParentId, out var _),
                Health = children?.GetHealthSummary(true) ?? HealthStatus.Unknown,
                State = children?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                PartitionId = row.PartitionId,
                ParentId = row.ParentId,
                Description = row.Description,
                Model = row.Model,
                Extension = row.Extension,
            };

            return children2;
        }

        /// <summary>
        /// Groups devices into one StatusNode per key. The key is the device's SiteId when groupBy
        /// is Site, and its PartitionId for any other category, including Group. Devices are
        /// visited in enumeration order and the node list is searched linearly, so the cost grows
        /// with the number of devices times the number of nodes.
        /// </summary>
        private async Task<IEnumerable<StatusNode<T>>> ConvertDeviceIntoStatus<Q, T>(
            IEnumerable<Q> devices,
            Func<Q, Task<T>> Convert,
            StatusEntityCategory groupBy,
            int? partitionId = null,
            int? parentId = null) where Q : StatusDevice where T : BaseStatusRecord
        {
            List<StatusNode<T>> children = [];

            foreach (var device in devices)
            {
                var record = await Convert(device);
                if ((partitionId != null && record.PartitionId != partitionId) || (parentId != null && record.ParentId != parentId))
                {
                    continue;
                }

                // Example: with groupBy Group, a device with PartitionId 3 looks for a node whose
                // Id is 3. SingleOrDefault returns null when none matches and throws if more than
                // one does.
                var child = children.SingleOrDefault(e => e.Id == (groupBy == StatusEntityCategory.Site ? device.SiteId : device.PartitionId));
                if (child == null)
                {
                    // The node's header fields are copied from the converted record of the first
                    // device that opens it, the same record that is appended as a child below.
                    child = new StatusNode<T>
                    {
                        Id = groupBy == StatusEntityCategory.Site ? device.SiteId : device.PartitionId,
                        Name = record.Name,
                        Type = record.Type,
                        Category = record.Category,
                        StatusId = record.StatusId,
                        PartitionId = record.PartitionId,
                        ParentId = record.ParentId,
                    };
                    children.Add(child);
                }
                // Every device is added to its node's children, including the one that created the
                // node.
                child.Children.Add(record);
            }

            return children;
        }

        /// <summary>
        /// Builds the Counters tab from the totals of sites, cameras and intercoms that are not
        /// soft-deleted; each total is its own count query, awaited in sequence.
        /// </summary>
        private async Task<IEnumerable<StatusTabViewModel>> ConvertEntityIntoStatus(
            IHCCustomSession session,
            int? partitionId = null,
            int? parentId = null)
        {
            List<StatusTabViewModel> rows = [];

            var isSystem = partitionId == 0;

            // Entity Counters
            List<StatusCounterViewModel> children1 =
            [
                new StatusCounterViewModel()
                {
                    // The counts cover the whole table and are not narrowed by partitionId or
                    // parentId; only the partition filter applied below can remove rows.
                    TotalCount = await db.Sites
                        .FilterSoftDeleted()
                        .CountAsync(),

                    Enable = true,
                    Name = "Site",
                    Type = EntityTypes.Site,
                    Category = StatusEntityCategory.Site,
                    StatusId = "Cameras::Site",
                },

                new StatusCounterViewModel()
                {
                    TotalCount = await db.Cameras
                        .FilterSoftDeleted()
                        .CountAsync(),

                    Enable = true,
                    Name = "Camera",
                    Type = EntityTypes.Camera,
                    Category = StatusEntityCategory.Camera,
                    StatusId = "Cameras::Count",
                },

                new StatusCounterViewModel()
                {
                    TotalCount = await db.Intercoms
                        .FilterSoftDeleted()
                        .CountAsync(),

                    Enable = true,
                    Name = "Intercom",
                    Type = EntityTypes.Intercom,
                    Category = StatusEntityCategory.Intercom,
                    StatusId = "Intercoms::Count",
                }
            ];

            // Counter rows, like every other list here, pass through the tenant's partition filter
            // before they become BaseStatusRecord items.
            rows.Add(new StatusTabViewModel()
            {
                Name = "Counters",
                StatusId = "Global::Counters",
                Children = children1
                    .Filter(db.PartitionFilterResult(session.TenantId))
                    .ToList<BaseStatusRecord>()
            });

            return rows;
        }

        private async Task<T> ProcessStatus<T>(int? partitionId = null, int? parentId = null) where T: IStatusCounterViewModel
        {
            // The tabs are built in a fixed order and each query is awaited before the next
            // starts, since one DbContext does not support concurrent operations. Sites are
            // bucketed by SiteId, cameras and intercoms by PartitionId (the Group category takes
            // that branch), and locations are projected straight from the table without grouping.
            IEnumerable<StatusTabViewModel> children1 =
            [
                .. await ConvertEntityIntoStatus(session, partitionId, parentId),

                new StatusTabViewModel()
                {
                    Name = "Sites",
                    StatusId = "Cameras::Sites",
                    Children = (await ConvertDeviceIntoStatus(await db.Sites.FilterSoftDeleted().ToListAsync(), e => e.ToSiteStatusRecord(_recordingSessionStore, _statusTracker), StatusEntityCategory.Site, partitionId, parentId))
                        .Filter(db.PartitionFilterResult(session.TenantId))
                        .ToList<BaseStatusRecord>(),
                },

                new StatusTabViewModel()
                {
                    Name = "Cameras",
                    StatusId = "Sites::Cameras",
                    Children = (await ConvertDeviceIntoStatus(await db.Cameras.FilterSoftDeleted().ToListAsync(), ConvertCamera, StatusEntityCategory.Group, partitionId, parentId))
                        .Filter(db.PartitionFilterResult(session.TenantId))
                        .ToList<BaseStatusRecord>(),
                },

                new StatusTabViewModel()
                {
                    Name = "Intercoms",
                    StatusId = "Sites::Intercoms",
                    Children = (await ConvertDeviceIntoStatus(await db.Intercoms.FilterSoftDeleted().ToListAsync(), ConvertIntercom, StatusEntityCategory.Group, partitionId, parentId))
                        .Filter(db.PartitionFilterResult(session.TenantId))
                        .ToList<BaseStatusRecord>(),
                },

                new StatusTabViewModel()
                {
                    Name = "Locations",
                    StatusId = "Sites::Locations",
                    Children = (await db.Locations
                .FilterSoftDeleted()
                .Select(e => new LocationStatusRecord
                {
                    Id = e.Id,
                    Category = StatusEntityCategory.Location,
                    Type = EntityTypes.Location,
                    Name = e.Name,
                    StatusId = $"{StatusEntityCategory.Location}::{e.Id}",
                    Enable = e.Enable,
                    ParentId = e.ParentId,
                    PartitionId = e.PartitionId,
                    Addresses = e.Addresses,
                    GeographicID = e.GeographicID,
                    GeographicName = e.GeographicName,
                    Altitude = e.Altitude,
                    Latitude = e.Latitude,
                    Longitude = e.Longitude,
                })
                .ToListAsync())
                        .Filter(db.PartitionFilterResult(session.TenantId))
                        .ToList<BaseStatusRecord>(),
                },
            ];

            // The root node is requested for the Site category with the same partition and parent
            // values. Its Children are then replaced by the tabs, which are filtered by partition
            // once more at tab level.
            var child = await GetEntityStatus<T>(session, StatusEntityCategory.Site, partitionId, parentId);
            child.Children = children1
                .Filter(db.PartitionFilterResult(session.TenantId))
                .ToList<BaseStatusRecord>();

            return child;
        }

        public async Task<IActionResult> State()
        {
            // A session still flagged for database setup gets 400 Bad Request before any query
            // runs.
            if (session.IsCode(HCRedirectCode.SetupDatabase))
            {
                return BadRequest();
            }

            // The response body is an object with a single Status key that holds the root node.
            SortedDictionary<string, object> rows = new()
            {
                // Entity's children states
                { "Status", await ProcessStatus<IStatusCounterViewModel>() },
            };

            return Ok(rows);
        }

        /// <summary>
        /// Works like State but forwards the optional partitionId and parentId; when both are null
        /// it returns the same tree as State.
        /// </summary>
        public async Task<IActionResult> StateV2(int? partitionId = null, int? parentId = null)
        {
            if (session.IsCode(HCRedirectCode.SetupDatabase))
            {
                return BadRequest();
            }

            SortedDictionary<string, object> rows = new()
            {
                // Entity's children states
                { "Status", await ProcessStatus<IStatusCounterViewModel>(partitionId, parentId) },
            };

            return Ok(rows);
        }

        public async Task<IActionResult> StateByPartition(int partitionId)
        {
            // Passes the partition through StateV2 as partitionId and leaves parentId null.
            return await StateV2(partitionId: partitionId);
        }

        public async Task<IActionResult> StateByGroup(int groupId)
        {
            // Passes the group id to StateV2 as parentId and leaves partitionId null.
            return await StateV2(parentId: groupId);
        }
    }
}
